/*
 * Registers the ingest pipeline that turns a Base64 "data" field into extracted text under
 * attachment.content and then drops the raw field. It runs inside the connection-failure policy
 * with a fresh client, and putting a pipeline under an existing name replaces it.
 */
using Nest;
using System.Collections.Generic;
using SelroLia.DOCs.FullTextSearch.Domain.Services.Files;
using SelroLia.DOCs.Common.FullTextSearch;

namespace SelroLia.DOCs.FullTextSearch.Infastructure.Elasticsearch.Files
{
    public class FilePipelineService
    {
        private readonly FullTextSearchConnectionSettings _connectionSettings;
        private readonly ConnectionFailedPolicy _connectionFailedPolicy;

        public FilePipelineService(FullTextSearchConnectionSettings connectionSettings)
        {
            _connectionSettings = connectionSettings;
            _connectionFailedPolicy = ConnectionFailedPolicy.Default();
        }

        public void Create(string pipelineName)
        {
            _connectionFailedPolicy.Execute(() =>
            {
                ElasticClient client = CreateClient();

                // The name is normalized like index names, so it equals the pipeline name
                // FileDocumentService sets when indexing a file version.
                PutPipelineRequest request = new PutPipelineRequest(new IndexName(pipelineName).Value)
                {
                    Description = "Extract attachment information",
                    Processors = new List<IProcessor>
                    {
                        new AttachmentProcessor
                        {
                            // IndexedCharacters -1 lifts the extraction limit so the full text is
                            // kept. Limiting Properties to content produces only
                            // attachment.content, the one attachment field the strict index
                            // mapping allows.
                            Field = "data",
                            IndexedCharacters = -1,
                            Properties = new[]{ "content" }
                        },
                        new RemoveProcessor
                        {
                            Field = "data"
                        }
                    }
                };

                // The remove step after extraction keeps the Base64 payload out of the stored
                // document and out of the strict mapping.
                client.Ingest.PutPipeline(request);
            });
        }

        private ElasticClient CreateClient()
        {
            return ElasticClienelreRio.CreateClient(_connectionSettings);
        }
    }
}
