using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.Common
{
	public static class IEnumerableExtensions
	{
		/// <summary>
		/// Returns true if the collection is null or empty (Count of elements == 0).
		/// </summary>
		public static bool IsNullOrEmpty( this IEnumerable collection )
		{
			if( collection == null )
				return true;

			if( collection is ICollection icollectionObj )
				return icollectionObj.Count == 0;

			// don't bother for other cases. Slow.
			var enumerator = collection.GetEnumerator();
			try
			{
				return !enumerator.MoveNext();
			}
			finally
			{
				( enumerator as IDisposable )?.Dispose();
			}
		}


		/// <summary>
		/// Returns true if the collection is not null and empty (Count of elements == 0).
		/// </summary>
		public static bool IsEmpty( this IEnumerable collection )
		{
			if( collection == null )
				throw new ArgumentNullException( nameof( collection ) );

			if( collection is ICollection icollectionObj )
				return icollectionObj.Count == 0;

			// don't bother for other cases. Slow.
			var enumerator = collection.GetEnumerator();
			try
			{
				return !enumerator.MoveNext();
			}
			finally
			{
				( enumerator as IDisposable )?.Dispose();
			}
		}

		/// <summary>
		/// Check that the number of elements of collection more than value checkCount.
		/// </summary>
		public static bool CountMoreThan<T>( this IEnumerable<T> enumerableCollection, int checkCount )
		{
			if( enumerableCollection == null )
				throw new ArgumentNullException( nameof( enumerableCollection ) );

			if( enumerableCollection is ICollection icollectionObj )
				return icollectionObj.Count > checkCount;

			// don't bother for other cases. Slow.
			return enumerableCollection.Take( checkCount + 1 ).Count() > checkCount;
		}

		/// <summary>
		/// Return first item of Enumerable IEnumerable (first location object (type IEnumerable).
		/// </summary>
		public static object FirstOrDefaultEnumerable( this IEnumerable collection )
		{
			if( collection == null )
				throw new ArgumentNullException( nameof( collection ) );

			var enumerator = collection.GetEnumerator();
			try
			{
				if( enumerator.MoveNext() )
					return enumerator.Current;
			}
			finally
			{
				( enumerator as IDisposable )?.Dispose();
			}

			return null;
		}

		/// <summary>
		/// Compares the elements of the two collections.
		/// </summary>
		/// <typeparam name="T">The type of the elements of the collection.</typeparam>
		/// <param name="comparer">The <see cref="IComparer{T}"/> to compare the values of the collection.</param>
		/// <returns><see langword="true"/> if objects in collection are same; otherwise, <see langword="false"/>.</returns>
		public static bool IdenticalItemsEqual<T>( this IEnumerable<T> source1, IEnumerable<T> source2, IComparer<T> comparer = null )
		{
			if( source1 == null && source2 == null )
				return true;

			if( source1 == null || source2 == null )
				return false;

			if( source1 is ICollection<T> collection1 && source2 is ICollection<T> collection2 )
			{
				if( collection1.Count != collection2.Count )
					return false;

				if( collection1.Count == 0 && collection2.Count == 0 )
					return true;
			}
			else if( !source1.Any() && !source2.Any() )
				return true;

			var sorted1 = source1.OrderBy( s => s, comparer ).ToList();
			var sorted2 = source2.OrderBy( c => c, comparer ).ToList();

			if( comparer == null )
				return Enumerable.SequenceEqual( sorted1, sorted2 );

			return sorted1.Count == sorted2.Count && sorted1.Zip( sorted2, ( a, b ) => comparer.Compare( a, b ) == 0 ).All( e => e );
		}

		/// <summary>
		/// Items are compared as objects with the default comparer, so they must implement
		/// IComparable, or sorting throws.
		/// </summary>
		public static bool IdenticalItemsEqual( this IEnumerable source1, IEnumerable source2 )
		{
			if( source1 == null && source2 == null )
				return true;

			if( source1 == null || source2 == null )
				return false;

			var objs1 = Enumerable.Cast<object>( source1 );
			var objs2 = Enumerable.Cast<object>( source2 );

			return objs1.IdenticalItemsEqual( objs2 );
		}

		/// <summary>
		/// Объединение коллекций.
		/// </summary>
		public static IEnumerable<T> Concat<T>( params IEnumerable<T>[] sequences )
		{
			return Enumerable.SelectMany( sequences, x => x );
		}

		/// <summary>
		/// Возвращает ёмкость, необходимую для формирования <see cref="List{T}"/> из переданной последовательности.
		/// </summary>
		public static int TakeCapacity<T>( this IEnumerable<T> source, int defaultCapacity = 4 )
		{
			if( source is IReadOnlyCollection<T> readOnlyCollection )
				return readOnlyCollection.Count;
			else if( source is ICollection<T> collection )
				return collection.Count;
			else if( source is ICollection icollectionObj )
				return icollectionObj.Count;

			// don't bother for other cases. Slow.
			return defaultCapacity;
		}

		/// <summary>
		/// The items' texts joined by the separator, as string.Join.
		/// </summary>
		public static string Join<T>( this IEnumerable<T> source, string separator )
		{
			return string.Join( separator, source );
		}
	}
}
