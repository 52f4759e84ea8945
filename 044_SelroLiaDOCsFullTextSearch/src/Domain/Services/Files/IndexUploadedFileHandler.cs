/*
 * Indexes the single version named by an upload, but only when full-text indexing is enabled both
 * globally in the file server configuration and on the upload's storage.
 */
namespace SelroLia.DOCs.FullTextSearch.Domain.Services.Files
{
    using System;
    using FileServerConfig;
    using Models.Files;

    public class IndexUploadedFileHandler
    {
        private readonly IIndexFilesInStorageService _indexFilesInStorageService;
        private readonly FileServerConfiguration _fileServerConfiguration;

        public IndexUploadedFileHandler(IIndexFilesInStorageService indexFilesInStorageService,
            FileServerConfiguration fileServerConfiguration)
        {
            _indexFilesInStorageService = indexFilesInStorageService ?? throw new ArgumentNullException(nameof(indexFilesInStorageService));
            _fileServerConfiguration = fileServerConfiguration ?? throw new ArgumentNullException(nameof(fileServerConfiguration));
        }

        public void Handle(UploadedFile uploadedFile)
        {
            if (!_fileServerConfiguration.FullTextSearchIndexingEnabled)
            {
                return;
            }

            // Storage names match ignoring case, so an upload naming "Docs" finds a storage
            // configured as "docs"; an unknown name gives null and the upload is skipped.
            var storage =
                _fileServerConfiguration.Storages.Find(t => string.Equals(t.Name, uploadedFile.StorageName,
                    StringComparison.OrdinalIgnoreCase));
            if (storage == null || !storage.FullTextSearchIndexingEnabled)
            {
                return;
            }
            
            var fileVersion = new FileVersion(uploadedFile.FileId, uploadedFile.FileVersion, uploadedFile.FilePath);
            // Unlike the storage walk, this calls Index directly, so nothing checks whether the
            // version is already in the index.
            _indexFilesInStorageService.Index(fileVersion);
        }
    }
}
