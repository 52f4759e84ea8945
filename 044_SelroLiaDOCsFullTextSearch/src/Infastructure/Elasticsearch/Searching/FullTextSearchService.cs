/*
 * Public search entry point that runs a query against either the file-content index or the index
 * for a parameter group. It returns the matching object ids and versions. Each search runs inside
 * a connection-failure policy and goes through a handler chain built once in the constructor.
 * Paged from/size requests are tried first, and scrolling takes over when the results exceed that
 * window.
 */
using System.Collections.Generic;
using Nest;
using SelroLia.DOCs.Common.FullTextSearch;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Objects;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Searching.SearchQueries;
using SelroLia.DOCs.FullTextSearch.Domain.Services.Searching;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.FullTextSearch.Infastructure.Elasticsearch.Searching
{
    public class FullTextSearchService : IFullTextSearchService
    {
        private readonly FullTextSearchConnectionSettings _connectionSettings;
        private readonly ConnectionFailedPolicy _connectionFailedPolicy;
        private readonly PaginatedRequestHandler _requestHandler;
        /// <summary>
        /// The file-content index name comes from a resource string, so it is fixed for the
        /// service's lifetime.
        /// </summary>
        private readonly string _filesIndexName = new IndexName(Texts.FileContentIndexName);

        public FullTextSearchService(FullTextSearchConnectionSettings connectionSettings, int pageSize, int clientId)
        {
            _connectionSettings = connectionSettings;
            _connectionFailedPolicy = new ConnectionFailedPolicy();
            // Both handlers share pageSize; clientId becomes the search preference, so paged
            // requests from this service go to the same shard copies.
            _requestHandler = new PaginatedRequestHandler(pageSize, clientId, new ScrollRequestHandler(pageSize));
        }

        public IReadOnlyCollection<ObjectVersion> SearchFiles(SearchQuery searchQuery)
        {
            return _connectionFailedPolicy.Execute(() => Search(_filesIndexName, searchQuery));
        }

        public IReadOnlyCollection<ObjectVersion> SearchObjects(SearchQuery searchQuery, ParameterGroupId parameterGroupId)
        {
            return _connectionFailedPolicy.Execute(() =>
            {
                var indexName = new IndexName(parameterGroupId);
                return Search(indexName, searchQuery);
            });
        }

        private IReadOnlyCollection<ObjectVersion> Search(string indexName, SearchQuery searchQuery)
        {
            // A fresh client is created for each search and handed down the handler chain.
            return _requestHandler.Handle(indexName, searchQuery, CreateClient());
        }

        private ElasticClient CreateClient()
        {
            return ElasticClienelreRio.CreateClient(_connectionSettings);
        }
    }
}
