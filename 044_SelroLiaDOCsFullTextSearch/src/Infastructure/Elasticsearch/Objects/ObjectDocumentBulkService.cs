/*
 * Sends objects to Elasticsearch as bulk index or update requests against the index named after a
 * parameter group. Index and Update each run Bulk through a connection-failure policy. Bulk
 * serializes each object to NDJSON with ObjectBulkJsonConverter and packs the lines into request
 * bodies whose UTF-8 size is held to the configured maximum. It sends a request whenever the next
 * object would overflow that maximum, and once more for the remainder.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Elasticsearch.Net;
using Newtonsoft.Json;
using SelroLia.DOCs.Common.FullTextSearch;
using SelroLia.DOCs.FullTextSearch.Domain.Models.FileSystem;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Objects;
using SelroLia.DOCs.FullTextSearch.Domain.Services.Objects;
using SelroLia.DOCs.FullTextSearch.Extensions;

namespace SelroLia.DOCs.FullTextSearch.Infastructure.Elasticsearch.Objects
{
    public class ObjectDocumentBulkService : IObjectDocumentBulkService
    {
        private readonly FullTextSearchConnectionSettings _connectionSettings;
        /// <summary>
        /// Upper bound, in bytes, for the body of one bulk request, compared against the UTF-8
        /// length of the accumulated NDJSON.
        /// </summary>
        private readonly ByteCount _maxContentLength;
        private readonly ConnectionFailedPolicy _connectionFailedPolicy;

        public ObjectDocumentBulkService(
            FullTextSearchConnectionSettings connectionSettings,
            ByteCount maxContentLength)
        {
            _connectionSettings =
                connectionSettings ?? throw new ArgumentNullException(nameof(connectionSettings));

            _maxContentLength =
                maxContentLength ?? throw new ArgumentNullException(nameof(maxContentLength));

            _connectionFailedPolicy = ConnectionFailedPolicy.Default();
        }

        /// <summary>
        /// https://www.elastic.co/guide/en/elasticsearch/reference/7.9/getting-started-update-documents.html
        /// https://www.elastic.co/guide/en/elasticsearch/reference/7.9/docs-bulk.html
        /// </summary>
        public void Index(IEnumerable<ObjectData> objects, ParameterGroupId parameterGroupId)
        {
            _connectionFailedPolicy.Execute(
                () => Bulk(objects, parameterGroupId, BulkOperationType.Index));
        }

        public void Update(IEnumerable<ObjectData> objects, ParameterGroupId parameterGroupId)
        {
            _connectionFailedPolicy.Execute(
                () => Bulk(objects, parameterGroupId, BulkOperationType.Update));
        }

        private void Bulk(IEnumerable<ObjectData> objects, ParameterGroupId parameterGroupId, BulkOperationType operationType)
        {
            // Each Bulk call creates its own client and posts the raw NDJSON string as the request
            // body through the low-level API.
            var client = CreateClient();

            var indexName = new IndexName(parameterGroupId);
            // Index requests name an ingest pipeline identical to the index name; update requests
            // send no extra parameters.
            var bulkRequestParameters = operationType switch
            {
                BulkOperationType.Index => new BulkRequestParameters { Pipeline = indexName },
                _ => null // https://www.elastic.co/guide/en/elasticsearch/reference/7.9/mapping-attachment-type.html
            };
            var jsonConverter = new ObjectBulkJsonConverter(operationType);

            var requestBuilder = new StringBuilder();
            var requestContentSize = new ByteCount();

            foreach (var obj in objects)
            {
                string objectNdJson = SerializeToNdjson(obj, jsonConverter);
                // Length in UTF-8 bytes, not characters, so multibyte text is counted by its real
                // payload size.
                var objectLength = ByteCount.GetTextLength(objectNdJson, Encoding.UTF8);
                // Example with a 1000-byte limit and objects of 400, 400 and 300 bytes: after two
                // objects the size is 800, and 800 + 300 exceeds 1000, so the first two are sent,
                // the buffer resets, and the third starts a new request sent after the loop.
                if (requestContentSize + objectLength > _maxContentLength)
                {
                    client.Bulk<Nest.BulkResponse>(indexName, requestBuilder.ToString(), bulkRequestParameters);
                    requestBuilder.Clear();
                    requestContentSize = new ByteCount();
                }

                requestBuilder.Append(objectNdJson);
                requestContentSize += objectLength;
            }

            // Flushes the last batch; when objects is empty nothing was appended, so no request is
            // sent.
            if (requestBuilder.Length > 0)
            {
                client.Bulk<Nest.BulkResponse>(indexName, requestBuilder.ToString(), bulkRequestParameters);
            }
        }

        private string SerializeToNdjson(ObjectData @object, ObjectBulkJsonConverter jsonConverter)
        {
            // Formatting.None keeps each JSON object on one line, which the NDJSON body depends
            // on.
            return JsonConvert.SerializeObject(@object, Formatting.None, jsonConverter);
        }

        private IElasticLowLevelClient CreateClient()
        {
            return ElasticClienelreRio.CreateClient(_connectionSettings).LowLevel;
        }
    }
}
