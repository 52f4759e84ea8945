/*
 * Presents one item as a read-only list: Count is always 1, only index 0 is valid, and the
 * explicit Add, Clear and Remove throw NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SelroLia.DOCs.Model
{
	/// <summary>
	/// Read-only collection of one item, for APIs that take a collection of items.
	/// </summary>
	internal sealed class SingleItemCollection<T> : IReadOnlyList<T>, ICollection<T>
	{
		private readonly T _item;

		public SingleItemCollection(T item)
		{
			_item = item;
		}

		public int Count => 1;

		public bool IsReadOnly => true;

		public T this[int index] => index == 0 ? _item : throw new ArgumentOutOfRangeException(nameof(index));

		/// <summary>
		/// Uses the default equality comparer, so a null item matches null.
		/// </summary>
		public bool Contains(T item) => EqualityComparer<T>.Default.Equals(_item, item);

		/// <summary>
		/// Writes one slot; an arrayIndex outside the array throws from the array access.
		/// </summary>
		public void CopyTo(T[] array, int arrayIndex) => array[arrayIndex] = _item;

		public IEnumerator<T> GetEnumerator()
		{
			yield return _item;
		}

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		void ICollection<T>.Add(T item) => throw new NotSupportedException();

		void ICollection<T>.Clear() => throw new NotSupportedException();

		bool ICollection<T>.Remove(T item) => throw new NotSupportedException();
	}
}
