/*
 * Collects the id and version of every document matching a query with a scroll search, which does
 * not stop at the 10,000-hit window. The first search opens a scroll context kept alive for two
 * minutes and returns the first batch. Each Scroll call returns the next batch and a scroll id
 * that the following call must use. After an empty batch, the last id is cleared so the server can
 * release the context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nest;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Objects;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Searching.SearchQueries;

namespace SelroLia.DOCs.FullTextSearch.Infastructure.Elasticsearch.Searching
{
    /// <summary>
    /// https://www.elastic.co/guide/en/elasticsearch/reference/7.9/search-request-scroll.html
    /// </summary>
    internal class ScrollRequestHandler : IRequestHandler
    {
        /// <summary>
        /// Batch size of the opening search; the scroll calls keep returning batches of this size.
        /// </summary>
        private readonly int _pageSize;

        public ScrollRequestHandler(int pageSize)
        {
            if (pageSize < 1)
                throw new ArgumentOutOfRangeException(nameof(pageSize));

            _pageSize = pageSize;
        }

        public IReadOnlyCollection<ObjectVersion> Handle(string indexName, SearchQuery searchQuery, ElasticClient client)
        {
            var result = new List<ObjectVersion>();

            var searchResponse = client.Search<DocumentInfo>(s => s
                .Index(indexName)
                .TrackScores(false)
                .From(0)
                .Take(_pageSize)
                .Source(sourceFilter => sourceFilter
                    .Includes(f => f
                        .Field("id")
                        .Field("version"))
                )
                .Query(searchQuery)
                .Sort(t => t.Ascending(SortSpecialField.DocumentIndexOrder))
                .Scroll("2m"));

            // Without a scroll id no further batch can be fetched, so a missing id counts as a
            // failure even when the response is valid.
            if (!searchResponse.IsValid || string.IsNullOrEmpty(searchResponse.ScrollId))
                throw new InvalidOperationException(searchResponse.ServerError?.Error?.Reason ?? "Scroll search returned no valid scroll.");

            if (searchResponse.Documents.Any())
                result.AddRange(GetObjectVersions(searchResponse));

            string scrollId = searchResponse.ScrollId;
            // Ends when a batch comes back empty. An invalid response ends the search with an exception.
            do
            {
                // Each call renews the two-minute keep-alive, so only the gap between calls must
                // stay under it. The body runs at least once, so an empty first batch still leads
                // to one scroll call.
                searchResponse = client.Scroll<DocumentInfo>("2m", scrollId);
                if (searchResponse.IsValid)
                {
                    result.AddRange(GetObjectVersions(searchResponse));
                    // The id can change between responses, so the latest one is kept for the next
                    // call and for clearing.
                    scrollId = searchResponse.ScrollId;
                }
                else
                {
                    throw new InvalidOperationException(searchResponse.ServerError?.Error?.Reason ?? "Scroll request failed.");
                }
            } while (searchResponse.Documents.Any());

            // The context is cleared only here. When an exception ends the search earlier, the
            // context remains until its keep-alive runs out.
            client.ClearScroll(new ClearScrollRequest(scrollId));

            return result;
        }

        private static IEnumerable<ObjectVersion> GetObjectVersions(ISearchResponse<DocumentInfo> response)
        {
            // Maps each hit's source, which holds only id and version, to an ObjectVersion. The
            // projection is lazy and runs when AddRange enumerates it.
            return response.Documents.Select(t => new ObjectVersion(t.Id, t.Version));
        }
    }
}
