using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.Model
{
	/// <summary>
	/// A list of model objects that is also looked up by the objects' numbers. The order is the
	/// order the objects were given in. Public users read it; the model adds and removes items.
	/// </summary>
	public class DomainObjectCollection<T> : IReadOnlyList<T> where T : DomainObject
	{
		private readonly List<T> _items;
		private readonly Dictionary<int, T> _byId;

		public DomainObjectCollection(IEnumerable<T> collection)
		{
			_items = collection?.Where(item => item != null).ToList() ?? new List<T>();
			_byId = new Dictionary<int, T>(_items.Count);
			foreach (T item in _items)
				_byId[item.Id] = item;
		}

		public DomainObjectCollection(IDictionary<int, T> collection)
			: this(collection?.Values)
		{
		}

		public int Count => _items.Count;

		public T this[int index] => _items[index];

		/// <summary>
		/// The object with the given number, or null.
		/// </summary>
		public T Find(int id)
		{
			return _byId.TryGetValue(id, out T item) ? item : null;
		}

		/// <summary>
		/// The first object with the given global identifier, or null (only objects that have one,
		/// that is <see cref="GuidDomainObject"/>s, can match).
		/// </summary>
		public T Find(Guid guid)
		{
			return _items.FirstOrDefault(item => item is GuidDomainObject guidObject && guidObject.Guid == guid);
		}

		public bool Contains(int id) => _byId.ContainsKey(id);

		public bool Contains(T item) => item != null && _byId.TryGetValue(item.Id, out T found) && Equals(found, item);

		public int IndexOf(int id)
		{
			T item = Find(id);
			return item == null ? -1 : _items.IndexOf(item);
		}

		public int IndexOf(T item) => item == null ? -1 : _items.IndexOf(item);

		public T[] ToArray() => _items.ToArray();

		internal void Add(T item)
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));

			if (_byId.ContainsKey(item.Id))
				return;

			_items.Add(item);
			_byId.Add(item.Id, item);
		}

		internal bool Remove(T item)
		{
			if (item == null || !_byId.Remove(item.Id))
				return false;

			_items.RemoveAll(i => i.Id == item.Id);
			return true;
		}

		internal void Clear()
		{
			_items.Clear();
			_byId.Clear();
		}

		public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		/// <summary>
		/// Gathers the objects of a collection being built, keyed by their numbers (an object given
		/// twice is kept once); the collection is then made from it.
		/// </summary>
		public class CreationHelper : Dictionary<int, T>
		{
			public CreationHelper()
			{
			}

			public CreationHelper(int capacity)
				: base(capacity)
			{
			}

			public void Add(T item)
			{
				if (item != null)
					this[item.Id] = item;
			}

			public void AddRange(IEnumerable<T> items)
			{
				if (items == null)
					return;

				foreach (T item in items)
					Add(item);
			}

			public void AddRange(params T[] items) => AddRange((IEnumerable<T>)items);

			public T Find(int id) => TryGetValue(id, out T item) ? item : null;

			public bool Contains(T item) => item != null && ContainsKey(item.Id);

			public bool Remove(T item) => item != null && Remove(item.Id);
		}
	}
}
