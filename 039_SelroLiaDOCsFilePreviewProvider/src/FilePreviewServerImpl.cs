/*
 * Hosts file preview controls and preview managers for remote callers, each keyed by an integer id
 * the caller chooses, and loads plugins and report generators on request. Every RPC body is
 * marshalled to the thread captured by InitializeMainThreadSyncControl and then runs under
 * _syncRoot, so the three lists are only touched on that thread and inside the lock. ShowFile
 * creates or reuses the control for an id and returns its window handle; the later calls find that
 * control by the same id. InitializeMainThreadSyncControl must run on the thread owning the
 * WinForms controls before any RPC arrives, because every call goes through _currentContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Errors;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.FilePreview.Controls;
using SelroLia.DOCs.Model.FilePreview.Contract;
using SelroLia.DOCs.Model.FilePreview.Contract.QueryFilePreview;
using SelroLia.DOCs.RPC.Exceptions;
using SelroLia.DOCs.RPC.Server;


namespace SelroLia.DOCs.FilePreview.Provider
{
    internal sealed class FilePreviewServerImpl : FilePreviewServer, IDisposable
    {
        /// <summary>
        /// Set by the constructor, so it refers to the most recently constructed server.
        /// </summary>
        public static FilePreviewServerImpl Instance
        {
            get;
            private set;
        }

        #region Constructor

        public FilePreviewServerImpl()
        {
            Instance = this;
        }

        #endregion

        #region MainThreadControlContext

        /// <summary>
        /// Null until InitializeMainThreadSyncControl runs; SendViaSyncContext and
        /// PostViaSyncContext dereference it on every call.
        /// </summary>
        private static SynchronizationContext _currentContext;

        /// <summary>
        /// Captures SynchronizationContext.Current of the calling thread, which is null on a thread
        /// that has no context installed; later calls then fail when they marshal.
        /// </summary>
        public static void InitializeMainThreadSyncControl()
        {
            _currentContext = SynchronizationContext.Current;
        }

        #endregion

        #region ControlItem

        /// <summary>
        /// One preview slot per caller id: the hosted control plus the path and parameters from the
        /// last ShowFile for that id; CloseFilePreviews matches on filePath.
        /// </summary>
        private class ControlItem
        {
            public int id;
            public Control control;
            public string filePath = string.Empty;

            public string parameters = string.Empty;
        }

        #endregion

        #region PreviewHandlerItem

        /// <summary>
        /// Cache of one preview manager per id, remembered with the extension it was created for so
        /// a change of extension recreates it.
        /// </summary>
        private class PreviewHandlerItem
        {
            public int Id;
            public IFilePreviewManager Manager;
            public string Extension;
        }

        #endregion

        #region PluginItem

        /// <summary>
        /// One loaded plugin per module and class name pair; the item is also handed to the plugin
        /// as its callback for sending data back to the client.
        /// </summary>
        private class PluginItem : IFilePreviewPluginCallback
        {
            private readonly FeedbackWriter<ExchangePluginData, byte[]> _backwardExchangePluginData;

            public string ModuleName;
            public string ClassName;
            public IFilePreviewPlugin Instance;

            public PluginItem(FeedbackWriter<ExchangePluginData, byte[]> backwardExchangePluginData)
            {
                _backwardExchangePluginData = backwardExchangePluginData;
            }

            /// <summary>
            /// Empty names fall back to this plugin's own module and class, so a plugin can reply
            /// without knowing how it was registered; the returned task carries the client's reply
            /// bytes.
            /// </summary>
            public System.Threading.Tasks.Task<byte[]> BackwardExchangeData(string pluginModuleName, string pluginClassName, byte[] data)
            {
                if (string.IsNullOrEmpty(pluginModuleName))
                    pluginModuleName = ModuleName;
                if (string.IsNullOrEmpty(pluginClassName))
                    pluginClassName = ClassName;

                return _backwardExchangePluginData.WriteAsync(new ExchangePluginData(pluginModuleName, pluginClassName, data));
            }
        }

        #endregion

        /// <summary>
        /// Guards _controls, _previewHandlers and _plugins; every access to them in this class
        /// happens inside a lock on it.
        /// </summary>
        private readonly object _syncRoot = new object();
        private readonly List<ControlItem> _controls = new List<ControlItem>();
        private readonly List<PreviewHandlerItem> _previewHandlers = new List<PreviewHandlerItem>();
        private readonly List<PluginItem> _plugins = new List<PluginItem>();

        /// <summary>
        /// Takes the extension without its dot and lowercased, e.g. "C:\docs\Plan.PDF" gives "pdf";
        /// a path without an extension gives "", which GetPreviewManager treats as described there.
        /// </summary>
        private IFilePreviewManager GetPreviewManagerByPath(int id, string filePath)
        {
            string extension = System.IO.Path.GetExtension(filePath).TrimStart('.').ToLower();
            return GetPreviewManager(id, extension);
        }

        /// <summary>
        /// Returns the cached manager when the id's item already holds one for the same extension,
        /// compared case-insensitively. Otherwise it creates a manager and stores it on the
        /// existing or a new item. The factory depends only on Program.Type, not on the extension,
        /// which only decides whether to recreate. Example: id 3 cached with "dwg" and asked for
        /// "pdf" keeps the item but replaces its Manager.
        /// </summary>
        private IFilePreviewManager GetPreviewManager(int id, string extension)
        {
            PreviewHandlerItem item = _previewHandlers.FirstOrDefault(i => i.Id == id);
            if (item?.Manager != null && string.Equals(item.Extension, extension, StringComparison.OrdinalIgnoreCase))
                return item.Manager;
            // Reached only when the cached item has another extension or no manager: an empty
            // extension then drops the item and yields null, e.g. id 5 cached with "pdf" and asked
            // for "".
            if (string.IsNullOrEmpty(extension) && item != null)
            {
                _previewHandlers.Remove(item);
                return null;
            }
            if (item == null)
            {
                item = new PreviewHandlerItem { Id = id };
                _previewHandlers.Add(item);
            }
            item.Extension = extension;
            // Without a configured type name the manager comes from the configured assembly path
            // and name.
            item.Manager = string.IsNullOrEmpty(Program.Type) ?
                FilePreviewLoaderManager.CreatePreviewFromAssembly(Program.AssemblyPath, Program.AssemblyName) :
                FilePreviewLoaderManager.CreatePreviewByType(Program.Type);
            return item.Manager;
        }

        /// <summary>
        /// Destroys and forgets every hosted control; the cached managers and plugins are left in
        /// their lists.
        /// </summary>
        public void Dispose()
        {
            lock (_syncRoot)
            {
                _controls.ForEach(item => DestroyControl(item.control));
                _controls.Clear();
            }
        }

        private delegate void DestroyControlHandler(Control control);

        /// <summary>
        /// When called off the control's owning thread it re-invokes itself there, where
        /// InvokeRequired is false and the control is disposed. Exceptions are swallowed so one
        /// failing control does not stop Dispose's loop or a close request.
        /// </summary>
        private void DestroyControl(Control control)
        {
            if (control == null)
                return;

            try
            {
                if (control.InvokeRequired)
                {
                    control.Invoke(new DestroyControlHandler(DestroyControl), control);
                }
                else
                {
                    control.Dispose();
                }
            }
            catch { }
            finally
            {
                control = null;
            }
        }

        /// <summary>
        /// Null when no item has this id, its control is null, or the control does not implement
        /// IFilePreviewControl.
        /// </summary>
        private IFilePreviewControl GetPreviewControl(int id)
        {
            return _controls.FirstOrDefault(item => item.id == id)?.control as IFilePreviewControl;
        }

        #region RPC

        private delegate ValueTask<nint> ShowFileHandler(int id, ShowFileContext fileContext, ServerCallContext context);

        /// <summary>
        /// A null context returns a zero handle without touching the UI thread. An empty path
        /// together with an empty object guid is a close request: the id's control is destroyed and
        /// its item removed. Otherwise the item is reused or added, its path and parameters
        /// replaced, and the loader is given the current control together with the context. A
        /// non-null result gets its window handle created and returned for the caller to embed.
        /// </summary>
        public override ValueTask<nint> ShowFile(int id, ShowFileContext fileContext, ServerCallContext context)
        {
            if (fileContext == null)
                return new ValueTask<nint>(IntPtr.Zero);

            return SendViaSyncContext<nint>(() =>
            {
                try
                {
                    lock (_syncRoot)
                    {
                        var filePreview = _controls.FirstOrDefault(item => item.id == id);
                        if (string.IsNullOrEmpty(fileContext.FilePath) && fileContext.OpeningObjectGuid == Guid.Empty)
                        {
                            if (filePreview != null)
                            {
                                DestroyControl(filePreview.control);
                                _controls.Remove(filePreview);
                            }
                            return IntPtr.Zero;
                        }

                        // A new id gets its slot before loading, so if the loader returns null the
                        // item stays in the list with a null control and zero is returned.
                        if (filePreview == null)
                            _controls.Add(filePreview = new ControlItem { id = id });

                        filePreview.id = id;
                        filePreview.filePath = fileContext.FilePath;
                        filePreview.parameters = fileContext.Parameters;

                        if (string.IsNullOrEmpty(Program.Type))
                        {
                            // The existing control, possibly null, is passed in and the loader's
                            // result replaces it on the item.
                            filePreview.control = FilePreviewLoader.CreatePreviewFromAssembly(filePreview.control, Program.AssemblyPath, Program.AssemblyName, fileContext, Program.PreviewKey, null, true);
                        }
                        else
                        {
                            filePreview.control = FilePreviewLoader.CreatePreviewByType(filePreview.control, Program.Type, fileContext.FilePath);
                        }
                        if (filePreview.control != null)
                        {
                            // CreateControl forces the window handle to exist so that Handle can
                            // be read and returned at once.
                            filePreview.control.Anchor = AnchorStyles.None;
                            filePreview.control.CreateControl();
                            filePreview.control.Invalidate();
                            return filePreview.control.Handle;
                        }
                    }
                }
                catch (NotSupportedException e)
                {
                    // Only NotSupportedException is wrapped, keeping its message as string error
                    // data for the client.
                    throw new ServiceDetailException("NotSupportedException", new StringErrorData(e.Message), e);
                }
                return IntPtr.Zero;
            });
        }

        private delegate ValueTask SetControlSizeHandler(int id, int width, int height, ServerCallContext context);

        /// <summary>
        /// Posted rather than sent, so the call returns before the resize runs; an unknown id or a
        /// null control is ignored. The control is placed at the origin of its parent.
        /// </summary>
        public override ValueTask SetControlSize(int id, int width, int height, ServerCallContext context)
        {
            return PostViaSyncContext(() =>
            {
                lock (_syncRoot)
                {
                    var filePreview = _controls.FirstOrDefault(item => item.id == id);
                    if (filePreview?.control != null)
                        filePreview.control.Bounds = new System.Drawing.Rectangle(0, 0, width, height);
                }
            });
        }

        private delegate ValueTask<byte[]> ExchangePluginDataHandler(string pluginModuleName, string pluginClassName, int controlId, byte[] data, ServerCallContext context);

        /// <summary>
        /// Plugins are cached by exact module and class names. A module name that is an existing
        /// file adds its folder to the assembly resolver and loads the assembly by the name read
        /// from that file; any other module name is handed to Activator.CreateInstance as an
        /// assembly name. A controlId of zero or below passes no control to the plugin.
        /// </summary>
        public override ValueTask<byte[]> ExchangePluginData(string pluginModuleName, string pluginClassName, int controlId, byte[] data, ServerCallContext context)
        {
            return SendViaSyncContext(() =>
            {
                lock (_syncRoot)
                {
                    PluginItem plugin = _plugins.FirstOrDefault(item => item.ModuleName == pluginModuleName && item.ClassName == pluginClassName);
                    if (plugin == null)
                    {
                        plugin = new PluginItem(BackwardExchangePluginData)
                        {
                            ModuleName = pluginModuleName,
                            ClassName = pluginClassName
                        };

                        if (System.IO.File.Exists(pluginModuleName))
                        {
                            SelroLia.PdmFramework.Resolve.AssemblyResolver.Instance.AddDirectory(System.IO.Path.GetDirectoryName(pluginModuleName));
                            System.Reflection.Assembly pluginAssembly = System.AppDomain.CurrentDomain.Load(System.Reflection.AssemblyName.GetAssemblyName(pluginModuleName));
                            plugin.Instance = (IFilePreviewPlugin)pluginAssembly.CreateInstance(pluginClassName);
                        }
                        else
                        {
                            plugin.Instance = (IFilePreviewPlugin)Activator.CreateInstance(pluginModuleName, pluginClassName).Unwrap();
                        }

                        _plugins.Add(plugin);
                    }

                    ControlItem controlItem = (controlId > 0) ? _controls.FirstOrDefault(item => item.id == controlId) : null;
                    return plugin.Instance.ExchangeData(controlItem?.control, data, plugin);
                }
            });
        }

        private delegate ValueTask<byte[]> GenerateReportHandler(string moduleName, string className, byte[] data, ServerCallContext context);

        public override ValueTask<byte[]> GenerateReport(string moduleName, string className, byte[] data, ServerCallContext context)
        {
            return SendViaSyncContext(() =>
            {
                // Deserialization happens before the lock; the generator fills the same context
                // object, which is serialized back as the reply.
                SelroLia.DOCs.Model.References.Reporting.ReportGenerationContext reportContext = SelroLia.DOCs.Model.References.Reporting.ReportGenerationContext.ContextSerializer.Deserialize(data);
                lock (_syncRoot)
                {
                    System.Reflection.Assembly reportAssembly = System.Reflection.Assembly.Load(moduleName);
                    SelroLia.Reporting.IReportGenerator reportGenerator = (reportAssembly == null) ? null : (SelroLia.Reporting.IReportGenerator)reportAssembly.CreateInstance(className);
                    // A null generator means the class could not be created; the message is
                    // formatted with the class name.
                    if (reportGenerator == null)
                        throw new InvalidOperationException(string.Format(SelroLia.DOCs.Resources.Strings.Messages.ReportGeneratorCreatingError, className));
                    reportGenerator.Generate(reportContext);
                }
                return SelroLia.DOCs.Model.References.Reporting.ReportGenerationContext.ContextSerializer.Serialize(reportContext);
            });
        }

        private delegate ValueTask<int> GetImagePageCountHandler(int id, string filePath, ServerCallContext context);

        public override ValueTask<int> GetImagePageCount(int id, string filePath, ServerCallContext context)
        {
            return SendViaSyncContext(() =>
            {
                lock (_syncRoot)
                {
                    var manager = GetPreviewManagerByPath(id, filePath);
                    // One page is reported when no manager exists for the id, such as for a path
                    // without an extension.
                    return manager?.GetImagePageCount(filePath) ?? 1;
                }
            });
        }

        private delegate ValueTask<byte[]> GetPreviewImageHandler(int id, string filePath, int pageIndex, ServerCallContext context);

        public override ValueTask<byte[]> GetPreviewImage(int id, string filePath, int pageIndex, ServerCallContext context)
        {
            return SendViaSyncContext(() =>
            {
                lock (_syncRoot)
                {
                    var manager = GetPreviewManagerByPath(id, filePath);
                    // Null image bytes when no manager exists for the id.
                    return manager?.GetPreviewImage(filePath, pageIndex);
                }
            });
        }

        private delegate ValueTask<bool> IsInstalledPreviewProgramHandler(int id, string extension, bool isAnyCPUMode, ServerCallContext context);

        public override ValueTask<bool> IsInstalledPreviewProgram(int id, string extension, bool isAnyCPUMode, ServerCallContext context)
        {
            return SendViaSyncContext(() =>
            {
                lock (_syncRoot)
                {
                    var manager = GetPreviewManager(id, extension);
                    // No manager, as for an empty extension, counts as installed, so the result is
                    // true; an empty extension also drops the id's cached manager.
                    return manager == null || manager.IsInstalledPreviewProgram(isAnyCPUMode);
                }
            });
        }

        public override ValueTask<string> GetCadServiceAddress(int communication, int dataSerializer, ServerCallContext context)
        {
            return SendViaSyncContext(() =>
            {
                lock (_syncRoot)
                {
                    // The integers are cast to the enums unchecked, so any int value reaches
                    // Program.
                    return Program.GetCadServiceAddress((CommunicationMode)communication, (DataSerializerAlgorithm)dataSerializer);
                }
            });
        }

        public override ValueTask<string> GetTechnologyCadExchangeServiceAddress(int communication, int dataSerializer, string assemblyPath, string assemblyName, ServerCallContext context)
        {
            return SendViaSyncContext(() =>
            {
                lock (_syncRoot)
                {
                    return Program.GetTechnologyCadExchangeServiceAddress((CommunicationMode)communication, (DataSerializerAlgorithm)dataSerializer, assemblyPath, assemblyName);
                }
            });
        }

        public override ValueTask<bool> IsSupportSaving(int id, ServerCallContext context)
        {
            return SendViaSyncContext(() =>
            {
                lock (_syncRoot)
                {
                    // True only when a control exists for the id and reports SupportsSaving.
                    return GetPreviewControl(id)?.SupportsSaving == true;
                }
            });
        }

        public override ValueTask<bool> SaveAs(int id, string filePath, ServerCallContext context)
        {
            return SendViaSyncContext(() =>
            {
                lock (_syncRoot)
                {
                    IFilePreviewControl control = GetPreviewControl(id);
                    if (control == null || !control.SupportsSaving)
                        return false;
                    // A missing control or one without saving support returns false without
                    // attempting the save.
                    return control.SaveAs(filePath);
                }
            });
        }

        public override ValueTask CloseFilePreviews(string file, ServerCallContext context)
        {
            return SendViaSyncContext(() =>
            {
                lock (_syncRoot)
                {
                    // Matches are copied to a list first because removing from _controls while
                    // enumerating the Where query would throw. string.Equals compares ordinally,
                    // so the path must match case and form exactly.
                    IList<ControlItem> filePreviews = _controls.Where(o => o.filePath.Equals(file)).ToList();
                    foreach (ControlItem filePreview in filePreviews)
                    {
                        DestroyControl(filePreview.control);
                        _controls.Remove(filePreview);
                    }
                }
            });
        }

        public override ValueTask<bool> IsDocumentChanged(int id, ServerCallContext context)
        {
            return SendViaSyncContext(() =>
            {
                lock (_syncRoot)
                {
                    // Controls that are not interactive report no changes.
                    IInteractiveFilePreviewControl control = GetPreviewControl(id) as IInteractiveFilePreviewControl;
                    return control?.IsDocumentChanged() ?? false;
                }
            });
        }

        public override ValueTask SaveChanges(int id, ServerCallContext context)
        {
            return SendViaSyncContext(() =>
            {
                lock (_syncRoot)
                {
                    IInteractiveFilePreviewControl control = GetPreviewControl(id) as IInteractiveFilePreviewControl;
                    // Does nothing for a missing or non-interactive control.
                    control?.SaveChanges();
                }
            });
        }

        public override ValueTask<string> GetFilePreviewInformation(int id, ServerCallContext context)
        {
            return SendViaSyncContext(() =>
            {
                lock (_syncRoot)
                {
                    // Empty string when the id has no preview control.
                    return GetPreviewControl(id)?.FilePreviewInformation ?? string.Empty;
                }
            });
        }

        public override ValueTask Print(int id, ServerCallContext context)
        {
            return SendViaSyncContext(() =>
            {
                lock (_syncRoot)
                {
                    IFilePreviewControl control = GetPreviewControl(id);
                    // A missing control is ignored; an existing one must implement ISupportPrint
                    // or the cast throws InvalidCastException.
                    if (control == null)
                        return;
                    ((ISupportPrint)control).Print();
                }
            });
        }

        /// <summary>
        /// Blocks the RPC thread until the action has run on the captured thread; the result comes
        /// back through the closure and the returned ValueTask is already completed.
        /// </summary>
        private static ValueTask<T> SendViaSyncContext<T>(Func<T> action)
        {
            T result = default;
            _currentContext.Send(
                state =>
                {
                    result = action();
                }, null);
            return new ValueTask<T>(result);
        }

        private static ValueTask SendViaSyncContext(Action action)
        {
            _currentContext.Send(
                state =>
                {
                    action();
                }, null);
            return new ValueTask();
        }

        /// <summary>
        /// Returns an already completed ValueTask before the action runs, so the caller learns
        /// nothing of its outcome or exceptions.
        /// </summary>
        private static ValueTask PostViaSyncContext(Action action)
        {
            _currentContext.Post(
                state =>
                {
                    action();
                }, null);
            return new ValueTask();
        }
        #endregion

        #region Error handling

        /// <summary>
        /// The exception message serves both as the fault's message and as its string error data,
        /// together with the failing method's name.
        /// </summary>
        public override ServiceDetailException OnError(Exception e, string methodName)
        {
            return new ServiceDetailException(e.Message, methodName, new StringErrorData(e.Message), e);
        }

        #endregion

        #region IClientCallHandler

        /// <summary>
        /// The control for the id must implement IQueryFilePreviewControl, otherwise
        /// InvalidOperationException is thrown. On a false result the notification message is
        /// dropped and an empty string returned.
        /// </summary>
        public override ValueTask<Tuple<bool, string>> ExecuteDocumentRequest(int id, FilePreviewRequest request, ServerCallContext context)
        {
            return SendViaSyncContext(() =>
            {
                lock (_syncRoot)
                {
                    IQueryFilePreviewControl control = GetPreviewControl(id) as IQueryFilePreviewControl;
                    if (control == null)
                        throw new InvalidOperationException("File preview control is not IQueryFilePreviewControl");

                    string notificationMessage;
                    bool result = control.ExecuteDocumentRequest(request, out notificationMessage);
                    if (result)
                        return new Tuple<bool, string>(true, notificationMessage);
                    return new Tuple<bool, string>(false, string.Empty);
                }
            });
        }

        #endregion
    }
}
