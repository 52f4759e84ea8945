using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.Common.Collections
{
    /// <summary>
    /// A set that several threads may change at once. Enumerating gives a snapshot.
    /// </summary>
    public class ConcurrentHashSet<T> : IEnumerable<T>, IDisposable
    {
        private readonly ConcurrentDictionary<T, byte> _items;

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

        public void Clear() => _items.Clear();

        public T[] ToArray() => _items.Keys.ToArray();

        public IEnumerator<T> GetEnumerator() => _items.Keys.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Drops the items; the set stays usable.
        /// </summary>
        public void Dispose() => _items.Clear();
    }
}
