using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.Common.Helpers
{
	/// <summary>
	/// Roots and leaves of a hierarchy given by its items and a function of each item's next items.
	/// </summary>
	public static class HierarchyHelper
	{
		/// <summary>
		/// Items that no other of the items names among its next items (a hierarchy's roots when
		/// the next items are the children), in the order given.
		/// </summary>
		public static List<T> GetRoots<T, TKey>( IEnumerable<T> items, Func<T, TKey> keySelector, Func<T, IEnumerable<T>> nextSelector )
		{
			var list = items.ToList();
			var keys = new HashSet<TKey>( list.Select( keySelector ) );
			var reached = new HashSet<TKey>();

			foreach ( var item in list )
			{
				TKey key = keySelector( item );
				foreach ( var next in nextSelector( item ) ?? Enumerable.Empty<T>() )
				{
					TKey nextKey = keySelector( next );
					if ( keys.Contains( nextKey ) && !EqualityComparer<TKey>.Default.Equals( nextKey, key ) )
						reached.Add( nextKey );
				}
			}

			return list.Where( x => !reached.Contains( keySelector( x ) ) ).ToList();
		}

		/// <summary>
		/// The items and their descendants that have no children, each once, in depth-first order.
		/// </summary>
		public static List<T> GetLeaves<T, TKey>( IEnumerable<T> items, Func<T, TKey> keySelector, Func<T, IEnumerable<T>> childrenSelector )
		{
			var result = new List<T>();
			var visited = new HashSet<TKey>();
			var stack = new Stack<T>( items.Reverse() );

			while ( stack.Count > 0 )
			{
				T item = stack.Pop();
				if ( !visited.Add( keySelector( item ) ) )
					continue;

				var children = ( childrenSelector( item ) ?? Enumerable.Empty<T>() ).ToList();
				if ( children.Count == 0 )
				{
					result.Add( item );
					continue;
				}

				for ( int i = children.Count - 1; i >= 0; i-- )
					stack.Push( children[ i ] );
			}

			return result;
		}
	}
}
