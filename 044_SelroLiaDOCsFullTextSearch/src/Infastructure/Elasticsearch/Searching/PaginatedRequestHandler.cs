/*
 * Collects the id and version of every document matching a query by paging with from and size. It
 * pages only when the first page reports an exact total of at most 10,000 hits; otherwise the
 * whole search goes to the next handler in the chain. Handle reads page 0 and checks its total,
 * then keeps calling ReadPage while the latest response says hits remain, counting pages in a
 * local index. Every page uses the same index, query, sort and preference, so the pages line up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elasticsearch.Net;
using Nest;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Objects;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Searching.SearchQueries;

namespace SelroLia.DOCs.FullTextSearch.Infastructure.Elasticsearch.Searching
{
    internal class PaginatedRequestHandler : IRequestHandler
    {
        /// <summary>
        /// Maximum results using (from + size) pagination
        /// </summary>
        private const int MaxResultWindow = 10_000; // https://www.elastic.co/guide/en/elasticsearch/reference/7.9/index-modules.html#index-max-result-window

        /// <summary>
        /// Hits requested per page. The constructor rejects values below 1, so from advances on
        /// every page.
        /// </summary>
        private readonly int _pageSize;
        private readonly int _clientId;
        private readonly IRequestHandler _nextHandler;

        public PaginatedRequestHandler(int pageSize, int clientId, IRequestHandler nextHandler)
        {
            if (pageSize < 1)
                throw new ArgumentOutOfRangeException(nameof(pageSize));

            _pageSize = pageSize;
            _clientId = clientId;
            _nextHandler = nextHandler ?? throw new ArgumentNullException(nameof(nextHandler));
        }

        public IReadOnlyCollection<ObjectVersion> Handle(string indexName, SearchQuery searchQuery, ElasticClient client)
        {
            var result = new List<ObjectVersion>();

            int pageIndex = 0;
            var firstPageResponse = ReadPage(indexName, searchQuery, pageIndex, client);
            if (!firstPageResponse.IsValid)
                throw new InvalidOperationException(firstPageResponse.DebugInformation, firstPageResponse.OriginalException);

            // A total above the window, or one that is only a lower bound, cannot be read fully
            // this way. In that case the first page is discarded and the next handler runs the
            // search from scratch.
            if (CanBePaginated(firstPageResponse.HitsMetadata.Total))
            {
                result.AddRange(GetObjectVersions(firstPageResponse));
                // pageIndex now counts the pages already read. The loop passes it to
                // CanReadNextPage as that count, then uses it as the index of the next page to
                // fetch.
                pageIndex++;
                // An invalid response on any page raises an exception instead of returning a
                // partial result.
                for (var response = firstPageResponse; CanReadNextPage(response, pageIndex); pageIndex++)
                {
                    response = ReadPage(indexName, searchQuery, pageIndex, client);
                    if (!response.IsValid)
                        throw new InvalidOperationException(response.DebugInformation, response.OriginalException);
                    result.AddRange(GetObjectVersions(response));
                }
                return result;
            }

            return _nextHandler.Handle(indexName, searchQuery, client);
        }

        private ISearchResponse<DocumentInfo> ReadPage(string indexName, SearchQuery searchQuery, int pageIndex, ElasticClient client)
        {
            return client.Search<DocumentInfo>(s =>
            {
                ((IRequest<SearchRequestParameters>)s).RequestParameters.SetQueryString("track_total_hits", MaxResultWindow);
                int from = pageIndex * _pageSize;
                // Clamps the last page so from + size never passes the window. For example, with a
                // page size of 3,000, page 3 gives from 9,000 and size 1,000.
                int size = Math.Min(_pageSize, MaxResultWindow - from);

                // Only id and version are fetched from the source. Sorting by index order gives
                // every request the same ordering without scoring.
                return s
                    .Index(indexName)
                    .Preference(_clientId.ToString()) // Ensures requests are sent to one shard using single client
                    .TrackScores(false)
                    .From(from)
                    .Size(size)
                    .Source(sourceFilter => sourceFilter
                        .Includes(f => f
                            .Field("id")
                            .Field("version"))
                    )
                    .Query(searchQuery)
                    .Sort(t => t.Ascending(SortSpecialField.DocumentIndexOrder));
            });
        }

        private static bool CanBePaginated(TotalHits totalHits)
        {
            const TotalHitsRelation totalCountRelation = TotalHitsRelation.EqualTo;
            // Both checks are needed: an exact total of 12,000 fails the size test, and a lower
            // bound of 10,000 fails the relation test.
            return totalHits.Relation == totalCountRelation && totalHits.Value <= MaxResultWindow;
        }

        private bool CanReadNextPage(ISearchResponse<DocumentInfo> response, int pagesCount)
        {
            return response.IsValid && HasHitsToRead(response, pagesCount);
        }

        private bool HasHitsToRead(ISearchResponse<DocumentInfo> response, int pagesCount)
        {
            var hitsCount = response.HitsMetadata.Total;
            int readedHitsCount = pagesCount * _pageSize;

            // Remaining hits are capped at the window. For example, a total of 2,500 with a page
            // size of 1,000 reads pages 0, 1 and 2, then stops when pagesCount reaches 3, since
            // 2,500 is not above 3,000.
            return Math.Min(hitsCount.Value, MaxResultWindow) > readedHitsCount;
        }

        private static IEnumerable<ObjectVersion> GetObjectVersions(ISearchResponse<DocumentInfo> response)
        {
            return response.Documents.Select(t => new ObjectVersion(t.Id, t.Version));
        }
    }
}
