/*
 * Provides one lazily created, process-wide memory cache per TValue. The cache has a size limit of
 * 10 and each entry counts as size 1, so at most ten entries are held at once; further Set calls
 * add nothing until expiry or compaction frees room. Callers supply a factory that returns the
 * value together with optional expirations.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using System;

namespace SelroLia.DOCs.FullTextSearch.Infastructure.Elasticsearch.Caching
{
    internal sealed class MemoryCacheSingleton<TValue> : IDisposable
    {
        internal static MemoryCacheSingleton<TValue> Instance
        {
            get
            {
                return lazy.Value;
            }
        }

        private readonly MemoryCache _cache = new MemoryCache(new MemoryCacheOptions
        {
            SizeLimit = 10
        });

        /// <summary>
        /// Lazy's default mode is thread-safe, so only one instance per TValue is ever built.
        /// </summary>
        private static readonly Lazy<MemoryCacheSingleton<TValue>> lazy =
            new Lazy<MemoryCacheSingleton<TValue>>(() => new MemoryCacheSingleton<TValue>());

        private MemoryCacheSingleton()
        {
        }

        public TValue GetOrCreate(object key, Func<(TValue, CacheOptions)> createItem)
        {
            // The lookup and the later Set are separate steps. Two callers that miss at the same
            // time both run createItem, and the later Set replaces the earlier entry.
            if (!_cache.TryGetValue(key, out TValue value))
            {
                (TValue, CacheOptions) item = createItem();
                value = item.Item1;

                // Null options mean the value is returned but not stored, so the next call runs
                // createItem again.
                if (item.Item2 != null)
                {
                    CacheOptions cacheOptions = item.Item2;
                    // Size 1 is required here: under a SizeLimit, MemoryCache rejects entries that
                    // have no size set.
                    var cacheEntryOptions = new MemoryCacheEntryOptions()
                        .SetSize(1)
                        .SetSlidingExpiration(cacheOptions.SlidingExpiration)
                        .SetAbsoluteExpiration(cacheOptions.AbsoluteExpiration);

                    _cache.Set(key, value, cacheEntryOptions);
                }
            }

            return value;
        }

        public void Dispose()
        {
            // This disposes the shared cache, and Instance keeps returning this same object.
            _cache.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
