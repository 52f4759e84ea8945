/*
 * Checks for the file-content index and creates it via the NEST client, each call running inside
 * the connection-failure policy with a fresh client. Created indices use a strict mapping that
 * holds only id, version and attachment.content. Names pass through IndexName before use, matching
 * how FileDocumentService resolves its index name.
 */
using Nest;
using System;
using SelroLia.DOCs.FullTextSearch.Domain.Services.Files;
using SelroLia.DOCs.Common.FullTextSearch;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.FullTextSearch.Infastructure.Elasticsearch.Files
{
    public class FileIndexService
    {
        private readonly FullTextSearchConnectionSettings _connectionSettings;
        private readonly ConnectionFailedPolicy _connectionFailedPolicy;

        public FileIndexService(FullTextSearchConnectionSettings connectionSettings)
        {
            _connectionSettings = connectionSettings;
            _connectionFailedPolicy = ConnectionFailedPolicy.Default();
        }

        public bool Exists(string indexName)
        {
            return _connectionFailedPolicy.Execute(() =>
            {
                ElasticClient client = CreateClient();
                return client.Indices.Exists(new IndexName(indexName).Value).Exists;
            });
        }

        public void Create(string indexName)
        {
            _connectionFailedPolicy.Execute(() =>
            {
                ElasticClient client = CreateClient();
                // With coercion off, numeric fields reject strings such as "5" and fractional
                // numbers rather than converting them. Strict dynamic mapping makes any document
                // with an unmapped field fail, so the pipeline must remove "data" before storage.
                // Id and version are stored but not indexed, so they cannot be searched on.
                // attachment.content also gets a subfield analyzed by the configured language
                // analyzer.
                client.Indices.Create(new IndexName(indexName).Value, index => index
                    .Settings(s => s.Setting("index.mapping.coerce", false))
                    .Map(m => m
                        .Dynamic(DynamicMapping.Strict)
                        .Properties(properties => properties
                        .Number(k => k
                            .Name("id")
                            .Type(NumberType.Integer)
                            .Index(false))
                        .Number(k => k
                            .Name("version")
                            .Type(NumberType.Integer)
                            .Index(false))
                        .Text(t => t
                            .Name("attachment.content")
                            .Fields(fs => fs
                                .Text(ft => ft
                                    .Name(Texts.LangFieldName)
                                    .Analyzer(Texts.LangAnalyzerName))))
                        )
                    )
                );
            });
        }

        private ElasticClient CreateClient()
        {
            return ElasticClienelreRio.CreateClient(_connectionSettings);
        }
    }
}
