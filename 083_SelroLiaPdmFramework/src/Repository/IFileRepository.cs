using System;
using System.Collections.Generic;
using System.Threading;
using SelroLia;
using SelroLia.PdmFramework.Nomenclature;
using SelroLia.PdmFramework.Publications;
using SelroLia.PdmFramework.Repository.Wrappers;
using SelroLia.PdmFramework.Structure;
using SelroLia.PdmFramework.TechnicalRequirements;
using SelroLia.PdmFramework.UiControls;
using SelroLia.PdmFramework.WorkSession;

namespace SelroLia.PdmFramework.Repository {
	/// <summary>
	/// Contract for the design-file repository: working copies, working folders, file selection
	/// dialogs, explorer panels and change polling.
	/// </summary>
	public interface IFileRepository {
        WorkingCopyCollection GetFragments(IWorkingCopy workingCopy);

        /// <summary>
        /// Синхронизирует список рабочих мест.
        /// В метод нужно передать список путей к рабочим папкам рабочих мест, доступных пользователю в данный момент.
        /// По результату выполнения метода, репозитарий разорвёт подключение ко всем рабочим мест, которые отсутствуют
        /// в присланном списке, и подключится ко всем рабочим местам из присланного списка, к которым ещё не был подключён.
        /// Подключение подразумевает момент времени, когда происходит зашифровывание для указанного рабочего места.
        /// </summary>
        /// <param name="workingFolders">Список путей к рабочему месту</param>
        void LoadWorkingFolders(ICollection<string> workingFolders);

        /// <summary>
        /// Загружает tfr файлы для документов из <paramref name="workingCopies"/>.
        /// Возвращает словарь, в котором для каждого переданного рабочего документа хранятся
        /// пути к загруженным tfr-файлам.
        /// </summary>
        /// <param name="updateTfrIfExists">При <see langword="true"/> tfr-файлы всегда будут обновляться,
        /// при <see langword="false"/> tfr-файлы не будут загружаться, если они уже существуют на клиенте.</param>
        /// <exception cref="FileRepresentationNotConfiguredServerException">
        /// Не настроен сервер представлений. Сменить текущий источник данных, настроить сервер представлений для
        /// текущего источника данных или выбрать другой источник данных.
        /// </exception>
        /// <exception cref="FileRepresentationServerConnectionFailedException">
        /// Не удалось установить соединение с сервером представлений. Проверить состояние сервера представлений.
        /// </exception>
        Dictionary<IWorkingCopy, ICollection<string>> GetTfrFiles(
            ICollection<IWorkingCopy> workingCopies, bool updateTfrIfExists, CancellationToken cancellationToken = default);

        /// <summary>
        /// Returns one flag per passed working copy, telling whether tfr files exist on the server,
        /// without downloading them as GetTfrFiles does.
        /// </summary>
        Dictionary<IWorkingCopy, bool> HasTfrFilesOnServer(ICollection<IWorkingCopy> workingCopies);

        IWorkingCopy Create();
        /// <summary>
        /// The recursive flag is passed through to the implementation; this contract gives it no
        /// further meaning.
        /// </summary>
        IWorkingCopy Add(AbsolutePath info, bool recursive);
        AddDialogResult AddDialog(AddDialogParameters parameters);
        IWorkingCopy SaveAs(AbsolutePath info, AddDialogResult parameters);
        /// <summary>
        /// The async variants take an AsyncCallback in place of a return value, so the result
        /// reaches the caller only through that callback.
        /// </summary>
        void SaveAsAsync(AbsolutePath path, AddDialogResult parameters, AsyncCallback callback);
        WorkingCopyCollection Select(List<String> extensions, bool multipleSelect, bool hidePreview, out bool openForPreview);
        /// <summary>
        /// The overloads taking IntPtr owner let the dialog be parented to a given native window
        /// handle.
        /// </summary>
        WorkingCopyCollection Select(IntPtr owner, List<String> extensions, bool multipleSelect, bool hidePreview, out bool openForPreview);
        ICollection<IRepositoryFolder> Select(IRepositoryFolder selectedFolder, bool multipleSelect);
        ICollection<IRepositoryFolder> Select(IntPtr owner, IRepositoryFolder selectedFolder, bool multipleSelect);
        IRepositoryItem Find(IFileSystemPath path);
        void FindAsync(IFileSystemPath path, AsyncCallback callback);
        /// <summary>
        /// Batch form of Find: takes an array of paths and returns an array of items.
        /// </summary>
        IRepositoryItem[] Find(IFileSystemPath[] path);
        FileReaderFactoryCollection ReaderFactory { get; }
        OpenFileHandlerCollection OpenFileHandlers { get; }
        /// <summary>
        /// Do not confuse this with the list of folders passed to LoadWorkingFolders; this property
        /// exposes a single path.
        /// </summary>
        string WorkingFolder { get; }
        IExplorerControl CreateExplorer(bool caption);
        IExplorerControl CreateExplorer(bool caption, RepositoryFileTypeCollection filter);
        IExplorerControl CreateExplorer(bool caption, List<String> extensions);
        IRepositoryFolder GetRootFolder();
        /// <summary>
        /// Use GetRootFolders when several roots may exist; GetRootFolder returns only one folder.
        /// </summary>
        IRepositoryFolder[] GetRootFolders();
        IRepositoryFolder CreateRootFolder(string path);

        ISupportFileType SupportFileType { get; }
		ISupportDocumentType SupportDocumentType { get; }
		ISupportWorkingFolder SupportWorkingFolder { get; }

        /// <summary>
        /// lastCheckDate is passed by ref, so the caller's variable can be advanced after each
        /// call. Keep passing the same variable between polls so each check starts where the last
        /// one ended.
        /// </summary>
        ICollection<IRepositoryItem> GetChanged(ICollection<IRepositoryItem> items, ref DateTime lastCheckDate);
        /// <summary>
        /// Also returns, through an out parameter, the remote paths related to the change check.
        /// </summary>
        ICollection<IRepositoryItem> GetChanged(ICollection<IRepositoryItem> items, ref DateTime lastCheckDate, out ICollection<IFileSystemPath> remotePaths);
    }
}
