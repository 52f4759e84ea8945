/*
 * Keeps child-object caches in one process-wide dictionary, keyed by (client view id, reference
 * id), where view id 0 marks a single entry shared by all views. GetReferenceCache finds or
 * creates entries and records in CommonCachedReferences which references were last requested as
 * shared, so later lookups and removals pick key 0. It returns an unstored temporary cache when
 * caching is off, the reference is excluded, the cache is stopped or the write lock times out.
 * SyncRoot serialises dictionary scans, entry creation and file load and save, and every acquire
 * uses a timeout. Startup loads a saved dictionary and starts a background sweep that runs until
 * StopCache signals it; shutdown writes the surviving entries to a binary file.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Collections;
using SelroLia.DOCs.Common.Helpers.Configuration;
using SelroLia.DOCs.NLog.Extensions;

namespace SelroLia.DOCs.DatabaseObjects.Cache
{
    public static class ChildObjectsCache
    {
        #region Fields
        /// <summary>
        /// Passed as the concurrency level of each dictionary built by BuildNewCache.
        /// </summary>
        private const int _cacheConcurrencyLevel = 16;

        /// <summary>
        /// Initial capacity of each new dictionary; it still grows past this as entries are added.
        /// </summary>
        private const int _cacheCapacity = 256;

#pragma warning disable SA1401 // FieldsMustBePrivate (Microsoft.StyleCop.CSharp.MaintainabilityRules)
        /// <summary>
        /// Volatile because it is written by StartCache and StopCache and read from other threads;
        /// StartCache checks it to refuse a second start, which would launch a second sweep task.
        /// </summary>
        internal volatile static bool CacheStarted = false;

        internal const string LogPrefix = "[ChildObjectsCaches] ";
#pragma warning restore SA1401 // FieldsMustBePrivate (Microsoft.StyleCop.CSharp.MaintainabilityRules)

        private static readonly Logger Logger = NLogHelper.Log;

        /// <summary>
        /// Starts unsignalled; StopCache sets it to wake the sweep task early and end its loop.
        /// </summary>
        private static readonly ManualResetEventSlim ResourcesCleanerResetEvent = new ManualResetEventSlim(false);

        /// <summary>Ссылки, которые не следует кэшировать.</summary>
        public static readonly ConcurrentHashSet<int> NotCachedReferences = new ConcurrentHashSet<int>();

        /// <summary>Ссылки, для которых сервер определит, что можно кэшировать независимо от клиентских представлений.</summary>
        public static readonly ConcurrentHashSet<int> CommonCachedReferences = new ConcurrentHashSet<int>();
        #endregion

        #region Properties
        /// <summary>
        /// Holds only a file name; OnServerStarted and OnServerStopped combine it with the temp
        /// folder they receive.
        /// </summary>
        private static string CachesFileName { get; set; } = ServerSideCaches.GetCacheFileName("ChildObjectsCache");

        /// <summary>
        /// Set by ReloadAppConfiguration; while false, lookups return null or unstored temporary
        /// caches and removals return at once.
        /// </summary>
        public static bool Enabled { get; set; } = false;

        /// <summary>
        /// Decides whether OnServerStarted loads and OnServerStopped writes the cache file; it has
        /// no effect unless Enabled is also true.
        /// </summary>
        public static bool EnabledSaving { get; set; } = false;

        /// <summary>
        /// Recursive, so a thread that holds the write lock can take it again without deadlocking.
        /// </summary>
        private static ReaderWriterLockSlim SyncRoot { get; set; } = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        /// <summary>
        /// Item1 of the key is the client view id (0 for a shared entry) and Item2 is the reference
        /// id. StopCache sets this to null and OnServerStarted may replace it, so methods
        /// null-check it or copy it before use.
        /// </summary>
        private static ConcurrentDictionary<Tuple<int, int>, ClientReferenceChildsCache> ClientsCaches { get; set; } = BuildNewCache();

        private static ConcurrentDictionary<Tuple<int, int>, ClientReferenceChildsCache> BuildNewCache()
        {
            return new ConcurrentDictionary<Tuple<int, int>, ClientReferenceChildsCache>(_cacheConcurrencyLevel, _cacheCapacity);
        }

        /// <summary>
        /// Running total fed only by AddCacheReadsTime; nothing in this class resets it.
        /// </summary>
        public static TimeSpan CacheReadsTime { get; private set; }
        #endregion


        /// <summary>
        /// Called from OnServerStarted's finally block, so it runs whether or not a file was
        /// loaded.
        /// </summary>
        internal static void StartCache()
        {
            if (CacheStarted)
            {
                Logger.Warn(ServerResources.Strings.Texts.ChildObjectsCacheStarted);
                return;
            }

            // Each start keeps a dictionary restored before it, else begins with an empty one, and
            // forgets which references were shared.
            ClientsCaches = ClientsCaches ?? BuildNewCache();
            CommonCachedReferences.Clear();
            // The sweep task keeps running until StopCache signals the reset event or the
            // dictionary becomes null.
            Task.Run((Action)ResourcesCleaner);
            CacheStarted = true;
        }

        public static void StopCache()
        {
            // Stopping an already stopped cache only logs a warning; the teardown below still
            // runs.
            if (!CacheStarted)
                Logger.Warn(ServerResources.Strings.Texts.ChildObjectsCacheStopped);

            CacheStarted = false;

            Clear();
            // Makes the sweep task's Wait return true, which ends its loop after one last sweep of
            // the emptied dictionary.
            ResourcesCleanerResetEvent.Set();
            // From here until the next StartCache, lookups fall back to temporary caches and the
            // counting methods return 0.
            ClientsCaches = null;

            Logger.Info(ServerResources.Strings.Texts.ChildObjectsCacheStopped);
        }
        public static void AddCacheReadsTime(long readsMs)
        {
            try
            {
                // If the write lock isn't taken within the timeout, this reading is left out of
                // the total; the finally block releases the lock only when it is held.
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

        /// <summary>
        /// A clientViewID of 0 sums over all entries, shared ones included; any other value sums
        /// only that view's own keys. For example, with entries (0,5), (3,5) and (3,8), an argument
        /// of 3 adds the last two. It returns 0 when the read lock times out.
        /// </summary>
        public static long GetEstimatedCacheSize(int clientViewID = 0)
        {
            long size = 0;
            if (ClientsCaches == null)
            {
                return size;
            }

            try
            {
                if (SyncRoot.TryEnterReadLock(BaseCache.DefaultWaitReadTimeout))
                {
                    foreach (KeyValuePair<Tuple<int, int>, ClientReferenceChildsCache> cachePair in ClientsCaches)
                    {
                        if (clientViewID == 0 || cachePair.Key.Item1 == clientViewID)
                            size += cachePair.Value.GetEstimatedCacheSize();
                    }
                }

                return size;
            }
            finally
            {
                if (SyncRoot.IsReadLockHeld)
                {
                    SyncRoot.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Uses the same filtering and timeout behaviour as GetEstimatedCacheSize, but sums each
        /// entry's Count instead.
        /// </summary>
        public static long GetObjectsCount(int clientViewId = 0)
        {
            long size = 0;
            if (ClientsCaches == null)
            {
                return size;
            }

            try
            {
                if (SyncRoot.TryEnterReadLock(BaseCache.DefaultWaitReadTimeout))
                {
                    foreach (KeyValuePair<Tuple<int, int>, ClientReferenceChildsCache> cachePair in ClientsCaches)
                    {
                        if (clientViewId == 0 || cachePair.Key.Item1 == clientViewId)
                            size += cachePair.Value.Count;
                    }
                }

                return size;
            }
            finally
            {
                if (SyncRoot.IsReadLockHeld)
                {
                    SyncRoot.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Counts the distinct view ids among the keys, so the shared id 0 counts as one view
        /// whenever a shared entry exists; for example, keys (0,5), (3,5) and (3,8) give 2.
        /// </summary>
        public static int GetClientViewsCount()
        {
            if (ClientsCaches == null)
            {
                return 0;
            }

            try
            {
                if (SyncRoot.TryEnterReadLock(BaseCache.DefaultWaitReadTimeout))
                {
                    var clientViewIds = new HashSet<int>(ClientsCaches.Count);

                    foreach (KeyValuePair<Tuple<int, int>, ClientReferenceChildsCache> cachePair in ClientsCaches)
                    {
                        clientViewIds.Add(cachePair.Key.Item1);
                    }

                    return clientViewIds.Count;
                }

                return 0;
            }
            finally
            {
                if (SyncRoot.IsReadLockHeld)
                {
                    SyncRoot.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Runs without SyncRoot, relying on the concurrent collections; the dictionary object
        /// itself stays in place.
        /// </summary>
        public static void Clear()
        {
            ClientsCaches?.Clear();
            CommonCachedReferences.Clear();
        }

        /// <summary>
        /// When supportsDesktop is false, the entry is stored under view id 0 and shared. For
        /// example, clientViewId 7, referenceId 42 and supportsDesktop false give
        /// actualClientViewID 0. Reference 42 joins CommonCachedReferences, any (7,42) entry is
        /// removed, and the lookup uses (0,42).
        /// </summary>
        internal static ClientReferenceChildsCache GetReferenceCache(int clientViewId, int referenceId, int maxLifeTimeSeconds, bool supportClasses, bool supportsDesktop)
        {
            ClientReferenceChildsCache cache;
            int actualClientViewID = supportsDesktop ? clientViewId : 0;

            // The temporary cache is handed out but never stored, so whatever it gathers is not
            // kept for later calls.
            if (!Enabled || IsReferenceCacheDisabled(referenceId) || ClientsCaches == null)
                return new TempClientReferenceChildsCache(maxLifeTimeSeconds, actualClientViewID, referenceId, supportClasses, supportsDesktop);

            // Records the mode in which this reference was last requested; IsReferenceCached, the
            // two-argument GetReferenceCache and RemoveReference read it to choose the shared key
            // or the view's own key.
            if (supportsDesktop)
                CommonCachedReferences.Remove(referenceId);
            else
                CommonCachedReferences.Add(referenceId);

            // True only in shared mode with a nonzero view id: that view's earlier per-view entry
            // is dropped so that only the shared entry serves it.
            if (clientViewId != actualClientViewID)
            {
                ClientsCaches.TryRemove(new Tuple<int, int>(clientViewId, referenceId), out _);
                Logger.Trace($"{LogPrefix} referenceId: {referenceId}, clientViewId({clientViewId}) != actualClientViewID ({actualClientViewID})");
            }
            Tuple<int, int> key = new Tuple<int, int>(actualClientViewID, referenceId);

            if (!ClientsCaches.TryGetValue(key, out cache))
            {
                try
                {
                    // Creation happens under the write lock, so it cannot overlap a scan done
                    // under SyncRoot; on timeout an unstored temporary cache is returned instead.
                    if (SyncRoot.TryEnterWriteLock(BaseCache.DefaultWaitReadTimeout))
                    {
                        int newLifeTime = GetNewCacheLifeTime(maxLifeTimeSeconds, supportsDesktop);
                        cache = new ClientReferenceChildsCache(newLifeTime, actualClientViewID, referenceId, supportClasses, supportsDesktop);
                        // The update factory returns the new cache, so this cache takes the key
                        // even if another entry appeared there after TryGetValue.
                        ClientsCaches.AddOrUpdate(key, cache, (id, existingVal) => cache);
                        string mode = supportsDesktop ? "[user cache]  " : "[shared cache]";
                        Logger.Trace($"{LogPrefix} {mode} new ClientReferenceChildsCache(clientViewId: {clientViewId}, referenceId: {referenceId}), maxLifeTimeSeconds: {maxLifeTimeSeconds}, newLifeTime: {newLifeTime}, supportClasses: {supportClasses.AsCheckable()}, supportsDesktop: {supportsDesktop.AsCheckable()})");
                    }
                    else
                    {
                        cache = new TempClientReferenceChildsCache(maxLifeTimeSeconds, actualClientViewID, referenceId, supportClasses, supportsDesktop);
                        Logger.Trace($"{LogPrefix} [temp cache]   new ClientReferenceChildsCache(clientViewId: {clientViewId}, referenceId: {referenceId}, maxLifeTimeSeconds: {maxLifeTimeSeconds}, supportClasses: {supportClasses.AsCheckable()}, supportsDesktop: {supportsDesktop.AsCheckable()})");
                    }
                }
                finally
                {
                    if (SyncRoot.IsWriteLockHeld)
                        SyncRoot.ExitWriteLock();
                }
            }

            // Both found and new caches get SetActual; the sweep that follows takes the write lock
            // again, after it was released above.
            cache.SetActual();
            RemoveNotActual();
            return cache;
        }

        /// <summary>Удалить кэш для всех клиентских представлений по ссылке.</summary>
        /// <param name="referenceId">id удаляемой ссылки</param>
        public static void RemoveReference(int referenceId)
        {
            // The sweep runs before the enabled check, so it still runs when caching is disabled.
            RemoveNotActual();

            if (!Enabled || ClientsCaches == null || ClientsCaches.IsEmpty)
                return;

            try
            {
                if (SyncRoot.TryEnterWriteLock(BaseCache.DefaultWaitDeleteTimeout))
                {
                    var caches = ClientsCaches;
                    var keysForDeleting = new List<Tuple<int, int>>();
                    // Matches every entry for the reference, shared or per view; the keys are
                    // collected first and removed after the scan, all under one write lock.
                    foreach (var cache in caches)
                    {
                        if (cache.Key.Item2 == referenceId)
                            keysForDeleting.Add(cache.Key);
                    }

                    keysForDeleting.ForEach(key =>
                    {
                        caches.TryRemove(key, out _);
                    });
                }
            }
            finally
            {
                if (SyncRoot.IsWriteLockHeld)
                    SyncRoot.ExitWriteLock();
            }
        }

        /// <summary>Удалить кэш ссылки у клиентского представления.</summary>
        /// <param name="clientViewId">id клиентского представления</param>
        /// <param name="referenceId">id удаляемой ссылки</param>
        internal static void RemoveReference(int clientViewId, int referenceId)
        {
            RemoveNotActual();

            if (!Enabled || ClientsCaches == null || ClientsCaches.IsEmpty)
                return;

            // Picks the shared key when the reference was last requested as shared, so any view id
            // reaches that single entry; this removal runs without SyncRoot.
            int actualClientViewID = CommonCachedReferences.Contains(referenceId) ? 0 : clientViewId;
            _ = ClientsCaches.TryRemove(new Tuple<int, int>(actualClientViewID, referenceId), out _);
        }

        internal static bool IsReferenceCacheDisabled(int referenceId) => NotCachedReferences?.Contains(referenceId) ?? false;

        /// <summary>
        /// Builds the key the same way as RemoveReference(clientViewId, referenceId); a stored
        /// entry that is not alive counts as absent.
        /// </summary>
        internal static bool IsReferenceCached(int clientViewId, int referenceId)
        {
            if (!Enabled || ClientsCaches == null || IsReferenceCacheDisabled(referenceId))
                return false;

            int actualClientViewID = CommonCachedReferences.Contains(referenceId) ? 0 : clientViewId;

            return ClientsCaches.TryGetValue(new Tuple<int, int>(actualClientViewID, referenceId), out ClientReferenceChildsCache cache) && cache.IsAlive;
        }

        /// <summary>
        /// Lookup-only counterpart of the five-argument overload: it never creates an entry and
        /// returns null when caching is off, the reference is excluded, or the entry is missing or
        /// not alive.
        /// </summary>
        internal static ClientReferenceChildsCache GetReferenceCache(int clientViewId, int referenceId)
        {
            if (!Enabled || ClientsCaches == null || IsReferenceCacheDisabled(referenceId))
                return null;

            int actualClientViewID = CommonCachedReferences.Contains(referenceId) ? 0 : clientViewId;
            return !ClientsCaches.TryGetValue(new Tuple<int, int>(actualClientViewID, referenceId), out ClientReferenceChildsCache result) || !result.IsAlive
                ? null
                : result;
        }

        internal static void RemoveObjectsFromCache(int referenceId, IReadOnlyCollection<int> objectIds, bool forceRemove = false)
        {
            if (!Enabled || IsReferenceCacheDisabled(referenceId))
                return;

            if (ClientsCaches == null)
            {
                Logger.Warn(ServerResources.Strings.Texts.ChildObjectsCacheStopped);
                return;
            }

            // Null or empty id lists return before the sweep below.
            if (objectIds == null || objectIds.Count == 0)
                return;

            RemoveNotActual();

            // A shared reference has one entry under view id 0; otherwise every view's entry for
            // the reference is invalidated, with forceRemove passed through unchanged.
            if (CommonCachedReferences.Contains(referenceId))
            {
                try
                {
                    if (SyncRoot.TryEnterWriteLock(BaseCache.DefaultWaitWriteTimeout))
                    {
                        // A return here still goes through the finally block, which releases the
                        // lock.
                        if (!(ClientsCaches is ConcurrentDictionary<Tuple<int, int>, ClientReferenceChildsCache> cacheDict) || cacheDict.IsEmpty)
                            return;

                        Tuple<int, int> key = new Tuple<int, int>(0, referenceId);
                        if (cacheDict.TryGetValue(key, out ClientReferenceChildsCache cache))
                            cache.InvalidateItems(objectIds, forceRemove);
                    }
                }
                finally
                {
                    if (SyncRoot.IsWriteLockHeld)
                        SyncRoot.ExitWriteLock();
                }
            }
            else
            {
                try
                {
                    if (SyncRoot.TryEnterWriteLock(BaseCache.DefaultWaitWriteTimeout))
                    {
                        if (!(ClientsCaches is ConcurrentDictionary<Tuple<int, int>, ClientReferenceChildsCache> cacheDict) || cacheDict.IsEmpty)
                            return;

                        foreach (KeyValuePair<Tuple<int, int>, ClientReferenceChildsCache> cachePair in cacheDict)
                        {
                            if (cachePair.Key.Item2 == referenceId)
                            {
                                cachePair.Value.InvalidateItems(objectIds, forceRemove);
                            }
                        }
                    }
                }
                finally
                {
                    if (SyncRoot.IsWriteLockHeld)
                        SyncRoot.ExitWriteLock();
                }
            }
        }

        internal static void OnServerStarted(string tempFolder)
        {
            Logger.Trace($"{LogPrefix}OnServerStarted()::begin");
            try
            {
                string cachesFileName = Path.Combine(tempFolder, CachesFileName);

                // These returns still reach the finally block, so StartCache runs even when
                // nothing is loaded.
                if (!Enabled || !EnabledSaving || !File.Exists(cachesFileName))
                    return;

                // The result is discarded: loading goes on even if the lock times out, and finally
                // releases the lock only when it is held.
                _ = SyncRoot.TryEnterWriteLock(BaseCache.DefaultWaitWriteTimeout);

                try
                {
                    // If loading throws, the error is logged and the dictionary already in place
                    // is kept.
                    ConcurrentDictionary<Tuple<int, int>, ClientReferenceChildsCache> cachesFromfile = BinarySerializerHelper.OpenBinary<ConcurrentDictionary<Tuple<int, int>, ClientReferenceChildsCache>>(cachesFileName);
                    if (!cachesFromfile.IsNullOrEmpty())
                    {
                        foreach (KeyValuePair<Tuple<int, int>, ClientReferenceChildsCache> cachePair in cachesFromfile)
                        {
                            cachePair.Value.SetActual();
                        }
                        // StartCache in finally then keeps this dictionary, because it builds a
                        // new one only when none is set.
                        ClientsCaches = cachesFromfile;
                    }
                }
                catch (Exception exception)
                {
                    Logger.Error(exception);
                }
            }
            finally
            {
                // Called before the lock is released, so the sweep task it starts cannot scan the
                // loaded dictionary until loading has finished.
                StartCache();
                if (SyncRoot.IsWriteLockHeld)
                    SyncRoot.ExitWriteLock();
                Logger.Trace($"{LogPrefix}OnServerStarted()::end");
                Logger.Info(ServerResources.Strings.Texts.ChildObjectsCacheStarted);
            }
        }

        internal static void OnServerStopped(string tempFolder)
        {
            try
            {
                // Sweeping first keeps expired and excluded entries out of the saved file.
                RemoveNotActual();

                if (!Enabled || !EnabledSaving || ClientsCaches == null)
                    return;

                // As in OnServerStarted, saving goes ahead even if the lock timed out.
                _ = SyncRoot.TryEnterWriteLock(BaseCache.DefaultWaitWriteTimeout);

                try
                {
                    string cachesFileName = Path.Combine(tempFolder, CachesFileName);

                    // The previous file is deleted before the current dictionary is written; an
                    // exception from either step is logged.
                    if (File.Exists(cachesFileName))
                    {
                        File.Delete(cachesFileName);
                    }

                    BinarySerializerHelper.SaveBinary(cachesFileName, ClientsCaches);
                }
                catch (Exception exception)
                {
                    NLogHelper.Log.Error(exception);
                }
            }
            finally
            {
                if (SyncRoot.IsWriteLockHeld)
                    SyncRoot.ExitWriteLock();
            }
        }

        internal static void RemoveNotActual()
        {
            // The field is read once, so a concurrent StopCache that sets it to null cannot change
            // the dictionary mid-pass.
            var caches = ClientsCaches;
            if (caches == null || caches.IsEmpty)
                return;

            try
            {
                // On timeout the sweep is skipped until the next call.
                if (SyncRoot.TryEnterWriteLock(BaseCache.DefaultWaitWriteTimeout))
                {
                    var keysForDelete = new List<Tuple<int, int>>();

                    foreach (KeyValuePair<Tuple<int, int>, ClientReferenceChildsCache> cachePair in caches)
                    {
                        ClientReferenceChildsCache cache = cachePair.Value;
                        // Also drops entries for references added to NotCachedReferences after
                        // they were cached, for example by ReloadAppConfiguration.
                        if (!cache.IsAlive || IsReferenceCacheDisabled(cache.ReferenceId))
                        {
                            keysForDelete.Add(cachePair.Key);
                        }
                    }

                    keysForDelete.ForEach(key =>
                    {
                        caches.TryRemove(key, out _);
                    });
                }
            }
            finally
            {
                if (SyncRoot.IsWriteLockHeld)
                    SyncRoot.ExitWriteLock();
            }
        }

        private static void ResourcesCleaner()
        {
            bool waitResult;
            do
            {
                // Converts the default lifetime to milliseconds; for example, 60 seconds gives
                // waits between 60000 and 180000 ms, which spreads out the sweeps.
                int intLifeTime = BaseCache.DefaultLifeTimeSeconds * 1000;

                int wait = ThreadSafeRandom.Next(intLifeTime, intLifeTime * 3);
                // Wait returns true only when StopCache signals the event; a timeout returns
                // false, and the loop goes on after sweeping.
                waitResult = ResourcesCleanerResetEvent.Wait(wait);

                RemoveNotActual();
            }
            while (!waitResult && ClientsCaches != null);
        }

        public static void ReloadAppConfiguration(System.Reflection.Assembly assembly = null)
        {
            var cfg = new ConfigurationManagerHelper(assembly);
            // The settings name the disabled state, so their values are inverted here.
            Enabled = !cfg.GetBoolSetting("DisableChildObjectsInfoCache");
            EnabledSaving = !cfg.GetBoolSetting("DisableChildObjectsInfoCacheSaving");

            // The exclusion list is rebuilt from scratch: tokens split on ',' or ';' that don't
            // parse as integers are skipped, so "12;15,abc" yields 12 and 15. Entries already
            // cached for newly excluded references are dropped by the next RemoveNotActual.
            NotCachedReferences.Clear();
            string referencesList = cfg.GetStringSetting("ChildObjectsInfoNotCachedReferences");
            if (!string.IsNullOrEmpty(referencesList))
            {
                foreach (string id in referencesList.Split(',', ';'))
                {
                    if (int.TryParse(id, out int intId))
                        NotCachedReferences.Add(intId);
                }
            }
        }

        /// <summary>
        /// Adds a random amount to the requested lifetime, so entries created together expire at
        /// different times. With maxLifeTimeSeconds 60, shared entries get 60 plus Next(30, 600)
        /// and per-view entries get 60 plus Next(0, 180), so shared entries usually live longer.
        /// </summary>
        internal static int GetNewCacheLifeTime(int maxLifeTimeSeconds, bool supportsDesktop)
        {
            if (!supportsDesktop)
                return maxLifeTimeSeconds + ThreadSafeRandom.Next(maxLifeTimeSeconds / 2, maxLifeTimeSeconds * 10);
            else
                return maxLifeTimeSeconds + ThreadSafeRandom.Next(0, maxLifeTimeSeconds * 3);
        }
    }
}
