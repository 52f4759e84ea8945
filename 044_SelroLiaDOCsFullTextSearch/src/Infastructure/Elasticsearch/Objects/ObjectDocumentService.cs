/*
 * Reads, indexes, partially updates and deletes single object documents in a parameter group's
 * index through the low-level Elasticsearch client. Each operation uses the index named from the
 * group id and a document id built from the ObjectData. Each runs inside the connection-failure
 * policy with a new client. Documents are serialized with ObjectDocumentJsonConverter.
 */
using Elasticsearch.Net;
using Newtonsoft.Json;
using System;
using System.Net;
using SelroLia.DOCs.Common.FullTextSearch;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Objects;
using SelroLia.DOCs.FullTextSearch.Domain.Services.Objects;

namespace SelroLia.DOCs.FullTextSearch.Infastructure.Elasticsearch.Objects
{
    public class ObjectDocumentService : IObjectDocumentService
    {
        private readonly FullTextSearchConnectionSettings _connectionSettings;
        private readonly ConnectionFailedPolicy _connectionFailedPolicy;

        public ObjectDocumentService(FullTextSearchConnectionSettings connectionSettings)
        {
            _connectionSettings = connectionSettings;
            _connectionFailedPolicy = ConnectionFailedPolicy.Default();
        }

        public Boolean Exists(ObjectData objectData, ParameterGroupId parameterGroupId)
        {
            return _connectionFailedPolicy.Execute(() =>
            {
                var client = CreateClient();
                var response = client.Get<StringResponse>(new IndexName(parameterGroupId), new DocumentId(objectData));

                // Only HTTP 200 counts as present. A 404 for a missing document or index, like any
                // other status, returns false.
                return response.HttpStatusCode == (Int32)HttpStatusCode.OK;
            });
        }

        public void Index(ObjectData objectData, ParameterGroupId parameterGroupId)
        {
            _connectionFailedPolicy.Execute(() =>
            {
                var client = CreateClient();

                var document = CreateIndexingDocument(objectData);
                // The pipeline shares the name derived from the group id, which is also passed as
                // the index. The pipeline from ObjectPipelineService.Create must exist for this
                // group before indexing.
                String pipeline = new IndexName(parameterGroupId);

                var parameters = new IndexRequestParameters() { Pipeline = pipeline };
                client.Index<StringResponse>(pipeline, new DocumentId(objectData), document, parameters);
            });
        }

        public void Update(ObjectData objectData, ParameterGroupId parameterGroupId)
        {
            _connectionFailedPolicy.Execute(() =>
            {
                var client = CreateClient();
                // Unlike Index, this request passes no pipeline parameter.
                var request = CreateUpdatingDocument(objectData);

                client.Update<StringResponse>(new IndexName(parameterGroupId), new DocumentId(objectData), request);
            });
        }

        public void Delete(ObjectData objectData, ParameterGroupId parameterGroupId)
        {
            _connectionFailedPolicy.Execute(() =>
            {
                var client = CreateClient();
                client.Delete<StringResponse>(new IndexName(parameterGroupId), new DocumentId(objectData));
            });
        }

        private String CreateIndexingDocument(ObjectData @object) => SerializeToJson(@object);

        private static String SerializeToJson(ObjectData @object)
        {
            return JsonConvert.SerializeObject(@object, Formatting.None, new ObjectDocumentJsonConverter());
        }

        /// <summary>
        /// Wraps the serialized object in a partial-update body, e.g. {"doc": {"id":7,"version":3}}
        /// for an object with no parameters. Elasticsearch then merges these fields into the stored
        /// document instead of replacing it.
        /// </summary>
        private String CreateUpdatingDocument(ObjectData @object) => "{\"doc\": " + SerializeToJson(@object) + "}";

        private IElasticLowLevelClient CreateClient()
        {
            return ElasticClienelreRio.CreateClient(_connectionSettings).LowLevel;
        }
    }
}
