/*
 * Indexes file versions for full-text search. Index(storage) walks every file history in a storage
 * and passes its latest version to Index(FileVersion), but only when the document service reports
 * that version is not indexed yet. Index(FileVersion) prefers text from the extractor; when
 * extraction fails it sends the raw file, unless the file's length exceeds the configured limit.
 * Oversized files are logged as warnings and skipped instead of thrown, so one large file does not
 * stop a storage walk.
 */
namespace SelroLia.DOCs.FullTextSearch.Domain.Services.Files
{
    using System;
    using FullTextSearch.Infastructure.Elasticsearch.Files;
    using SelroLia.DOCs.ServerResources.Strings;
    using Models.FileSystem;
    using Models.Files;
    using global::NLog;

    public class IndexFilesInStorageService : IIndexFilesInStorageService
    {
        private readonly IFileDocumentService _fileDocumentService;
        private readonly IFileSystem _fileSystem;
        private readonly IIndexedTextExtractor _grbIndexedTextExtractor;
        private readonly ILogger _logger;
        /// <summary>
        /// Upper bound compared with the file length before the raw file is sent; it is checked
        /// only when text extraction fails.
        /// </summary>
        private readonly ByteCount _maxFileLength;

        public IndexFilesInStorageService(
            IFileDocumentService fileDocumentService,
            IFileSystem fileSystem,
            IIndexedTextExtractor grbIndexedTextExtractor,
            ILogger logger,
            ByteCount maxFileLength
        )
        {
            _fileDocumentService = fileDocumentService ?? throw new ArgumentNullException(nameof(fileDocumentService));
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _grbIndexedTextExtractor = grbIndexedTextExtractor ?? throw new ArgumentNullException(nameof(grbIndexedTextExtractor));
            _logger = logger;
            _maxFileLength = maxFileLength ?? throw new ArgumentNullException(nameof(maxFileLength));
        }

        public void Index(IFileStorage storage)
        {
            if (storage == null)
            {
                throw new ArgumentNullException(nameof(storage));
            }

            foreach (var file in storage.EnumerateFiles())
            {
                IndexLatestVersion(file);
            }
        }

        private void IndexLatestVersion(IFileHistory fileHistory)
        {
            var file = fileHistory.FindLatestVersion();
            // Skips histories without a latest version and versions the document service already
            // reports as existing, so rerunning Index over a storage only picks up new versions.
            if (file == null || _fileDocumentService.Exists(file))
            {
                return;
            }
            
            Index(file);
        }

        public void Index(FileVersion fileVersion)
        {
            if (fileVersion == null)
            {
                throw new ArgumentNullException(nameof(fileVersion));
            }

            try
            {
                // Extracted text is indexed under the version's id and number, and this path never
                // checks the length limit.
                if (_grbIndexedTextExtractor.TryExtract(fileVersion.FilePath, out var text))
                {
                    _fileDocumentService.Index(text, fileVersion.Id, fileVersion.Version);
                    return;
                }

                if (_fileSystem.GetFileLength(fileVersion) > _maxFileLength)
                {
                    LogHttpMaxContentLengthExceeded(fileVersion);
                    return;
                }

                // Sends the file version itself; a size rejection raised as
                // HttpMaxContentLengthExceededException is caught below and gets the same warning
                // as the length pre-check.
                _fileDocumentService.Index(fileVersion);
            }
            catch (HttpMaxContentLengthExceededException)
            {
                LogHttpMaxContentLengthExceeded(fileVersion);
            }
        }

        private void LogHttpMaxContentLengthExceeded(FileVersion fileVersion)
        {
            _logger.Warn(string.Format(Texts.SizeOfTransferringDataExceedsLimitWarning, fileVersion.FilePath));
        }
    }
}
