using System;
using System.IO;
using SelroLia.DOCs.Model.Desktop;
using SelroLia.DOCs.Model.FilePreview.Contract;
using SelroLia.Reporting;

namespace SelroLia.DOCs.Model.References.Reporting
{
    /// <summary>
    /// Контекст предварительного просмотра отчета.
    /// Является адаптером для <see cref="OutputDocument"/> класса, который реализует интерфейс <see cref="IFilePreviewContext"/>.
    /// </summary>
    public class ReportPreviewContext : ReportGenerationContext, IFilePreviewContext, IDisposable, IFileObjectEditingState
    {
        #region Public properties

        /// <summary>
        /// Пустой идентификатор связанного объекта.
        /// </summary>
        public Guid LinkedObjectGuid { get; } = Guid.Empty;

        /// <summary>
        /// Значение, указывающее что доступна печать.
        /// Для отчетов печать всегда доступна, поэтому в виде константы возвращается значение <see langword="true"/>.
        /// </summary>
        public bool EnablePrint { get; } = true;

        #endregion

        #region Internal constructors

        /// <summary>
        /// Создает новый экземпляр контекста предварительного просмотра отчета.
        /// </summary>
        internal ReportPreviewContext()
        {
        }

        #endregion

        #region Internal constructors

        /// <summary>
        /// Создает новый экземпляр контекста предварительного просмотра отчета.
        /// </summary>
        internal ReportPreviewContext(ReferenceObject referenceObject, ComplexHierarchyLink link, OutputDocument report)
            : base(referenceObject, link)
        {
            _report = report ?? throw new ArgumentNullException(nameof(report));
            _object = referenceObject ?? throw new ArgumentNullException(nameof(referenceObject));

            ContentType = report.ContentType;
            // Reports are generated into the system temporary folder and are not overwritten or
            // opened by default.
            ReportFolderPath = Path.GetTempPath();
            OverwriteReportFile = false;
            OpenFile = false;

            report.InitializeContext(this, true);
        }

        #endregion

        #region Options

        /// <summary>
        /// Значение, указывающее, что создается временный предварительный просмотр, а не сохраняется файл отчета.
        /// Всегда имеет значение <see langword="true"/>.
        /// </summary>
        public override bool IsPreview => true;
        private readonly OutputDocument _report;
        private readonly ReferenceObject _object;

        #endregion

        #region IFilePreviewContext Members

        /// <summary>
        /// Путь к файлу отчета.
        /// </summary>
        public string FilePath => ReportFilePath;

        /// <summary>
        /// Параметры контекста предпросмотра.
        /// Отчеты не поддерживают параметры контекста предпросмотра.
        /// </summary>
        public string Parameters => null;

        /// <summary>
        /// Значение, указывающее, нужно ли отображать кнопки инструментов.
        /// </summary>
        public bool ShowToolsButtons { get; set; }

        /// <summary>
        /// Идентификатор объекта, от которого строится запрос для получения информации о связанных объектах.
        /// </summary>
        public int LinkedObjectId => -1;

        /// <summary>
        /// Идентификатор ссылки на объект, от которого строится запрос для получения информации о связанных объектах.
        /// </summary>
        public int LinkedReferenceId => -1;

        /// <summary>
        /// Признак поддержки асинхронного режима загрузки файла с репозитория.
        /// Всегда имеет значение <see langword="false"/>.
        /// </summary>
        public bool AsyncModeSupported => false;

        /// <summary>
        /// Произвольные настройки текущего контекста просмотра файлов.
        /// </summary>
        public string ConfigurationSettings => string.Empty;
        #endregion

        #region Public Methods
        /// <summary>
        /// Выполняет генерацию отчета.
        /// </summary>
        public void GenerateFile()
        {
            // Removes the file from the previous run before regenerating, but only when that run
            // marked it for removal. File.Exists returns false for a null path, so the first call
            // skips this.
            if (File.Exists(_previousTempFilePath) && _removeTempFile)
                File.Delete(_previousTempFilePath);

            // Cleared first so that a generation that fails does not leave a path to a file that
            // was already deleted.
            _previousTempFilePath = null;

            // Генерация файла отчета прямо в кэш предпросмотра может вызвать проблемы с открытием файла.
            // Например: при генерации отчетов будет залочен файл Word документа кеша предпросмотра объекта.
            ReportFilePath = null;

            CheckOutObjectIfNeed();

            ContentFilter = _report.GetFilter();

            // A saved preview of a Report that has a default folder is kept; every other result is
            // deleted later.
            if (_report is Report report && IsPreviewSaving)
                _removeTempFile = report.DefaultFolder == null;
            else
                // Все остальные результаты (HTML и т.п.) просмотра удаляются, т.к. они потом загружаются в память
                // Кроме того, предпросмотр HTML может быть в виде набора файлов. Для отчетов с изображениями например.
                _removeTempFile = true;

            // Предпросмотр изображения, если сохраняется отчет, должен перезаписывать 
            OverwriteReportFile = IsPreviewSaving && _report.OverwriteReportFile;

            // The explicit cast passes this object as the base generation context.
            _report.Generate(this as ReportGenerationContext);

            // Only a file that was actually created is remembered, so the next generation or
            // Dispose deletes nothing else.
            if (File.Exists(ReportFilePath))
                _previousTempFilePath = ReportFilePath;
        }

        private void CheckOutObjectIfNeed()
        {
            // Checkout happens only for a Report that has a default folder and an auto-attach
            // link, and only when an object is present.
            if (_report is Report report
                && report.DefaultFolder != null
                && report.AutoAttachLink.Value != Guid.Empty
                && _object != null)
                Desktop.Desktop.CheckOut(_object, false);
        }

        /// <summary>
        /// Проверяет, изменился ли контекст предпросмотра по сравнению с указанным.
        /// </summary>
        public bool IsChanged(IFilePreviewContext filePreviewContext)
        {
            // Any other kind of context, a different object or a different report counts as a
            // change. Otherwise a change means this file is older than the other one. A missing
            // file reads as DateTime.MaxValue, so a missing file here never counts as older.
            return !(filePreviewContext is ReportPreviewContext reportPreviewContext)
                || _object != reportPreviewContext._object
                || _report != reportPreviewContext._report
                || LastModificationTime < reportPreviewContext.LastModificationTime;
        }
            #endregion

            #region IAttachedFileActionContext
            /// <summary>
            /// Уникальный идентификатор средства просмотра файлов настроенного в объекте, если он отстутсвует, то <c>null</c>.
            /// </summary>
            public Guid CustomFilePreviewerGuid => Guid.Empty;

        /// <summary>
        /// Уникальный идентификатор средства просмотра файлов по умолчанию, для типа файла, <c>null</c> если средсвто для типа файла не установлено.
        /// </summary>
        public Guid DefaultFilePreviewerGuid
        {
            get
            {
                // The extension is lowercased and has no leading dot, for example "Result.DOCX"
                // gives "docx". Guid.Empty means no previewer is registered for it.
                var fileExtension = Path.GetExtension(FilePath)?.ToLower().TrimStart('.') ?? string.Empty;
                return (_report.Reference.Connection.FilePreviewers.GetFilePreviewer(fileExtension)?.Guid) ?? Guid.Empty;
            }
        }

        /// <summary>
        /// Контекст объекта владельца.
        /// </summary>
        public string ObjectContext => RootObjectId > 0 ? RootObjectId.ToString() : null;
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Освобождает неуправляемые ресурсы контекста.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Освобождает неуправляемые ресурсы контекста.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Temporary files are deleted only by an explicit Dispose call, never from a
            // finalizer.
            if (!disposing)
                return;

            // Both the remembered file and the current report file are subject to the same removal
            // flag.
            if (File.Exists(_previousTempFilePath) && _removeTempFile)
            {
                File.Delete(_previousTempFilePath);
                _previousTempFilePath = null;
            }

            if (File.Exists(ReportFilePath) && _removeTempFile)
                File.Delete(ReportFilePath);
        }

        #endregion

        #region Вспомогательные члены

        /// <summary>
        /// Время последнего изменения открытого объекта.
        /// </summary>
        public DateTime LastModificationTime
        {
            get
            {
                // DateTime.MaxValue stands in for a missing file, so comparisons in IsChanged
                // treat it as the newest possible time.
                if (!File.Exists(FilePath))
                    return DateTime.MaxValue;

                return File.GetLastWriteTime(FilePath);
            }
        }

        /// <summary>
        /// Может ли документ быть отредактирован
        /// </summary>
        public bool CanEditDocument => false;

        /// <summary>
        /// Расширение файла документа
        /// </summary>
        public string FileExtension => Path.GetExtension(FilePath)?.TrimStart('.').ToLower() ?? string.Empty;

        private string _previousTempFilePath;
        private bool _removeTempFile;

        public Guid HierarchyLink { get; set; }
        #endregion
    }
}
