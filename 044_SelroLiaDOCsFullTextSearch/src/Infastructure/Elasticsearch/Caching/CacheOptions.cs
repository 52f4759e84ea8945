/*
 * Holds the sliding and absolute expirations for a cached search result. Both are TimeSpans, and
 * the absolute one counts from the moment the entry is stored.
 */
using System;

namespace SelroLia.DOCs.FullTextSearch.Infastructure.Elasticsearch.Caching
{
    public class CacheOptions
    {
        public CacheOptions(TimeSpan slidingExpiration, TimeSpan absoluteExpiration)
        {
            SlidingExpiration = slidingExpiration;
            AbsoluteExpiration = absoluteExpiration;
        }

        public TimeSpan SlidingExpiration { get; }
        public TimeSpan AbsoluteExpiration { get; }
    }
}
