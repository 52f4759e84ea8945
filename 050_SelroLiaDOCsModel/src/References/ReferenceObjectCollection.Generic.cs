/*
 * Presents the non-generic reference collection as a read-only IList<T>. Indexing, IndexOf and
 * Contains forward to the base class, and CopyTo goes to the loader. Enumeration calls Load, then
 * casts the loader's objects to T. Each mutating member defined here throws NotSupportedException.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using SelroLia.DOCs.Model.Internal.Loaders;

namespace SelroLia.DOCs.Model.References
{
	public class ReferenceObjectCollection<T> : ReferenceObjectCollection, IList<T>
		where T : ReferenceObject
	{
		internal ReferenceObjectCollection( ObjectLoaderBase loader )
			: base( loader )
		{
		}

		public IList<T> AsList
		{
			get { return this; }
		}

		public int IndexOf( T item )
		{
			return base.IndexOf( item );
		}

		void IList<T>.Insert( int index, T item )
		{
			throw new NotSupportedException();
		}

		void IList<T>.RemoveAt( int index )
		{
			throw new NotSupportedException();
		}

		public new T this[ int index ]
		{
			// The cast throws InvalidCastException if the base holds an element that is not a T.
			get { return (T) base[ index ]; }
			set { throw new NotSupportedException(); }
		}

		void ICollection<T>.Add( T item )
		{
			throw new NotSupportedException();
		}

		public bool Contains( T item )
		{
			return base.Contains( item );
		}

		public void CopyTo( T[] array, int arrayIndex )
		{
			_loader.CopyTo( array, arrayIndex );
		}
		
		int ICollection<T>.Count
		{
			// Unlike enumeration, Count makes no Load call first.
			get { return GetCountLoaded(); }
		}

		bool ICollection<T>.IsReadOnly
		{
			get { return true; }
		}

		public bool Remove( T item )
		{
			throw new NotSupportedException();
		}

		public new IEnumerator<T> GetEnumerator()
		{
			Load();
			// Cast<T> is deferred, so a non-T element fails only when the enumerator reaches it.
			return _loader.GetObjects( true ).Cast<T>().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
