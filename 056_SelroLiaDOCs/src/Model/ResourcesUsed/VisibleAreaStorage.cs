/*
 * Thread-safe set of visible object ids that can be chained to a parent storage. A successful add
 * or remove here is repeated on the parent, and Contains is true only if the id is in this set and
 * in every ancestor. Enumeration walks a copy taken under the lock, so callers can iterate while
 * other threads change the set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Model.ResourcesUsed
{
	/// <summary>
	/// Класс для сжранения идентификаторов видимых объектов, при обновлении данных для области видимости, без блокирования загружаемых объектов.
	/// </summary>
	internal sealed class VisibleAreaStorage : IEnumerable<int>
	{
		private VisibleAreaStorage _parent;
		private readonly HashSet<int> _ids = new HashSet<int>();
		private readonly object _locker = new object();

		public VisibleAreaStorage(IEnumerable<int> ids)
		{
			_ids.AddRange(ids);
		}

		public VisibleAreaStorage()
		{
		}

		public int Count
		{
			get
			{
				lock (_locker)
				{
					return _ids.Count;
				}
			}
		}

		public void SetParent(VisibleAreaStorage parent)
		{
			_parent = parent;
		}

		public bool Add(int itemId)
		{
			lock (_locker)
			{
				if (!_ids.Add(itemId))
					return false;
			}

			// The parent is updated outside this lock, and only when the id was new here.
			_parent?.Add(itemId);

			return true;
		}

		public bool Remove(int itemId)
		{
			lock (_locker)
			{
				if (!_ids.Remove(itemId))
					return false;
			}

			_parent?.Remove(itemId);

			return true;
		}

		public void Clear()
		{
			lock (_locker)
			{
				// Clear empties only this instance; the parent keeps its ids.
				_ids.Clear();
			}
		}

		public bool Contains(int itemId)
		{
			bool included;
			lock (_locker)
			{
				included = _ids.Contains(itemId);
			}

			// Example: a child holding {1, 2} under a parent holding {2} answers false for 1 and
			// true for 2.
			return included && (_parent?.Contains(itemId) ?? true);
		}

		public IEnumerator<int> GetEnumerator()
		{
			List<int> copy;

			lock (_locker)
			{
				copy = _ids.ToList();
			}

			return copy.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
