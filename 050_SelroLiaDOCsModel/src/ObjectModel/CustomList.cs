/*
 * Wraps a List<T> so that each IList<T> operation is a virtual method that a derived list can
 * override. The indexer goes through GetValue and SetValue. The non-generic IList and ICollection
 * members cast their argument and forward to the generic members, so one override covers both
 * interfaces.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.ObjectModel
{
	/// <summary>
	/// A list over an inner <see cref="List{T}"/> whose every operation can be overridden, so a
	/// derived list can keep its items or an owner in step with each change.
	/// </summary>
	public class CustomList<T> : IList<T>, IList
	{
		private List<T> _innerList = new List<T>();

		/// <summary>
		/// All the items of the list.
		/// </summary>
		public virtual List<T> InnerList
		{
			get { return _innerList; }
			// Assigning null gives an empty list, so the other members can use InnerList without a
			// null check.
			set { _innerList = value ?? new List<T>(); }
		}

		public T this[Int32 index]
		{
			get { return GetValue(index); }
			set { SetValue(index, value); }
		}

		protected virtual T GetValue(Int32 index)
		{
			return InnerList[index];
		}

		protected virtual void SetValue(Int32 index, T value)
		{
			InnerList[index] = value;
		}

		public virtual Int32 Count
		{
			get { return InnerList.Count; }
		}

		public Boolean IsReadOnly
		{
			get { return false; }
		}

		public virtual void Add(T item)
		{
			InnerList.Add(item);
		}

		public virtual void Insert(Int32 index, T item)
		{
			InnerList.Insert(index, item);
		}

		public virtual Boolean Remove(T item)
		{
			return InnerList.Remove(item);
		}

		public virtual void RemoveAt(Int32 index)
		{
			InnerList.RemoveAt(index);
		}

		public virtual void Clear()
		{
			InnerList.Clear();
		}

		public virtual Boolean Contains(T item)
		{
			return InnerList.Contains(item);
		}

		public virtual Int32 IndexOf(T item)
		{
			return InnerList.IndexOf(item);
		}

		public virtual void CopyTo(T[] array, Int32 arrayIndex)
		{
			InnerList.CopyTo(array, arrayIndex);
		}

		public virtual void Sort()
		{
			InnerList.Sort();
		}

		public virtual void Sort(Comparison<T> comparison)
		{
			InnerList.Sort(comparison);
		}

		public virtual void Sort(IComparer<T> comparer)
		{
			InnerList.Sort(comparer);
		}

		public virtual void Sort(Int32 index, Int32 count, IComparer<T> comparer)
		{
			InnerList.Sort(index, count, comparer);
		}

		public virtual IEnumerator<T> GetEnumerator()
		{
			return InnerList.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#region IList

		Object IList.this[Int32 index]
		{
			get { return this[index]; }
			// A value that is not of type T makes the cast throw InvalidCastException before
			// SetValue is reached.
			set { this[index] = (T)value; }
		}

		Boolean IList.IsFixedSize
		{
			get { return false; }
		}

		Boolean ICollection.IsSynchronized
		{
			get { return false; }
		}

		Object ICollection.SyncRoot
		{
			get { return ((ICollection)InnerList).SyncRoot; }
		}

		Int32 IList.Add(Object value)
		{
			// Returns Count - 1 after the add, which is the position of an item appended at the
			// end: a list of 3 items grows to 4 and this returns 3.
			Add((T)value);
			return Count - 1;
		}

		Boolean IList.Contains(Object value)
		{
			// The type test fails on null, so null gives false here, -1 from IndexOf and no
			// removal from Remove, even when T is a reference type.
			return value is T item && Contains(item);
		}

		Int32 IList.IndexOf(Object value)
		{
			return value is T item ? IndexOf(item) : -1;
		}

		void IList.Insert(Int32 index, Object value)
		{
			Insert(index, (T)value);
		}

		void IList.Remove(Object value)
		{
			if (value is T item)
			{
				Remove(item);
			}
		}

		void ICollection.CopyTo(Array array, Int32 index)
		{
			// Reads through the indexer, so an override of GetValue decides what is copied; the
			// items land at index, index + 1 and so on.
			for (var i = 0; i < Count; i++)
			{
				array.SetValue(this[i], index + i);
			}
		}

		#endregion
	}
}
