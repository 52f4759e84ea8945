/*
 * Splits a collection into pages of a fixed size. Each enumeration creates a fresh PageEnumerator
 * over the same collection and page size, so the pages can be walked more than once.
 */
using System.Collections;
using System.Collections.Generic;

namespace SelroLia.DOCs.Common
{
	public class PageEnumerable<T> : IEnumerable<ICollection<T>>
	{
		private readonly ICollection<T> _collection;

		private readonly int _pageSize;

		public PageEnumerable( ICollection<T> collection, int pageSize )
		{
			_collection = collection;
			_pageSize = pageSize;
		}

		public IEnumerator<ICollection<T>> GetEnumerator()
		{
			return new PageEnumerator<T>( _collection, _pageSize );
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
