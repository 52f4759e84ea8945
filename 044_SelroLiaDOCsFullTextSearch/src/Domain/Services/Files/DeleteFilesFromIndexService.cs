/*
 * Removes a storage's files from the full-text index in bulk. File histories are grouped into
 * batches of the configured size, the first version of each history is taken, and each non-empty
 * batch goes to one Delete call.
 */
namespace SelroLia.DOCs.FullTextSearch.Domain.Services.Files
{
    using System.Collections.Generic;
    using System.Linq;
    using Common;
    using Models.Files;

    public class DeleteFilesFromIndexService
    {
        private readonly IFileDocumentBulkService _fileDocumentService;
        private readonly int _bulkSize;

        public DeleteFilesFromIndexService(IFileDocumentBulkService fileDocumentService, int bulkSize)
        {
            _fileDocumentService = fileDocumentService;
            _bulkSize = bulkSize;
        }

        public void DeleteFromIndex(IFileStorage storage)
        {
            foreach (var files in storage.EnumerateFiles().Batch(_bulkSize))
            {
                DeleteFromIndex(files);
            }
        }

        private void DeleteFromIndex(IEnumerable<IFileHistory> files)
        {
            // A history with no versions yields null and is dropped; if every history in a batch
            // is dropped, no service call is made.
            var filesToDelete = files.Select(t => t.EnumerateVersions().FirstOrDefault()).Where(t => t != null).ToArray();
            if (filesToDelete.Length == 0)
            {
                return;
            }

            _fileDocumentService.Delete(filesToDelete);
        }
    }
}
