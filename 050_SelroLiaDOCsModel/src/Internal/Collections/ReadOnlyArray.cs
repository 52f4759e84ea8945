using System;
using System.Collections;
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.Internal.Collections
{
	/// <summary>
	/// A read-only view of an array (the array is not copied).
	/// </summary>
	internal sealed class ReadOnlyArray<T> : IReadOnlyList<T>
	{
		private readonly T[] _items;

		public ReadOnlyArray(T[] items)
		{
			_items = items ?? throw new ArgumentNullException(nameof(items));
		}

		public T this[int index] => _items[index];

		public int Count => _items.Length;

		public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)_items).GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
	}
}
