/*
 * Keeps a per-client-view cache as three concurrent sets: current items, items marked stale and
 * items marked removed. Invalidation moves items out of the current set into one of the two mark
 * sets, and a full SetItems reload clears both marks and makes the cache valid. A loading flag
 * paired with the loader's managed thread id lets one thread fill the cache while other threads
 * poll WaitForLoading until EndLoading clears the flag and records the elapsed load time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Collections;

namespace SelroLia.DOCs.DatabaseObjects.Cache
{
    [Serializable]
    public abstract class ClientSideCache<T> : BaseCache
    {
        /// <summary>
        /// Both fields are volatile so threads polling in WaitForLoading see the loader's writes
        /// without a lock.
        /// </summary>
        internal volatile bool IsLoading;
        internal volatile int LoaderThreadId;

        [NonSerialized]
        private Stopwatch _loadingStopwatch = new Stopwatch();

        public virtual int ClientViewId { get; private set; }

        public abstract object Key { get; }

        /// <summary>
        /// The stopwatch field is not serialized, so after deserialization it is null and this
        /// getter creates a new one on first use.
        /// </summary>
        public virtual Stopwatch LoadingStopwatch
        {
            get { return _loadingStopwatch ?? (_loadingStopwatch = new Stopwatch()); }
        }

        public virtual ConcurrentHashSet<T> Items { get; } = new ConcurrentHashSet<T>();

        public virtual ConcurrentHashSet<T> ItemsNotActual { get; } = new ConcurrentHashSet<T>();

        public virtual ConcurrentHashSet<T> ItemsRemoved { get; } = new ConcurrentHashSet<T>();

        public virtual int NotActualMaxReads
        {
            get { return 5; }
        }

        public ClientSideCache(int maxLifeTimeSeconds, int clientViewId)
        {
            ClientViewId = clientViewId;
            MaxLifeTimeSeconds = maxLifeTimeSeconds;
        }

        public virtual int GetEstimatedCacheSize()
        {
            // Every entry in all three sets is counted at 36 bytes plus the marshalled size of T;
            // for example 10 current, 2 stale and 3 removed ints give 15 * (36 + 4) = 600.
            return (Count + CountNotActual + CountRemoved) * (36 + Marshal.SizeOf<T>());
        }

        public int Count { get { return Items.Count; } }

        public int CountNotActual { get { return ItemsNotActual.Count; } }

        public int CountRemoved { get { return ItemsRemoved.Count; } }

        public override bool IsEmpty { get { return Count == 0; } }

        /// <summary>
        /// Only stale marks make the cache invalid; removed marks do not.
        /// </summary>
        public virtual bool IsValid { get { return CountNotActual == 0; } }

        public override void Clear()
        {
            Items.Clear();
            ItemsNotActual.Clear();
            ItemsRemoved.Clear();
        }

        /// <summary>
        /// The item leaves the current set before it is marked, so removeAction receives the
        /// current set without it; forceRemove chooses the removed mark over the stale one.
        /// </summary>
        public virtual void InvalidateItem(T item, Action<ConcurrentHashSet<T>, T> removeAction, bool forceRemove)
        {
            Items.Remove(item);

            if (forceRemove)
                ItemsRemoved.Add(item);
            else
                ItemsNotActual.Add(item);

            removeAction?.Invoke(Items, item);
        }

        public virtual void InvalidateItems(IEnumerable<T> items, Action<ConcurrentHashSet<T>, T> removeAction, bool forceRemove)
        {
            // Null or empty input returns before any set is changed.
            if (items.IsNullOrEmpty())
                return;

            Items.Remove(items);

            if (forceRemove)
                ItemsRemoved.Add(items);

            if (!forceRemove)
                ItemsNotActual.Add(items);

            foreach (var item in items)
                removeAction?.Invoke(Items, item);
        }

        public virtual void AddToNotActual(IEnumerable<T> items)
        {
            if (!items.IsNullOrEmpty())
                ItemsNotActual.Add(items);
        }

        public virtual void RemoveFromNotActual(IEnumerable<T> items)
        {
            if (!ItemsNotActual.IsEmpty() && items != null)
                ItemsNotActual.Remove(items);
        }

        public virtual void RestoreFromRemoved(IEnumerable<T> items)
        {
            if (!ItemsRemoved.IsEmpty() && items != null)
                ItemsRemoved.Remove(items);
        }

        /// <summary>
        /// A full reload: new items replace the current set and all stale and removed marks
        /// are dropped, so the cache becomes valid again.
        /// </summary>
        public virtual void SetItems(IEnumerable<T> items)
        {
            Items.Clear();
            if (!items.IsNullOrEmpty())
                Items.Add(items);

            ItemsNotActual.Clear();
            ItemsRemoved.Clear();
            ReloadCount++;

            SetActual();
        }

        public virtual void BeginLoading()
        {
            // A second call while loading is ignored, keeping the first loader's thread id and
            // stopwatch.
            if (IsLoading) return;
            IsLoading = true;
            LoaderThreadId = Environment.CurrentManagedThreadId;
            LoadingStopwatch.Restart();
        }

        public virtual void EndLoading()
        {
            if (!IsLoading) return;
            // Calls from a thread other than the loader are ignored; a thread id of 0 lets any
            // thread end loading.
            if (LoaderThreadId != 0 && LoaderThreadId != Environment.CurrentManagedThreadId) return;
            IsLoading = false;
            LoaderThreadId = 0;
            ChildObjectsCache.AddCacheReadsTime(LoadingStopwatch.ElapsedMilliseconds);
            LoadingStopwatch.Stop();
        }

        /// <returns>Возвращает <see langword="false" /> при таймауте или в случае, если ожидание выполняется в потоке текущего заполнения кэша.</returns>
        public virtual bool WaitForLoading(int maxTimeOutMs = 60000)
        {
            if (!IsLoading) return true;
            // The loader waiting for itself would never see the flag clear, so it gets false at
            // once.
            if (LoaderThreadId == Environment.CurrentManagedThreadId) return false;
            // Timeouts below 100 ms or above 60000 ms, such as 0, become 60000 ms.
            if (maxTimeOutMs < 100 || maxTimeOutMs > 60000) maxTimeOutMs = 60000;

            var stopwatch = Stopwatch.StartNew();
            while (stopwatch.ElapsedMilliseconds < maxTimeOutMs)
            {
                // The flag is polled every 10 ms.
                Thread.Sleep(10);
                if (!IsLoading) return true;
            }

            // The last check catches loading that ended during the final sleep.
            return !IsLoading;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Items.Dispose();
                ItemsNotActual.Dispose();
                ItemsRemoved.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
