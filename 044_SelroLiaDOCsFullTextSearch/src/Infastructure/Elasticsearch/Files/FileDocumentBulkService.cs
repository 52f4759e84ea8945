/*
 * Deletes file versions from the file content index in a single bulk request. The request body is
 * serialized by FileBulkOperationJsonConverter and sent through the low-level Elasticsearch client
 * under the connection-failure policy.
 */
using Elasticsearch.Net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common.FullTextSearch;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Files;
using SelroLia.DOCs.FullTextSearch.Domain.Services.Files;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.FullTextSearch.Infastructure.Elasticsearch.Files
{
    public class FileDocumentBulkService : IFileDocumentBulkService
    {
        private readonly FullTextSearchConnectionSettings _connectionSettings;
        private readonly ConnectionFailedPolicy _connectionFailedPolicy;
        /// <summary>
        /// The index name is computed once per instance from the configured resource text.
        /// </summary>
        private readonly String _indexName = new IndexName(Texts.FileContentIndexName);

        public FileDocumentBulkService(FullTextSearchConnectionSettings connectionSettings)
        {
            _connectionSettings = connectionSettings;
            _connectionFailedPolicy = ConnectionFailedPolicy.Default();
        }

        public void Delete(IEnumerable<FileVersion> fileVersions)
        {
            // Client creation, serialization and sending all happen inside the delegate. As a
            // result, fileVersions is enumerated each time the policy invokes it.
            _connectionFailedPolicy.Execute(() =>
            {
                var client = CreateClient();
                var content = SerializeToNdjson(new FileBulkOperation(BulkOperationType.Delete, fileVersions));

                // The index is given in the request path, which is why each action line carries
                // only _id.
                client.Bulk<Nest.BulkResponse>(_indexName, content);
            });
        }

        private IElasticLowLevelClient CreateClient()
        {
            return ElasticClienelreRio.CreateClient(_connectionSettings).LowLevel;
        }

        private String SerializeToNdjson(FileBulkOperation bulkOperation)
        {
            return JsonConvert.SerializeObject(bulkOperation, Formatting.None, new FileBulkOperationJsonConverter());
        }
    }
}
