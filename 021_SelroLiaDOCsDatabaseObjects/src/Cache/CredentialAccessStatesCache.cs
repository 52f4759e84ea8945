/*
 * Holds one process-wide dictionary of per-user credential access caches, keyed by user or group
 * id. Writes are guarded by a ReaderWriterLockSlim with timed waits; when a wait times out, that
 * change is simply skipped. StartCache builds the dictionary, starts a background cleaner and does
 * a full Reload. StopCache clears everything, signals the cleaner and drops the dictionary. The
 * reload methods evict the affected entries, then re-read them through the query builder and
 * reader. When Enabled is false, lookups return null and removals do nothing.
 */
namespace SelroLia.DOCs.DatabaseObjects.Cache
{
    using Common;
    using Common.Extensions;
    using Common.Helpers.Configuration;
    using Gateways;
    using global::NLog;
    using NLog.Extensions;
    using System;
    using System.Collections.Concurrent;
    using System.Data.Common;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;

    public static class CredentialAccessStatesCache
    {
        /// <summary>
        /// Concurrency level and initial capacity passed to the ConcurrentDictionary constructor.
        /// </summary>
        private const int _cacheConcurrencyLevel = 16;
        private const int _cacheCapacity = 256;

        internal const string LogPrefix = "[CredentialAccessStatesCache] ";
        /// <summary>
        /// CacheStarted makes StartCache run once until StopCache. CacheReloaded makes Reload a
        /// one-shot until Clear resets it.
        /// </summary>
        internal static volatile bool CacheStarted = false;
        internal static volatile bool CacheReloaded = false;

        private static readonly Logger Logger = NLogHelper.Log;
        /// <summary>
        /// Signalled by StopCache so the cleaner's timed wait ends early.
        /// </summary>
        private static readonly ManualResetEventSlim ResourcesCleanerResetEvent = new ManualResetEventSlim(initialState: false);

        /// <summary>
        /// Enabled stays false until ReloadAppConfiguration or a caller sets it.
        /// </summary>
        public static bool Enabled { get; set; } = false;

        public static TimeSpan CacheReadsTime { get; private set; }

        private static ReaderWriterLockSlim SyncRoot { get; set; } = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        private static ConcurrentDictionary<int, UserCredentialAccessStateCache> ClientsCaches { get; set; } = BuildNewCache();

        /// <summary>
        /// If the write lock is not obtained within the timeout, the time is not added. The finally
        /// block releases the lock only when this thread holds it.
        /// </summary>
        public static void AddCacheReadsTime(long readsMs)
        {
            try
            {
                if (SyncRoot.TryEnterWriteLock(BaseCache.DefaultWaitWriteTimeout))
                {
                    CacheReadsTime += TimeSpan.FromMilliseconds(readsMs);
                }
            }
            finally
            {
                if (SyncRoot.IsWriteLockHeld)
                {
                    SyncRoot.ExitWriteLock();
                }
            }
        }

        public static void Clear()
        {
            ClientsCaches?.Clear();
            CacheReloaded = false;
        }

        /// <summary>
        /// CacheReloaded becomes true even when the query is null, so a missing schema is not
        /// retried until Clear runs.
        /// </summary>
        public static void Reload()
        {
            if (CacheReloaded)
            {
                return;
            }

            using (var database = Database.DatabaseGateway.CreateDefaultGateway(false))
            {
                CredentialAccessRightsManager.CheckIsActiveCredentialsExists(database);

                var query = CredentialAccessStateCacheQueryBuilder.BuildGetActiveCredentials(database);
                if (query != null)
                {
                    CredentialAccessStateCacheReader.ReadCredentialAccessStateCaches(query, true);
                }

                CacheReloaded = true;
            }
        }

        /// <summary>
        /// Only this user's entry is evicted and re-read. Passing the id lets the reader create an
        /// empty cache when the user has no rows.
        /// </summary>
        public static void ReloadUser(int userOrGroupId)
        {
            TryRemoveUserCaches(userOrGroupId);

            using (var database = Database.DatabaseGateway.CreateDefaultGateway(false))
            {
                var query = CredentialAccessStateCacheQueryBuilder.BuildGetActiveCredentials(database, userOrGroupId);
                if (query != null)
                {
                    CredentialAccessStateCacheReader.ReadCredentialAccessStateCaches(query, false, userOrGroupId);
                }
            }
        }

        /// <summary>
        /// The credential is first removed from every user cache. Then only the rows for that
        /// credential are re-read into the matching users' caches.
        /// </summary>
        public static void ReloadCredential(int credentialId)
        {
            TryRemoveCredentialCaches(credentialId);

            using (var database = Database.DatabaseGateway.CreateDefaultGateway(false))
            {
                var query = CredentialAccessStateCacheQueryBuilder.BuildGetActiveCredentials(database, credentialId: credentialId);
                if (query != null)
                {
                    CredentialAccessStateCacheReader.ReadCredentialAccessStateCaches(query, false);
                }
            }
        }

        /// <summary>
        /// A new cache gets a randomized lifetime. If the write lock times out, the new cache is
        /// still returned but never stored. AddOrUpdate puts the new cache in place of any entry
        /// added since the TryGetValue check.
        /// </summary>
        internal static UserCredentialAccessStateCache GetOrAddUserCache(int userId, int maxLifeTimeSeconds)
        {
            if (!Enabled || ClientsCaches == null)
            {
                return null;
            }

            if (!ClientsCaches.TryGetValue(userId, out var cache))
            {
                int cacheLifeTime;

                try
                {
                    cacheLifeTime = GetNewCacheLifeTime(maxLifeTimeSeconds);
                    cache = new UserCredentialAccessStateCache(cacheLifeTime, userId);
                    if (SyncRoot.TryEnterWriteLock(BaseCache.DefaultWaitReadTimeout))
                    {
                        ClientsCaches.AddOrUpdate(userId, cache, (id, existingVal) => cache);

                        Logger.Trace($"{LogPrefix} new CredentialAccessStateCache(maxLifeTimeSeconds: {maxLifeTimeSeconds}, userId: {userId})");
                    }
                    else
                    {
                        Logger.Trace($"{LogPrefix} [temp] new CredentialAccessStateCache(maxLifeTimeSeconds: {maxLifeTimeSeconds}, userId: {userId})");
                    }
                }
                finally
                {
                    if (SyncRoot.IsWriteLockHeld)
                    {
                        SyncRoot.ExitWriteLock();
                    }
                }
            }

            // On every call, hit or miss, RemoveNotActual then scans all user caches under the
            // write lock.
            cache.SetActual();

            RemoveNotActual();

            return cache;
        }

        /// <summary>
        /// Unlike GetOrAddUserCache, this never creates an entry. It returns null when caching is
        /// disabled, the user is missing or the cache is no longer alive.
        /// </summary>
        internal static UserCredentialAccessStateCache TryGetUserCache(int userId)
        {
            if (!Enabled || ClientsCaches == null || !ClientsCaches.TryGetValue(userId, out var cache) || !cache.IsAlive)
            {
                return null;
            }

            return cache;
        }

        /// <summary>
        /// Expired entries are pruned first. The removal itself is skipped if the delete lock times
        /// out.
        /// </summary>
        public static void TryRemoveUserCaches(int userId)
        {
            RemoveNotActual();

            if (!Enabled || ClientsCaches == null || ClientsCaches.IsEmpty)
            {
                return;
            }

            try
            {
                if (SyncRoot.TryEnterWriteLock(BaseCache.DefaultWaitDeleteTimeout))
                {
                    _ = ClientsCaches.TryRemove(userId, out _);
                }
            }
            finally
            {
                if (SyncRoot.IsWriteLockHeld)
                {
                    SyncRoot.ExitWriteLock();
                }
            }
        }

        public static void TryRemoveCredentialCaches(int credentialId)
        {
            RemoveNotActual();

            if (!Enabled || ClientsCaches == null || ClientsCaches.IsEmpty)
            {
                return;
            }

            try
            {
                if (SyncRoot.TryEnterWriteLock(BaseCache.DefaultWaitDeleteTimeout))
                {
                    ClientsCaches.ForEach(item => item.Value.RemoveCredential(credentialId));
                }
            }
            finally
            {
                if (SyncRoot.IsWriteLockHeld)
                {
                    SyncRoot.ExitWriteLock();
                }
            }
        }

        private static ConcurrentDictionary<int, UserCredentialAccessStateCache> BuildNewCache()
        {
            return new ConcurrentDictionary<int, UserCredentialAccessStateCache>(_cacheConcurrencyLevel, _cacheCapacity);
        }

        /// <summary>
        /// The dictionary is replaced and the cleaner started before Reload, so the full load fills
        /// the new dictionary.
        /// </summary>
        public static void StartCache()
        {
            if (CacheStarted)
            {
                return;
            }

            ClientsCaches = BuildNewCache();

            _ = Task.Run(ResourcesCleaner);
            CacheStarted = true;

            Reload();
        }

        /// <summary>
        /// Clear runs before the dictionary is nulled, and the event is set so the cleaner loop
        /// exits after its next pass.
        /// </summary>
        public static void StopCache()
        {
            CacheStarted = false;

            Clear();

            ResourcesCleanerResetEvent.Set();

            ClientsCaches = null;
        }

        /// <summary>
        /// ClientsCaches is copied to a local first, so a concurrent StopCache setting it to null
        /// cannot break this call. Each cache drops its own stale entries, and then caches that are
        /// no longer alive are removed.
        /// </summary>
        internal static void RemoveNotActual()
        {
            var caches = ClientsCaches;
            if (caches == null || caches.IsEmpty)
            {
                return;
            }

            try
            {
                if (SyncRoot.TryEnterWriteLock(BaseCache.DefaultWaitWriteTimeout))
                {
                    caches.ForEach(cache => cache.Value.RemoveNotActual());
                    caches.RemoveAll(cache => !cache.IsAlive);
                }
            }
            finally
            {
                if (SyncRoot.IsWriteLockHeld)
                {
                    SyncRoot.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Each pass waits a random time in milliseconds, drawn with bounds
        /// DefaultLifeTimeSeconds*1000 and three times that, and then prunes. A value of 60 gives
        /// bounds of 60000 and 180000 ms. The loop ends once the event is signalled or the
        /// dictionary is null, after one last prune.
        /// </summary>
        private static void ResourcesCleaner()
        {
            bool stopped;

            do
            {
                var defaultLifeTimeSeconds = BaseCache.DefaultLifeTimeSeconds * 1000;
                var cacheLifeTime = ThreadSafeRandom.Next(defaultLifeTimeSeconds, defaultLifeTimeSeconds * 3);
                stopped = ResourcesCleanerResetEvent.Wait(cacheLifeTime);

                RemoveNotActual();
            } while (!stopped && ClientsCaches != null);
        }

        /// <summary>
        /// The setting defaults to false, so after this call the cache is enabled unless it is
        /// explicitly disabled.
        /// </summary>
        public static void ReloadAppConfiguration(Assembly assembly = null)
        {
            var configManager = new ConfigurationManagerHelper(assembly);
            var disableCache = configManager.GetBoolSetting("DisableCredentialAccessStatesCache", false);

            Enabled = !disableCache;
        }

        /// <summary>
        /// For 600, the result is 600 plus a random value drawn with bounds 0 and 1800. This
        /// spreads expiry times across user caches.
        /// </summary>
        internal static int GetNewCacheLifeTime(int maxLifeTimeSeconds)
        {
            return maxLifeTimeSeconds + ThreadSafeRandom.Next(0, maxLifeTimeSeconds * 3);
        }
    }
}
