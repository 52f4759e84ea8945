/*
 * Immutable pair of a bulk action type and the file versions it targets;
 * FileBulkOperationJsonConverter turns it into one bulk action line per version.
 */
using System.Collections.Generic;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Files;

namespace SelroLia.DOCs.FullTextSearch.Infastructure.Elasticsearch.Files
{
    public class FileBulkOperation
    {
        public FileBulkOperation(BulkOperationType operationType, IEnumerable<FileVersion> fileVersions)
        {
            OperationType = operationType;
            FileVersions = fileVersions;
        }

        public BulkOperationType OperationType { get; }
        public IEnumerable<FileVersion> FileVersions { get; }
    }
}
