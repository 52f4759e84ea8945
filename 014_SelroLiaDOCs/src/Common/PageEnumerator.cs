/*
 * Walks a collection page by page. MoveNext moves an offset forward by the page size from its
 * start value of -1, and Current returns the slice at that offset, or the collection itself when a
 * single page covers it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SelroLia.DOCs.Common
{
	public sealed class PageEnumerator<T> : IEnumerator<ICollection<T>>
	{
		private readonly ICollection<T> _collection;

		private readonly int _pageSize;

		private int _offset = -1;

		public PageEnumerator( ICollection<T> collection, int pageSize )
		{
			_collection = collection;
			_pageSize = pageSize;
		}

		public ICollection<T> Current
		{
			get
			{
				if( _offset < 0 || _offset >= _collection.Count )
					throw new InvalidOperationException();

				// With Count 5 and page size 2, the offsets are 0, 2 and 4, and the page at offset
				// 4 holds 1 item.
				if( _offset == 0 && _collection.Count <= _pageSize )
					return _collection;

				int size = _pageSize;

				if( _offset + _pageSize > _collection.Count )
					size = _collection.Count - _offset;

				// Every read of Current builds a new copy of the slice through GetRange.
				return _collection.GetRange( _offset, size );
			}
		}

		public void Dispose()
		{
			Reset();
		}

		object IEnumerator.Current
		{
			get { return Current; }
		}

		public bool MoveNext()
		{
			if( _offset < 0 )
				_offset = 0;
			else
				_offset += _pageSize;

			return _offset < _collection.Count;
		}

		public void Reset()
		{
			_offset = -1;
		}
	}
}
