using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SelroLia.DOCs.Common
{
	public static class ListExensions
	{
		/// <summary>
		/// Получить или создать список из коллекции.
		/// Creates list from collection, if collection is not a list or creates copy of list.
		/// Do not sort created copy of list, that preserves the properties of this collection.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static List<T> IListToList<T>( this IList<T> collection )
		{
			return collection.ICollectionToList();
		}
		public static List<T> ICollectionToList<T>( this ICollection<T> collection )
		{
			if( collection == null )
				throw new ArgumentNullException( nameof( collection ) );

			return collection as List<T> ?? collection.ToList();
		}

		public static List<T> IReadOnlyCollectionToList<T>( this IReadOnlyCollection<T> collection )
		{
			if( collection == null )
				throw new ArgumentNullException( nameof( collection ) );

			return collection as List<T> ?? collection.ToList();
		}

		public static PageEnumerable<T> SplitBy<T>( this IList<T> collection, int pageSize )
		{
			return ( (ICollection<T>)collection ).SplitBy( pageSize );
		}

		/// <summary>
		/// pageSize must be positive. Pages are built lazily while enumerating, not here.
		/// </summary>
		public static PageEnumerable<T> SplitBy<T>( this ICollection<T> collection, int pageSize )
		{
			if( collection == null )
				throw new ArgumentNullException( nameof( collection ) );

			if( pageSize <= 0 )
				throw new ArgumentOutOfRangeException( nameof( pageSize ), "Page size must be greater than 0" );

			return new PageEnumerable<T>( collection, pageSize );
		}

		public static IList<T> GetRange<T>( this IList<T> collection, int index, int count )
		{
			return ( (ICollection<T>)collection ).GetRange( index, count );
		}

		/// <summary>
		/// Requires index + count &lt;= Count. For example, with Count 10, index 8 and count 3,
		/// this throws. Lists and arrays are copied directly; other collections go through
		/// Skip/Take.
		/// </summary>
		public static IList<T> GetRange<T>( this ICollection<T> collection, int index, int count )
		{
			if( collection == null )
				throw new ArgumentNullException( nameof( collection ) );

			if( collection.Count < index + count )
				throw new ArgumentException( string.Format( "Invalid range. Collection size = {0}; Required position: {1}; Required count: {2}", collection.Count, index, count ) );

			if( collection is List<T> list )
				return list.GetRange( index, count );

			if( collection is Array array )
			{
				var copy = new T[count];
				Array.Copy( array, index, copy, 0, count );
				return copy;
			}
			// don't bother for other cases. Slow.
			var output = new List<T>( count );
			output.AddRange( collection.Skip( index ).Take( count ) );
			return output;
		}

		/// <summary>
		/// Содержит ли список строк символьную строку
		//  из списка сравниваемых строк.
		/// </summary>
		public static bool ContainsStringFrom( this List<string> stringsList, List<string> comparedStrings, StringComparison comparison = StringComparison.Ordinal )
		{
			if( stringsList == null )
				throw new ArgumentNullException( nameof( stringsList ) );

			if( comparedStrings == null )
				throw new ArgumentNullException( nameof( comparedStrings ) );

			foreach( string srcString in stringsList )
			{
				if( comparedStrings.FindIndex( comparedString => string.Equals( comparedString, srcString, comparison ) ) >= 0 )
					return true;
			}
			return false;
		}

		/// <summary>
		/// Get list array (T[]).
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static T[] GetListArray<T>( this List<T> list )
		{
			ListUnion listAsArray = default;
			listAsArray.List = list;

			return (T[])listAsArray.ListAccessor.Item1;
		}

		/// <summary>
		/// Удаляет из списка элементы удовлетворяющие условию.
		/// </summary>
		public static List<T> RemoveByCondition<T>( this List<T> list, Func<T, bool> condition )
		{
			// Walks backward so that RemoveAt does not shift elements not yet visited.
			for( int i = list.Count - 1; i >= 0; i-- )
			{
				if( condition( list[i] ) )
					list.RemoveAt( i );
			}

			return list;
		}

		/// <summary>
		/// Ensures that the capacity of the list is at least the specified <paramref name="minCapacity"/> value.
		/// </summary>
		public static void EnsureCapacity<T>( this List<T> list, int minCapacity )
		{
			if( minCapacity < 0 )
				throw new ArgumentOutOfRangeException( nameof( minCapacity ) );

			if( list.Capacity >= minCapacity )
				return;

			// Doubles the capacity: 4 becomes 8, and if minCapacity is 20 it becomes 20. A
			// capacity of 0 doubles to 0, so minCapacity is used.
			int newCapacity = list.Capacity << 1;

			// A doubling past int.MaxValue turns negative; as uint it exceeds the limit and is
			// clamped.
			if( (uint)newCapacity > 0x7FFFFFFFu )
				newCapacity = 0x7FFFFFFF;

			if( newCapacity < minCapacity )
				newCapacity = minCapacity;

			list.Capacity = newCapacity;
		}

		/// <summary>
		/// Находит объект по предикату и заменяет его, если объект не найден, то добавляет новый объект в конец.
		/// </summary>
		public static T AddOrReplace<T>( this IList<T> list, Predicate<T> predicate, T newObj )
		{
			if( predicate == null )
				throw new ArgumentNullException( nameof( predicate ) );

			var index = list.IndexOf( predicate );

			if( index != -1 )
			{
				list.RemoveAt( index );
				list.Insert( index, newObj );
			}
			else
				list.Add( newObj );

			return newObj;
		}

		/// <summary>
		/// Поиск индекса элемента в списке.
		/// </summary>
		/// <returns>Индекс элемента.</returns>
		/// <param name="list">Список объектов, в котором находится найденный объект.</param>
		/// <param name="predicate">Предикат для поиска объекта.</param>
		/// <typeparam name="T">Type of the given list.</typeparam>
		public static int IndexOf<T>( this IList<T> list, Predicate<T> predicate )
		{
			if( predicate == null )
				throw new ArgumentNullException( nameof( predicate ) );

			for( int i = 0; i < list.Count; i++ )
			{
				if( predicate( list[i] ) )
					return i;
			}

			return -1;
		}

		[StructLayout( LayoutKind.Explicit )]
		private struct ListUnion
		{
			[FieldOffset( 0 )]
			public object List;
			[FieldOffset( 0 )]
			public Tuple<object> ListAccessor;
		}
	}
}
