/*
 * Manages one Elasticsearch index per parameter group through the NEST client. It can create the
 * index with a strict mapping, add parameter fields, check existence, delete it and read back the
 * mapped parameters. Each public method derives the index name from the group id and runs inside
 * the connection-failure policy with a new client. AddParameter gives Create and Update the same
 * field layout, and GetParameters reverses it by parsing mapped property names back into parameter
 * ids.
 */
using Nest;
using System;
using System.Linq;
using SelroLia.DOCs.Common.FullTextSearch;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Objects;
using SelroLia.DOCs.FullTextSearch.Domain.Services.Objects.Indices;
using SelroLia.DOCs.ServerResources.Strings;
using IndexSettings = SelroLia.DOCs.FullTextSearch.Domain.Services.Objects.Indices.IndexSettings;

namespace SelroLia.DOCs.FullTextSearch.Infastructure.Elasticsearch.Objects.Indices
{
    public class ObjectIndexService : IObjectIndexService
    {
        private readonly FullTextSearchConnectionSettings _connectionSettings;
        private readonly ConnectionFailedPolicy _connectionFailedPolicy;

        public ObjectIndexService(FullTextSearchConnectionSettings connectionSettings)
        {
            _connectionSettings = connectionSettings;
            _connectionFailedPolicy = ConnectionFailedPolicy.Default();
        }

        public void Create(ParameterGroupId parameterGroupId, IndexSettings settings)
        {
            _connectionFailedPolicy.Execute(() =>
            {
                var client = CreateClient();
                String indexName = new IndexName(parameterGroupId);

                // Coercion is off, so values of the wrong type are rejected instead of converted.
                // Strict dynamic mapping rejects any document with a field not mapped here. Id and
                // version are stored as integers but not indexed, so they cannot be searched on.
                client.Indices.Create(
                    indexName,
                    index =>
                        index.Settings(s => s.Setting("index.mapping.coerce", false))
                        .Map(m =>
                            m.Dynamic(DynamicMapping.Strict)
                            .Properties(properties =>
                                properties
                                    .Number(k => k.Name("id").Type(NumberType.Integer).Index(false))
                                    .Number(k => k.Name("version").Type(NumberType.Integer).Index(false)))
                            .Properties(properties =>
                            {
                                // Each parameter in settings becomes one text field; an empty list
                                // leaves only id and version mapped.
                                foreach (var parameterId in settings.Parameters)
                                {
                                    AddParameter(properties, parameterId);
                                }

                                return properties;
                            })
        ));
            });
        }

        public void Delete(ParameterGroupId parameterGroupId)
        {
            _connectionFailedPolicy.Execute(() =>
            {
                var client = CreateClient();
                String indexName = new IndexName(parameterGroupId);

                // Validate turns an unsuccessful response into an exception, for example when
                // deleting an index that does not exist.
                Validate(client.Indices.Delete(indexName));
            });
        }

        public Boolean Exists(ParameterGroupId parameterGroupId)
        {
            return _connectionFailedPolicy.Execute(() =>
            {
                var client = CreateClient();
                String indexName = new IndexName(parameterGroupId);

                return client.Indices.Exists(indexName).Exists;
            });
        }

        public void Update(ParameterGroupId parameterGroupId, IndexSettings settings)
        {
            _connectionFailedPolicy.Execute(() =>
            {
                var client = CreateClient();
                String indexName = new IndexName(parameterGroupId);

                // The put-mapping request only adds fields to the existing mapping. A parameter
                // already mapped with a different definition makes the response invalid, and
                // Validate then throws.
                Validate(client.Map<Object>(m =>
                    m.Index(indexName)
                    .Properties(properties =>
                    {
                        foreach (var parameterId in settings.Parameters)
                        {
                            AddParameter(properties, parameterId);
                        }

                        return properties;
                    })));
            });
        }

        public IndexSettings GetSettings(ParameterGroupId parameterGroupId)
        {
            return _connectionFailedPolicy.Execute(() =>
            {
                var client = CreateClient();
                String indexName = new IndexName(parameterGroupId);

                var response = client.Indices.GetMapping<Object>(t => t.Index(indexName));
                Validate(response);

                // The mapping is taken from this index name's entry in the response.
                return new IndexSettings(GetParameters(response.Indices[indexName].Mappings));
            });
        }

        /// <summary>
        /// Throws InvalidOperationException with the server's error text whenever the response is
        /// not valid.
        /// </summary>
        private static void Validate(ResponseBase response)
        {
            if (!response.IsValid)
            {
                throw new InvalidOperationException(response.ServerError.Error.ToString());
            }
        }

        private static ParameterId[] GetParameters(TypeMapping mappings)
        {
            // Properties whose names do not parse as a Guid are dropped, so "id" and "version"
            // never appear among the returned parameters.
            return mappings.Properties
                .Select(t => TryCreateParameterId(t.Value.Name))
                .Where(t => t != null)
                .ToArray();
        }

        private static ParameterId TryCreateParameterId(PropertyName propertyName)
        {
            if (!Guid.TryParse(propertyName.Name, out var parameterId))
            {
                return null;
            }

            return new ParameterId(parameterId);
        }

        private void AddParameter(PropertiesDescriptor<Object> properties, ParameterId parameterId)
        {
            // The main field uses the index's default analysis. A subfield named
            // Texts.LangFieldName analyzes the same value with Texts.LangAnalyzerName.
            String fieldName = new FieldName(parameterId);

            properties.Text(t => t
                .Name(fieldName)
                .Fields(fs => fs
                    .Text(ft => ft
                        .Name(Texts.LangFieldName)
                        .Analyzer(Texts.LangAnalyzerName))));
        }

        private ElasticClient CreateClient() => ElasticClienelreRio.CreateClient(_connectionSettings);
    }
}
