/*
 * Presents trace rows kept in a TraceDatabase as a read-only, data-bindable list that loads them
 * page by page into memory only when they are read. Reads go through the non-generic indexer: it
 * works out a page and slot, fetches a missing page with GetList, pads it with nulls, fills any
 * null slot with GetItem and stamps the page's access time so ClearOldPages can expire it. New
 * rows take two routes: InsertAsync and FlushAsync write to the database, while Add appends only
 * to the in-memory last page. Count advances only as callers raise add notifications. Database
 * stays null until CreateDatabase runs, and Clear, StopDatabase and Dispose tear it down.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Collections;
using System.Collections.Specialized;
using SelroLia.DOCs.Common;
using System.Linq;
using SelroLia.DOCs.ServerProfiler.Common.Contracts;
using static System.Linq.Enumerable;

namespace SelroLia.DOCs.ServerProfiler.Common.Tracing
{
    /// <summary>
    /// Every mutating IList member throws, so bound views can only read. T needs a parameterless
    /// constructor so EmptyItem can be created with new().
    /// </summary>
    public class TraceDataSource<T> : IList<T>, IList, INotifyCollectionChanged, INotifyPropertyChanged, IDisposable where T : class, new()
    {
        /// <summary>
        /// Maps a page number to an array of PageSize slots; a null slot means that row has not
        /// been loaded yet.
        /// </summary>
        private readonly Dictionary<int, T[]> _cache = new Dictionary<int, T[]>();
        /// <summary>
        /// Last UTC access time per cached page, which ClearOldPages compares with
        /// Options.PageTimeout.
        /// </summary>
        private readonly Dictionary<int, DateTime> _touch = new Dictionary<int, DateTime>();

        private readonly object _syncRoot = new object();

        private int _count;
        /// <summary>
        /// Cached full row count; zero means unknown, so the next CountInternal read queries the
        /// database.
        /// </summary>
        private int _countInternal;
        private int _countByFilter;
        /// <summary>
        /// Page that Add appends to; loading a missing page in the indexer also moves it.
        /// </summary>
        private int _lastPage;
        private bool _disposedValue;

        private CancellationTokenSource _cancellationTokenSource;

        #region Свойства и конструкторы

        /// <summary>
        /// Пустой элемент, который подставляется в случае, если элемент в базе данных отстутсвует (например, в случае несоответствия кол-ва элементов dgv и бд)
        /// </summary>
        protected virtual T EmptyItem { get; set; } = new();

        protected TraceDatabase Database { get; set; }

        public TraceOptions Options { get; set; } = new TraceOptions();
        
        public bool IsReadOnly => true;

        public bool IsFixedSize => false;

        public object SyncRoot => _syncRoot;

        #endregion


        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event NotifyCollectionChangedEventHandler ItemAdded;

        #endregion


        #region Public Properties

        /// <summary>
        /// Add never changes this value; only the setter and InvokeCollectionAdd move it.
        /// </summary>
        public int Count
        {
            get => _count;
            set => _count = value;
        }

        /// <summary>
        /// A positive value is stored as given. Zero or a negative value makes the setter block on
        /// Database.GetFilterCount, and a missing or disposed database yields 0.
        /// </summary>
        public int CountByFilter
        {
            get => _countByFilter;
            set
            {
                if (Database == null || _disposedValue)
                {
                    _countByFilter = 0;
                    return;
                }

                if(value > 0)
                {
                    _countByFilter = value;
                    return;
                }

                try
                {
                    var vt = Database.GetFilterCount();
                    _countByFilter = vt.AsTask().GetAwaiter().GetResult();
                }
                catch (ObjectDisposedException)
                {
                    _countByFilter = 0;
                }
            }
        }

        /// <summary>
        /// Blocks on Database.GetFullCount only when the cached value is zero and the ValueTask has
        /// not already completed; InsertAsync keeps the cache current afterwards by incrementing
        /// it.
        /// </summary>
        public int CountInternal
        {
            get
            {
                if (Database == null || _disposedValue)
                {
                    _countInternal = 0;
                    return _countInternal;
                }

                if (_countInternal > 0)
                {
                    return _countInternal;
                }

                try
                {
                    var vt = Database.GetFullCount();
                    _countInternal = vt.IsCompletedSuccessfully
                        ? vt.Result
                        : vt.AsTask().GetAwaiter().GetResult();
                }
                catch (ObjectDisposedException)
                {
                    _countInternal = 0;
                }

                return _countInternal;
            }
        }

        /// <summary>
        /// The division is integer before the cast, so this is the floor; _count 250 with PageSize
        /// 100 gives 2.
        /// </summary>
        public int NextPage => (int)Math.Round((double)(_count/Options.PageSize), MidpointRounding.AwayFromZero);

        #endregion


        #region Public Methods

        #region IList<T>

        /// <summary>
        /// Page 0 may be read directly by index; all other rows are found with DivRem, so PageSize
        /// 100 and index 250 give page 2, slot 50.
        /// </summary>
        object IList.this[int index]
        {
            get {
                T val;
                int page = 0;

                int position = index;
                // Page 0 is padded to PageSize, so an index below PageSize is served from page 0
                // at position index without dividing.
                if (!_cache.TryGetValue(page, out var page_value) || page_value.Length <= index)
                {
                    page = Math.DivRem(index, Options.PageSize, out position);
                }

                if (_cache.TryGetValue(page, out _))
                {
                    val = _cache[page][position];

                    // GetItem takes the absolute index, not the slot, and the fetched row is
                    // stored back so the next read hits the cache.
                    if (val == null)
                    {
                        val = Database.GetItem<T>(index);
                        _cache[page][position] = val;
                    }

                    // Refreshing the stamp on each hit keeps pages in active use from expiring.
                    _touch[page] = DateTime.UtcNow;
                }
                else
                {
                    // A missing page is fetched starting at the page start, so the loaded rows
                    // line up with page-relative positions.
                    var items = Database.GetList<T>(page * Options.PageSize, Options.PageSize);

                    _cache.Add(page, items.ToArray());
                    _touch.Add(page, DateTime.UtcNow);

                    _lastPage = page;
                    // Pads a short page so every slot exists; 37 rows with PageSize 100 get 63
                    // trailing nulls, which are later filled one at a time through GetItem.
                    _cache[_lastPage] = new List<T>(_cache[_lastPage]).Concat(Repeat(default(T), Options.PageSize - items.Count)).ToArray();

                    val = _cache[page][position];

                    if (val == null)
                    {
                        val = Database.GetItem<T>(index);
                        _cache[page][position] = val;
                    }

                    if (!Options.ReadOnly)
                    {
                        // Expiry of stale pages runs on the calling thread and only when
                        // Options.ReadOnly is false, so a read-only list keeps every loaded page.
                        ClearOldPages();
                    }
                }

                // A row the database cannot supply comes back as EmptyItem, so callers never
                // receive null from this indexer.
                return val ?? EmptyItem;
            }
            set => throw new NotSupportedException();
        }

        public T this[int index]
        {
            get => (T)((IList)this)[index];
            set => throw new NotSupportedException();
        }

        /// <summary>
        /// Reads go through the indexer, so enumerating loads pages as it moves along. Count is
        /// re-read on each step, so rows notified during enumeration are included.
        /// </summary>
        public virtual IEnumerator<T> GetEnumerator()
        {
            if (_count == 0)
                yield break;

            if (Database == null)
                yield break;

            for (int i = 0; i < Count; i++)
                yield return ((IList)this)[i] as T;
        }

        /// <summary>
        /// Cached pages are searched first with T's default equality. Dictionary key order decides
        /// which page is checked first, and the first match found is returned as an absolute index.
        /// </summary>
        public async Task<int> IndexOfAsync(T value)//должен принимать только уникальную запись
        {
            int index = -1;

            foreach (int page in _cache.Keys)
            {
                int indexInPage = Array.IndexOf(_cache[page], value);

                if (indexInPage > index)
                {
                    return page * Options.PageSize + indexInPage;
                }
            }

            if (index == -1)
            {
                var request = value as ServerRequestInfo;
                // The database lookup is by RequestName, and its result is shifted down by one to
                // give the list index.
                index = await Database.GetIndex(request.RequestName).ConfigureAwait(false) - 1;
            }

            return index;
        }

        public int IndexOf(object value)
        {
            return IndexOf((T)value);
        }

        /// <summary>
        /// Blocks the calling thread until the async search, which may query the database,
        /// completes.
        /// </summary>
        public int IndexOf(T value)
        {
            var vt = IndexOfAsync(value);

            return vt.GetAwaiter().GetResult();
        }

        public bool Contains(object value) => Contains((T)value);

        public bool Contains(T item) => IndexOf(item) >= 0;

        /// <summary>
        /// The page is dropped first so the indexer read reloads it from the database. index must
        /// fall inside pageNum for that reload to refill it.
        /// </summary>
        public T[] GetPage(int pageNum, int index = 0)
        {
            ClearPage(pageNum);
            return ((IList)this)[index] == null ? null : _cache[pageNum];
        }

        /// <summary>
        /// Writes to memory only, not to the database, and returns Count unchanged.
        /// </summary>
        public int Add(T item)
        {
            if (_cache.IsNullOrEmpty())
            {
                _lastPage = 0;
                _cache.Add(_lastPage, Repeat(default(T), Options.PageSize).ToArray());
            }
            var page = _lastPage;
            var buffer = _cache[page];
            // The next free slot is the number of non-null entries, which relies on the page
            // filling from slot 0 without gaps; a full page opens page _lastPage + 1 with the item
            // in slot 0.
            var count = buffer.Count(x => x is not null);

            if (count < Options.PageSize)
            {
                buffer[count] = item;
            }
            else
            {
                _lastPage = page + 1;
                _cache.Add(_lastPage, Repeat(default(T), Options.PageSize).ToArray());
                _cache[_lastPage][0] = item;
            }

            // Updates the field directly, bypassing the setter's database query.
            _countByFilter += 1;

            return _count;
        }

        public int Add(object value) => throw new NotSupportedException();

        /// <summary>
        /// A null item forces a flush of buffered rows instead of inserting. Items that are not
        /// ServerRequestInfo are skipped without counting.
        /// </summary>
        public async ValueTask InsertAsync(T item, int flushCount = 200)
        {
            if (item is null)
            {
                await FlushAsync(true).ConfigureAwait(false);
                return;
            }

            if (item is not ServerRequestInfo request)
                return;

            await Database.InsertAsync(request, flushCount).ConfigureAwait(false);
            _countInternal += 1;
        }

        /// <summary>
        /// Inserts one at a time in collection order, then forces a flush so the whole batch
        /// reaches the database.
        /// </summary>
        public async ValueTask InsertRange(ICollection<T> requests)
        {
            if (requests == null || requests.Count == 0)
                return;

            if (Database == null)
                return;

            foreach (var item in requests)
            {
                await InsertAsync(item);
            }
            await FlushAsync(true);
        }

        /// <summary>
        /// Starts at Count modulo PageSize; Count 250 with PageSize 100 starts at i = 50. Each
        /// notification moves Count to startPosition + 1.
        /// </summary>
        public void NotifyRange(IList<T> requests, int startPosition)
        {
            for (int i = Count - NextPage * Options.PageSize; i < requests.Count; i++)
            {
                // A null marks the padding after the last real row.
                if (requests[i] == null)
                    break;
                
                InvokeCollectionAdd(requests[i], startPosition++);
            }
        }

        /// <summary>
        /// Always passes a batch size of 200, whatever flushCount earlier inserts used.
        /// </summary>
        public async ValueTask FlushAsync(bool force = false)
        {
            await Database.FlushAsync(200, force).ConfigureAwait(false);
        }

        #endregion


        #region Invokers

        public void InvokePropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        public void InvokeCollectionReset() => CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

        public void InvokeItemAdded(T value, int index) => ItemAdded?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, value, index));

        /// <summary>
        /// Count becomes index + 1 rather than growing by one, so notifications in ascending order
        /// keep it equal to the number of rows shown.
        /// </summary>
        public void InvokeCollectionAdd(T value, int index)
        {
            InvokeCollectionInsert(value, index);
            _count = index + 1;
        }

        public void InvokeCollectionInsert(T value, int index) => CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, value, index));

        #endregion

        #endregion


        #region Private methods

        /// <summary>
        /// Cancels the token given to any earlier database, then blocks until the new one is
        /// created.
        /// </summary>
        public void CreateDatabase()
        {
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource = new CancellationTokenSource();

            Database = TraceDatabase.CreateAsync(Options, _cancellationTokenSource.Token).AsTask().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Does nothing once disposed or when no database exists.
        /// </summary>
        public void ClearCache()
        {
            if (_disposedValue || Database == null)
                return;

            try
            {
                // Flushes before the counts are reset so buffered inserts are included in later
                // counts; flush failures are ignored.
                FlushAsync(true).AsTask().Wait();
            }
            catch
            {
            }

            _cache.Clear();
            _touch.Clear();
            _count = 0;
            _countByFilter = 0;
            _countInternal = 0;

            InvokeCollectionReset();

            // Zero makes the setter query the database again for the filtered count, after
            // listeners have already seen the reset.
            CountByFilter = 0;
        }

        protected void ClearPage(int pageNum)
        {
            _cache.Remove(pageNum);
            _touch.Remove(pageNum);
        }

        /// <summary>
        /// Pages with no access stamp are never removed here.
        /// </summary>
        protected void ClearOldPages()
        {
            // Iterates over a copy of the keys because removing from _cache while enumerating its
            // live key collection would throw.
            foreach (int key in _cache.Keys.ToArray())
            {
                if (_touch.TryGetValue(key, out DateTime touchTime))
                {
                    if (DateTime.UtcNow - touchTime > Options.PageTimeout)
                    {
                        _cache.Remove(key);
                        _touch.Remove(key);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the database with a fresh one created from the current Options.
        /// </summary>
        public void Clear()
        {
            StopDatabase();
            CreateDatabase();
        }

        public void StopDatabase()
        {
            if (_disposedValue || Database == null)
                return;

            // Runs while Database is still set, so ClearCache can flush pending rows before
            // disposal.
            ClearCache();

            try
            {
                Database.Dispose();
            }
            catch
            {

            }

            Database = null;
            GC.Collect();
        }

        #region IDisposable Support
        /// <summary>
        /// _disposedValue is set only after StopDatabase runs, because StopDatabase returns early
        /// once it is true. After disposal both count properties report 0.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    StopDatabase();
                    _cancellationTokenSource?.Dispose();
                    _cancellationTokenSource = null;
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// This member and the ones below reject use with NotSupportedException; rows are added
        /// through Add(T), InsertAsync or InsertRange.
        /// </summary>
        public bool IsSynchronized => throw new NotSupportedException();

        public void CopyTo(Array array, int index) => throw new NotSupportedException();

        public void CopyTo(T[] array, int arrayIndex) => throw new NotSupportedException();

        public void Insert(int index, object value) => throw new NotSupportedException();

        public void Insert(int index, T item) => throw new NotSupportedException();

        public void Remove(object value) => throw new NotSupportedException();

        #endregion

        #endregion
        public bool Remove(T item) => throw new NotSupportedException();

        public void RemoveAt(int index) => throw new NotSupportedException();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        void ICollection<T>.Add(T item) => throw new NotSupportedException();
    }
}
