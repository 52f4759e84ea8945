using System.Collections;
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.Internal.Collections
{
	/// <summary>
	/// A read-only list of one item, for calls that take a list where there is one object.
	/// </summary>
	internal sealed class SingleItemList<T> : IReadOnlyList<T>
	{
		private readonly T _item;

		public SingleItemList(T item)
		{
			_item = item;
		}

		public T this[int index] => index == 0 ? _item : throw new System.ArgumentOutOfRangeException(nameof(index));

		public int Count => 1;

		public IEnumerator<T> GetEnumerator()
		{
			yield return _item;
		}

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
