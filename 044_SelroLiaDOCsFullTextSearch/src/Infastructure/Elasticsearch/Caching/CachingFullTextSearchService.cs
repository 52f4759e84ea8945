/*
 * Wraps another full-text search service and stores its file and object search results in a shared
 * in-memory cache keyed by the query. On a miss, GetOrCreate runs the inner search, and CreateItem
 * pairs the results with cache options chosen by how many results came back.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Objects;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Searching.SearchQueries;
using SelroLia.DOCs.FullTextSearch.Domain.Services.Searching;

namespace SelroLia.DOCs.FullTextSearch.Infastructure.Elasticsearch.Caching
{
    internal class CachingFullTextSearchService : IFullTextSearchService
    {
        private readonly IFullTextSearchService _service;
        /// <summary>
        /// Item1 is a minimum result count, and Item2 is the options attached to result sets at
        /// least that large.
        /// </summary>
        private readonly (int, CacheOptions) _cacheOptions;

        public CachingFullTextSearchService(
            IFullTextSearchService service,
            (int, CacheOptions cacheOptions) cacheOptions)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
            _cacheOptions = cacheOptions;
        }

        public IReadOnlyCollection<ObjectVersion> SearchFiles(SearchQuery query)
        {
            // File and object searches share one cache, so each kind prefixes its keys.
            return MemoryCacheSingleton<IReadOnlyCollection<ObjectVersion>>.Instance.GetOrCreate("files:" + CreateKey(query), () =>
            {
                var results = _service.SearchFiles(query);
                return CreateItem(results);
            });
        }

        public IReadOnlyCollection<ObjectVersion> SearchObjects(SearchQuery query, ParameterGroupId parameterGroupId)
        {
            return MemoryCacheSingleton<IReadOnlyCollection<ObjectVersion>>.Instance.GetOrCreate($"objects:{parameterGroupId}:" + CreateKey(query), () =>
            {
                var results = _service.SearchObjects(query, parameterGroupId);
                return CreateItem(results);
            });
        }

        /// <summary>
        /// Including the runtime type name of Text keeps different text kinds with equal values
        /// apart, while a null Value maps to an empty string, so null and empty text share a key.
        /// </summary>
        private string CreateKey(SearchQuery query)
        {
            // The key covers the query only; object searches add the parameter group themselves.
            return $"{query.FieldName}:{query.Text.GetType().Name}:{query.Text.Value ?? string.Empty}";
        }

        private (IReadOnlyCollection<ObjectVersion>, CacheOptions) CreateItem(IReadOnlyCollection<ObjectVersion> collection)
        {
            // With an Item1 of 10, twelve results carry Item2, while three results carry null
            // options.
            CacheOptions cacheOptions = collection.Count >= _cacheOptions.Item1 ? _cacheOptions.Item2 : null;
            return (collection, cacheOptions);
        }
    }
}
