/*
 * Keeps items densely packed in one array without preserving their order. Removal moves the last
 * item into the freed slot, so nothing is shifted. The array grows by a single slot each time it
 * is full.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SelroLia.DOCs.Common.DataStructures
{
    public class FastCompactedList<T> : IEnumerable<T>
    {
        private T[] _items;
        private int _count;

        public FastCompactedList(T[] startItems) : this(startItems.Length)
        {
            Array.Copy(startItems, _items, startItems.Length);
            _count = startItems.Length;
        }

        public FastCompactedList(int startCapacity = 0)
        {
            _items = new T[startCapacity];
        }

        public int Count => _count;

        /// <summary>
        /// Bounded by the array length, not by Count.
        /// </summary>
        public T this[int index]
        {
            get => _items[index];
            set => _items[index] = value;
        }

        public void Add(T item)
        {
            ExpandStorage();

            _items[_count] = item;
            _count++;
        }

        public void Remove(int index)
        {
            _count--;
            // For example, removing index 1 from [a, b, c, d] gives [a, d, c], and the old last
            // slot is reset to default.
            _items[index] = _items[_count];
            _items[_count] = default;
        }

        public int IndexOf(T item)
        {
            // Searches only the first Count slots and ignores spare capacity.
            return Array.IndexOf(_items, item, 0, _count);
        }

        public void Remove(T item)
        {
            int index = IndexOf(item);
            if (index < 0)
                return;

            Remove(index);
        }

        public void Clear()
        {
            // Resets only the used slots; the array keeps its capacity.
            for (int i = 0; i < _count; ++i)
            {
                _items[i] = default;
            }

            _count = 0;
        }

        private void ExpandStorage()
        {
            if (_count < _items.Length)
                return;

            T[] newItems = new T[_items.Length + 1];
            Array.Copy(_items, newItems, _items.Length);
            _items = newItems;
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < _count; ++i)
                yield return _items[i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
