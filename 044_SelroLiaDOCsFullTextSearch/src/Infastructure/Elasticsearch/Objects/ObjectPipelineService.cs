/*
 * Manages one Elasticsearch ingest pipeline per parameter group, named by that group's index name,
 * which replaces formatted text fields with their extracted plain text when documents are
 * ingested. Create builds the processor chain from the settings and stores it, while Delete
 * removes the pipeline by the same name. Each operation runs inside the connection-failure policy
 * and creates its own client.
 */
using Nest;
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.FullTextSearch;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Objects;
using SelroLia.DOCs.FullTextSearch.Domain.Services.Objects.Pipelines;

namespace SelroLia.DOCs.FullTextSearch.Infastructure.Elasticsearch.Objects
{
    public class ObjectPipelineService : IObjectPipelineService
    {
        private readonly FullTextSearchConnectionSettings _connectionSettings;
        private readonly ConnectionFailedPolicy _connectionFailedPolicy;

        public ObjectPipelineService(FullTextSearchConnectionSettings connectionSettings)
        {
            _connectionSettings = connectionSettings;
            _connectionFailedPolicy = ConnectionFailedPolicy.Default();
        }

        public void Create(ParameterGroupId parameterGroupId, PipelineSettings pipelineSettings)
        {
            _connectionFailedPolicy.Execute(() =>
            {
                var client = CreateClient();
                var request = new PutPipelineRequest(new IndexName(parameterGroupId).Value)
                {
                    Description = "Extract plain text from formatted",
                    Processors = CreateProcessors(pipelineSettings)
                };
                var response = client.Ingest.PutPipeline(request);
                // An invalid response is turned into an exception carrying the debug information,
                // so a rejected pipeline is reported as an error.
                if (!response.IsValid)
                    throw new InvalidOperationException(response.DebugInformation, response.OriginalException);
            });
        }

        public void Delete(ParameterGroupId parameterGroupId)
        {
            _connectionFailedPolicy.Execute(() =>
            {
                var client = CreateClient();
                var request = new DeletePipelineRequest(new IndexName(parameterGroupId).Value);
                // The delete response is not checked, so a rejected delete does not throw.
                client.Ingest.DeletePipeline(request);
            });
        }

        /// <summary>
        /// Each formatted field gets three processors in order: extract, copy back, then drop the
        /// temporary field. The remove must follow the set that reads it. With no formatted
        /// parameters the list is empty.
        /// </summary>
        private IEnumerable<IProcessor> CreateProcessors(PipelineSettings pipelineSettings)
        {
            var processors = new List<IProcessor>();

            foreach (var parameter in pipelineSettings.FormattedTextTypeParameters)
            {
                String fieldName = new FieldName(parameter);
                String temporaryFieldName = new FieldName("temp-" + fieldName);

                // IndexedCharacters -1 removes the attachment processor's character limit, and
                // only the content property is extracted.
                processors.Add(new AttachmentProcessor()
                {
                    Field = fieldName,
                    TargetField = temporaryFieldName,
                    IndexedCharacters = -1,
                    Properties = new String[] { "content" }
                });

                // The doubled braces escape to a mustache template. For a temporary field named
                // temp-body the value is {{temp-body.content}}, which overwrites the original
                // field with its plain text.
                processors.Add(new SetProcessor()
                {
                    Field = fieldName,
                    Value = $"{{{{{temporaryFieldName}.content}}}}"
                });

                processors.Add(new RemoveProcessor()
                {
                    Field = temporaryFieldName
                });
            }

            return processors;
        }

        private ElasticClient CreateClient() => ElasticClienelreRio.CreateClient(_connectionSettings);
    }
}
