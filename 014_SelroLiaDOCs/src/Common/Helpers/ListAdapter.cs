/*
 * Works as a live adapter that stores nothing of its own, so every change to the wrapped list
 * shows through at once and every call converts items again. Count, IsReadOnly, RemoveAt and Clear
 * pass straight through with no conversion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.Common.Helpers
{
	/// <summary>
	/// A live view of a list of TInternal items as a list of TPublic items: reads convert each
	/// item (ConvertFromInternalTypeCore), writes convert back (ConvertToInternalTypeCore) and go to
	/// the underlying list.
	/// </summary>
	public abstract class ListAdapter<TPublic, TInternal> : IList<TPublic>
	{
		private readonly IList<TInternal> _list;

		protected ListAdapter(IList<TInternal> list)
		{
			_list = list ?? throw new ArgumentNullException(nameof(list));
		}

		protected abstract TPublic ConvertFromInternalTypeCore(TInternal obj);

		protected abstract TInternal ConvertToInternalTypeCore(TPublic obj);

		public TPublic this[int index]
		{
			get => ConvertFromInternalTypeCore(_list[index]);
			set => _list[index] = ConvertToInternalTypeCore(value);
		}

		public int Count => _list.Count;

		public bool IsReadOnly => _list.IsReadOnly;

		public void Add(TPublic item) => _list.Add(ConvertToInternalTypeCore(item));

		public void Insert(int index, TPublic item) => _list.Insert(index, ConvertToInternalTypeCore(item));

		public bool Remove(TPublic item) => _list.Remove(ConvertToInternalTypeCore(item));

		public void RemoveAt(int index) => _list.RemoveAt(index);

		public void Clear() => _list.Clear();

		/// <summary>
		/// Remove, IndexOf and this search by the wrapped list's equality on the converted value,
		/// so they find an item only when ConvertToInternalTypeCore gives one equal to the stored
		/// item.
		/// </summary>
		public bool Contains(TPublic item) => _list.Contains(ConvertToInternalTypeCore(item));

		public int IndexOf(TPublic item) => _list.IndexOf(ConvertToInternalTypeCore(item));

		/// <summary>
		/// Every item is converted into a new list first, and then the copy is made.
		/// </summary>
		public void CopyTo(TPublic[] array, int arrayIndex) => this.ToList().CopyTo(array, arrayIndex);

		/// <summary>
		/// Items are converted lazily, one per MoveNext.
		/// </summary>
		public IEnumerator<TPublic> GetEnumerator() => _list.Select(ConvertFromInternalTypeCore).GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
