/*
 * Keeps the items in an array that is replaced, never edited, once it is published. Each change
 * builds a new array under the _sync lock and then swaps the reference. Reads such as Count, the
 * indexer and IndexOf take no lock and see whichever array is current, so two separate reads may
 * see different arrays.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SelroLia.DOCs.Common.Collections
{
	/// <summary>
	/// A list that may be changed while it is enumerated, also from other threads: changes copy
	/// the items under a lock, and an enumeration walks the copy taken when it started.
	/// </summary>
	public class FlexibleList<T> : IList<T>, IReadOnlyList<T>
	{
		private readonly object _sync = new object();
		private T[] _items = Array.Empty<T>();

		public int Count => _items.Length;

		public bool IsReadOnly => false;

		public T this[int index]
		{
			get => _items[index];
			set
			{
				lock (_sync)
				{
					// Writing into the current array would show the change to enumerations already
					// walking it.
					var items = (T[])_items.Clone();
					items[index] = value;
					_items = items;
				}
			}
		}

		public void Add(T item)
		{
			lock (_sync)
			{
				var items = new T[_items.Length + 1];
				Array.Copy(_items, items, _items.Length);
				items[_items.Length] = item;
				_items = items;
			}
		}

		public void Insert(int index, T item)
		{
			lock (_sync)
			{
				if (index < 0 || index > _items.Length)
					throw new ArgumentOutOfRangeException(nameof(index));

				var items = new T[_items.Length + 1];
				Array.Copy(_items, 0, items, 0, index);
				items[index] = item;
				// For [a,b,c] and Insert(1, x): a is copied, x goes to 1, then b and c fill 2 and
				// 3.
				Array.Copy(_items, index, items, index + 1, _items.Length - index);
				_items = items;
			}
		}

		public void RemoveAt(int index)
		{
			lock (_sync)
			{
				if (index < 0 || index >= _items.Length)
					throw new ArgumentOutOfRangeException(nameof(index));

				var items = new T[_items.Length - 1];
				Array.Copy(_items, 0, items, 0, index);
				Array.Copy(_items, index + 1, items, index, _items.Length - index - 1);
				_items = items;
			}
		}

		public bool Remove(T item)
		{
			lock (_sync)
			{
				int index = IndexOf(item);
				if (index < 0)
					return false;

				// The lock is reentrant, so RemoveAt takes it again here, and no other writer can
				// move the found index meanwhile.
				RemoveAt(index);
				return true;
			}
		}

		public void Clear()
		{
			lock (_sync)
			{
				_items = Array.Empty<T>();
			}
		}

		public int IndexOf(T item) => Array.IndexOf(_items, item);

		public bool Contains(T item) => IndexOf(item) >= 0;

		public void CopyTo(T[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);

		public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)_items).GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
