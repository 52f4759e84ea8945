/*
 * List of query records that only accepts items implementing IQueryInfo that are neither empty nor
 * secret; any other item is dropped without notice.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Profiler;
using SelroLia.DOCs.Database;


namespace SelroLia.DOCs.Server.Profiler
{
    [Serializable]
	[CollectionDataContract]
	public class QueriesInfoCollection<T> : List<T>
	{
		public QueriesInfoCollection() : base()
		{
		}

		public QueriesInfoCollection(int capacity) : base(capacity)
		{
		}

		/// <summary>
		/// Calls the filtering AddRange rather than the base list constructor, so the initial items
		/// are checked too.
		/// </summary>
		public QueriesInfoCollection(IEnumerable<T> collection)
		{
			AddRange(collection);
		}

		/// <summary>
		/// Hides List.Add with new instead of overriding it, so the filter applies only when the
		/// collection is used through this type.
		/// </summary>
		public new void Add(T item)
		{
			IQueryInfo qi = item as IQueryInfo;
			if ((qi != null) && !(qi.IsEmpty || qi.IsSecret)) base.Add(item);
		}


		public new void AddRange(IEnumerable<T> collection)
		{
			if (collection == null) return;
			foreach (T item in collection)
			{
				Add(item);
			}
		}
	}
}
