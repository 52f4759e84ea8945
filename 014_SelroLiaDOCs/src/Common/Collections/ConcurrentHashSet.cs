using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace SelroLia.DOCs.Common.Collections
{
    /// <summary>
    /// A set that several threads may change at once. Enumerating gives a snapshot.
    /// </summary>
    public class ConcurrentHashSet<T> : IEnumerable<T>, IDisposable
    {
        private readonly ConcurrentDictionary<T, byte> _items;

        /// <summary>
        /// Guards batches: a batch of changes (BeginWrites..EndWrites) never interleaves with a
        /// batch of lookups (BeginReads..EndReads). Single calls need no lock.
        /// </summary>
        private readonly ReaderWriterLockSlim _batchLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        public ConcurrentHashSet()
        {
            _items = new ConcurrentDictionary<T, byte>();
        }

        public ConcurrentHashSet( IEqualityComparer<T> comparer )
        {
            _items = new ConcurrentDictionary<T, byte>(comparer);
        }

        public ConcurrentHashSet( IEnumerable<T> items ) : this()
        {
            foreach ( var item in items )
                Add(item);
        }

        public int Count => _items.Count;

        public bool IsEmpty => _items.IsEmpty;

        /// <summary>
        /// False when the item was already there.
        /// </summary>
        public bool Add( T item ) => _items.TryAdd(item, 0);

        public bool Remove( T item ) => _items.TryRemove(item, out _);

        /// <summary>
        /// Adds every item of <paramref name="items"/>.
        /// </summary>
        public void Add( IEnumerable<T> items ) => UnionWith(items);

        /// <summary>
        /// Removes every item of <paramref name="items"/>.
        /// </summary>
        public void Remove( IEnumerable<T> items ) => ExceptWith(items);

        /// <summary>
        /// Removes both items (for example the negative and the positive form of an id).
        /// </summary>
        public void Remove( T item1, T item2 )
        {
            Remove(item1);
            Remove(item2);
        }

        /// <summary>
        /// Replaces <paramref name="removeItem"/> with <paramref name="addItem"/> (for example a
        /// negative id by its positive form).
        /// </summary>
        public void RemoveAdd( T removeItem, T addItem )
        {
            Remove(removeItem);
            Add(addItem);
        }

        /// <summary>
        /// Removes every item of <paramref name="items"/> from the set.
        /// </summary>
        public void ExceptWith( IEnumerable<T> items )
        {
            foreach (T item in items)
                Remove(item);
        }

        /// <summary>
        /// Adds every item of <paramref name="items"/> that is not in the set yet.
        /// </summary>
        public void UnionWith( IEnumerable<T> items )
        {
            foreach (T item in items)
                Add(item);
        }

        public bool Contains( T item ) => _items.ContainsKey(item);

        /// <summary>
        /// True when the set holds at least one of <paramref name="items"/>.
        /// </summary>
        public bool ContainsAny( params T[] items )
        {
            foreach (T item in items)
                if (_items.ContainsKey(item))
                    return true;
            return false;
        }

        /// <summary>
        /// Starts a batch of changes; readers that called BeginReads wait until EndWrites.
        /// </summary>
        public void BeginWrites() => _batchLock.EnterWriteLock();

        public void EndWrites()
        {
            if (_batchLock.IsWriteLockHeld)
                _batchLock.ExitWriteLock();
        }

        /// <summary>
        /// Starts a batch of lookups that sees no half-done batch of changes.
        /// </summary>
        public void BeginReads() => _batchLock.EnterReadLock();

        public void EndReads()
        {
            if (_batchLock.IsReadLockHeld)
                _batchLock.ExitReadLock();
        }

        public void Clear() => _items.Clear();

        public T[] ToArray() => _items.Keys.ToArray();

        public T[] WhereToArray( Func<T, bool> predicate ) => _items.Keys.Where(predicate).ToArray();

        public IEnumerator<T> GetEnumerator() => _items.Keys.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Drops the items; the set stays usable.
        /// </summary>
        public void Dispose() => _items.Clear();
    }
}
