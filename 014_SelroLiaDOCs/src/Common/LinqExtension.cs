/*
 * Splits a sequence into consecutive batches of a given size, and wraps a single value as a
 * sequence or array that is empty when the value is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.Common
{
	public static class LinqExtension
	{
		/// <summary>
		/// A collection of at most batchSize items comes back as itself, and an empty one yields no
		/// batches. Otherwise the batches share one enumerator, so 5 items in batches of 2 give
		/// [1,2], [3,4], [5] only when each batch is fully read before the next is requested.
		/// </summary>
		public static IEnumerable<IEnumerable<T>> Batch<T>( this IEnumerable<T> source, int batchSize )
		{
			if( source is ICollection<T> collection && collection.Count <= batchSize )
			{
				if( collection.Count > 0 )
					yield return source;

				yield break;
			}

			using( IEnumerator<T> enumerator = source.GetEnumerator() )
			{
				while( enumerator.MoveNext() )
					yield return YieldBatchElements( enumerator, batchSize - 1 );
			}
		}

		/// <summary>
		/// batchSize here counts the items after Current, which is why the caller passes one less.
		/// </summary>
		private static IEnumerable<T> YieldBatchElements<T>( IEnumerator<T> source, int batchSize )
		{
			yield return source.Current;

			for( int i = 0; i < batchSize && source.MoveNext(); i++ )
				yield return source.Current;
		}

		public static IEnumerable<TSource> AsEnumerable<TSource>( TSource source )
		{
			if( source == null )
				return Enumerable.Empty<TSource>();

			return new TSource[] { source };
		}

		public static TSource[] AsArray<TSource>( this TSource source )
		{
			if( source == null )
				return Array.Empty<TSource>();

			return new TSource[] { source };
		}
	}
}
