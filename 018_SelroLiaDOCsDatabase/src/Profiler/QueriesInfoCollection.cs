/*
 * A List of profiling entries that keeps only items implementing IQueryInfo whose text is not
 * blank and which are not flagged secret; every other item is dropped without notice.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using SelroLia.DOCs.Common.Profiler;

namespace SelroLia.DOCs.Database.Profiler
{
	[Serializable]
	[CollectionDataContract]
	public class QueriesInfoCollection<T> : List<T>
	{
		#region Конструкторы

		public QueriesInfoCollection()
		{
		}

		public QueriesInfoCollection(int capacity) : base(capacity)
		{
		}

		public QueriesInfoCollection(IEnumerable<T> collection)
		{
			AddRange(collection);
		}

		#endregion

		#region Переопределение стандартных методов

		/// <summary>
		/// The filter applies only when Add is called through this type, because `new` hides
		/// List.Add; a call made through a List&lt;T&gt; reference skips it.
		/// </summary>
		public new void Add(T item)
		{
            if (item is IQueryInfo queryInfo && !queryInfo.IsEmpty && !queryInfo.IsSecret)
				base.Add(item);
		}

		public new void AddRange(IEnumerable<T> collection)
		{
			if (collection == null)
				return;

			foreach (T item in collection)
			{
				Add(item);
			}
		}

		#endregion
	}
}
