/*
 * Abstract base that resolves, on demand, the CAD file a viewed document is linked to, and a
 * viewer-service callback proxy for that file's preview type. The file comes from a
 * caller-supplied getter and stays cached until RefreshDraftFileObject clears it. The proxy is
 * built once from the file's extension, the preview key of a client context shared by all
 * instances, and the server connection parameters. The preview type comes from the connection's
 * previewer registry when a connection exists, and otherwise from the shared-document assembly
 * lookup, made relative to this assembly's folder.
 */
using System;
using System.IO;
using System.Reflection;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.FilePreview;
using SelroLia.DOCs.Model.FilePreview.DocumentSharing;
using SelroLia.DOCs.Model.FilePreview.Service;
using SelroLia.DOCs.Model.References.Files;
using static SelroLia.DOCs.Model.ServerGateway;
using SelroLia.Model.Technology.ClientContext;

namespace SelroLia.Technology.References
{
    /// <summary> Провайдер доступа к параметрам файлов графического формата. </summary>
    public abstract class CADDraftsDataReceiver
    {
        /// <summary>
        /// Cached getter result, where null means not fetched yet; a getter that returns null is
        /// therefore called again on every access.
        /// </summary>
        private FileObject _draftFileObject;
        /// <summary>
        /// Never reset, so after RefreshDraftFileObject it still holds the preview type of the file
        /// that was current when it was first built.
        /// </summary>
        private ViewProviderProxy _callback;

        /// <summary>
        /// Built once per process on first use, from the name of the entry assembly, and then
        /// shared by every receiver instance.
        /// </summary>
        protected static readonly Lazy<IFilePreviewClientContext> ClientContext = new Lazy<IFilePreviewClientContext>(() => ClientStrategyFactory.GetClient(Assembly.GetEntryAssembly().GetName().Name));

        protected CADDraftsDataReceiver() { }

        /// <summary> Инициализирует экземпляр класса. </summary>
        /// <param name="linkedCADFileGetter"> Функция получения графического файла, с которым связан просматриваемый документ. </param>
        /// <exception cref="ArgumentNullException"/>
        protected CADDraftsDataReceiver(Func<FileObject> linkedCADFileGetter)
        {
            // A null getter is rejected here, so DraftFileObject can invoke it without a check.
            LinkedCADFileGetter = linkedCADFileGetter ?? throw new ArgumentNullException(nameof(linkedCADFileGetter));
        }

        /// <summary> Функция получения графического файла, с которым связан просматриваемый документ. </summary>
        protected Func<FileObject> LinkedCADFileGetter { get; private set; }

        /// <summary> Файл, полученный при помощи <see cref="LinkedCADFileGetter"/>. </summary>
        protected FileObject DraftFileObject => _draftFileObject ?? (_draftFileObject = LinkedCADFileGetter());

        /// <summary> Обновляет объект, связанный с файлом графического формата. </summary>
        protected void RefreshDraftFileObject()
        {
            // Only drops the cached object; the next DraftFileObject read calls the getter again
            // and so picks up a replaced file.
            _draftFileObject = null;
        }

        private ViewProviderProxy Callback => _callback ?? (_callback = GetViewProviderProxy());

        private ViewProviderProxy GetViewProviderProxy()
        {
            FilePreviewType filePreviewType = GetFilePreviewType();
            // The preview key is put on the type before the type goes into the owner info, so it
            // reaches the viewer service with the request.
            filePreviewType.PreviewKey = ClientContext.Value.GetPreviewKey();
            var serviceCallbackOwnerInfo = new ServiceCallbackOwnerInfo(ServerGateway.ConnectionParameters)
            {
                Type = filePreviewType,
            };
            return Connection.ViewerService.GetCallback(serviceCallbackOwnerInfo);
        }

        private FilePreviewType GetFilePreviewType()
        {
            // The extension keeps its dot and is lowercased, e.g. part.DWG gives ".dwg"; it is the
            // only file-specific input to the preview type.
            var fileExtension = Path.GetExtension(DraftFileObject.LocalPath).ToLower();

            if (Connection != null)
            {
                // Both Guid arguments are Guid.Empty, so only the extension varies between calls.
                return Connection.FilePreviewers.GetFilePreviewType(Guid.Empty, Guid.Empty, fileExtension);
            }

            // Offline branch: a name such as "<dir>\Preview\X.dll" with this assembly in "<dir>"
            // becomes "\Preview\X.dll", and the leading backslash is trimmed when the type is
            // built.
            string clientPreviewPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string filePreviewControlAssemblyName = SharedDocument.GetFilePreviewControlAssemblyNameByExtension(fileExtension);
            if (filePreviewControlAssemblyName.StartsWith(clientPreviewPath))
            {
                filePreviewControlAssemblyName = filePreviewControlAssemblyName.Remove(0, clientPreviewPath.Length);
            }

            // The check runs after the prefix is removed, so a name equal to the folder itself is
            // also rejected here.
            if (string.IsNullOrWhiteSpace(filePreviewControlAssemblyName))
            {
                throw new ArgumentException(nameof(filePreviewControlAssemblyName));
            }

            // AssemblyPath stays empty, and StandAlone carries the name of
            // CPUDigitCapacity.Unknown as text.
            return new FilePreviewType
            {
                AssemblyName = filePreviewControlAssemblyName.TrimStart('\\'),
                AssemblyPath = string.Empty,
                StandAlone = CPUDigitCapacity.Unknown.ToString()
            };
        }
    }
}
