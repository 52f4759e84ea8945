using System;
using System.Collections;
using System.Collections.Generic;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// A read-only view of a list (the list is not copied).
	/// </summary>
	public sealed class ListReadOnlyCollection<T> : IReadOnlyList<T>
	{
		private readonly IList<T> _items;

		public ListReadOnlyCollection(IList<T> items)
		{
			_items = items ?? throw new ArgumentNullException(nameof(items));
		}

		public T this[int index] => _items[index];

		public int Count => _items.Count;

		public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
	}
}
