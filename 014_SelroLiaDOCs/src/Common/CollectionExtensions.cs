/*
 * Sorts a sequence by several properties chosen at run time. The properties come either as text
 * such as "Name desc, Age" or as SortDirection objects. The text overload splits the text into
 * name and direction pairs and passes them to the array overload. That overload copies the items
 * into a list typed by the first item's runtime type. It then builds and compiles one expression
 * lambda per key: OrderBy or OrderByDescending for the first key, and ThenBy or ThenByDescending
 * for each later key, each applied to the previous result. The generic Enumerable method
 * definitions are cached in static fields and closed over the element and key types at each step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace SelroLia.DOCs.Common
{
	public static class CollectionExtensions
	{
		public static IEnumerable<T> MultipleOrderBy<T>( this IEnumerable<T> source, string properties )
		{
			if( string.IsNullOrWhiteSpace( properties ) )
				return source;

			// Commas separate sort keys and empty entries are dropped, so "Name,,Age" gives two
			// keys and "," gives none.
			string[] sortingOrders = properties.Split( separatorsProperties, StringSplitOptions.RemoveEmptyEntries );

			if( sortingOrders.Length == 0 )
				return source;

			List<SortDirection> sortDirections = new List<SortDirection>();

			foreach( string sortingOrder in sortingOrders )
			{
				// Spaces separate the name from an optional direction, and repeated spaces are
				// dropped, so " Name  desc" gives Name and desc.
				string[] propertyDirections = sortingOrder.Split( separatorsPropertyDirections, StringSplitOptions.RemoveEmptyEntries );

				if( propertyDirections.Length == 0 )
					continue;

				// Only a second word equal to "desc", in any letter case, sorts descending. A
				// missing or different second word such as "asc" sorts ascending, and any further
				// words are ignored.
				sortDirections.Add( new SortDirection( propertyDirections[0], ( propertyDirections.Length > 1 ) && string.Equals( propertyDirections[1], "desc", StringComparison.OrdinalIgnoreCase ) ? ListSortDirection.Descending : ListSortDirection.Ascending ) );
			}

			return MultipleOrderBy( source, sortDirections.ToArray() );
		}

		public static Type GetGenericIEnumerableType<T>( object value )
		{
			// The result is closed over the runtime type of value, not over T, so a string value
			// gives IEnumerable<string>. A null value throws ArgumentNullException.
			return typeof( IEnumerable<> ).MakeGenericType( value?.GetType() ?? throw new ArgumentNullException( nameof( value ) ) );
		}

		public static IEnumerable<T> MultipleOrderBy<T>( this IEnumerable<T> source, params SortDirection[] properties )
		{
			if( source == null || properties == null || properties.Length == 0 )
				return source;

			// The first item fixes the element type used by all the reflection below. An empty
			// source or a null first item returns the source unsorted.
			var firstObject = source.FirstOrDefault();

			if( firstObject == null )
				return source;

			Type objectType = firstObject.GetType();

			Type objectTypeReal = objectType;
			// The list is built with the runtime element type so it matches the IEnumerable
			// parameter of the compiled first-key lambda.
			Type listType = typeof( List<> ).MakeGenericType( firstObject.GetType() );
			Type typeEnumerable = typeof( IEnumerable<> ).MakeGenericType( firstObject.GetType() );
			Type typeOrderedEnumerable = typeof( IOrderedEnumerable<> ).MakeGenericType( firstObject.GetType() );
			Type funcOrdered = typeof( Func<,> ).MakeGenericType( typeOrderedEnumerable, typeOrderedEnumerable );
			Type funcEnumerable = typeof( Func<,> ).MakeGenericType( typeEnumerable, typeOrderedEnumerable );
			// Holds the latest sort result as an object. After the first key, prevExprIsFirst
			// turns true, so each later key applies ThenBy to that result.
			object expression = default;
			bool prevExprIsFirst = default;
			var list = (IList)Activator.CreateInstance( listType );

			foreach( var item in source )
				list.Add( item );

			foreach( var propertyDirection in properties
			.Select( prop => new { PropertyInfo = objectTypeReal.GetProperty( prop.PropertyName ), prop.Direction } ) )
			{
				var paramExpr = Expression.Parameter( objectType, "o" );

				var prevProp = propertyDirection.PropertyInfo;

				var prevPropType = prevProp.PropertyType;

				bool ascending = propertyDirection.Direction == ListSortDirection.Ascending;

				if( prevExprIsFirst )
				{
					var prevExpr = Expression.Parameter( typeOrderedEnumerable, "prevExpr" );
					// Builds prevExpr => ThenBy(prevExpr, o => o.Prop), compiles it and invokes it
					// on the previous ordered result, so ties left by earlier keys are broken by
					// this key.
					expression = Expression.Lambda( funcOrdered, Expression.Call( ( ascending ? thenByMethod : thenByDescendingMethod ).MakeGenericMethod( objectType, prevPropType ), prevExpr, Expression.Lambda( typeof( Func<,> ).MakeGenericType( objectType, prevPropType ), Expression.MakeMemberAccess( paramExpr, prevProp ), paramExpr ) ), prevExpr ).Compile().DynamicInvoke( expression );
				}
				else
				{
					var prevExpr = Expression.Parameter( typeEnumerable, "prevExpr" );
					// For the first key, the lambda calls OrderBy or OrderByDescending and is
					// invoked on the copied list.
					expression = Expression.Lambda( funcEnumerable, Expression.Call( ( ascending ? orderByMethod : orderByDescendingMethod ).MakeGenericMethod( objectType, prevPropType ), prevExpr, Expression.Lambda( typeof( Func<,> ).MakeGenericType( objectType, prevPropType ), Expression.MakeMemberAccess( paramExpr, prevProp ), paramExpr ) ), prevExpr ).Compile().DynamicInvoke( list );
					prevExprIsFirst = true;
				}
			}

			if( expression == null )
				return source;

			var sortedList = new List<T>();
			var enumerate = expression as IEnumerable;

			if( enumerate == null )
				return source;

			// Enumerating the lazy ordered result runs the sort, and each item is cast back to T.
			// For example, keys "Name desc, Age" on (B,1), (A,2), (B,0) give (B,0), (B,1), (A,2).
			foreach( var item in enumerate )
				sortedList.Add( (T)item );

			return sortedList;
		}

		//Linq Method info with generics
		//https://stackoverflow.com/a/3299881
		//https://stackoverflow.com/a/10726274
		static MethodInfo MethodOf<T>( Expression<Func<T>> method ) => ( (MethodCallExpression)method.Body ).Method;
		static char[] separatorsProperties = new char[] { ',' };
		static char[] separatorsPropertyDirections = new char[] { ' ' };

		/// <summary>
		/// MethodOf reads the MethodInfo from the call in the lambda body without running it, so
		/// the null arguments are never passed. GetGenericMethodDefinition removes the object type
		/// arguments so MakeGenericMethod can close the method over the real types.
		/// </summary>
		static MethodInfo orderByMethod = MethodOf( () => Enumerable.OrderBy<object, object>( null, (Func<object, object>)null ) ).GetGenericMethodDefinition();

		static MethodInfo orderByDescendingMethod = MethodOf( () => Enumerable.OrderByDescending<object, object>( null, (Func<object, object>)null ) ).GetGenericMethodDefinition();

		static MethodInfo thenByMethod = MethodOf( () => Enumerable.ThenBy<object, object>( null, (Func<object, object>)null ) ).GetGenericMethodDefinition();

		static MethodInfo thenByDescendingMethod = MethodOf( () => Enumerable.ThenByDescending<object, object>( null, (Func<object, object>)null ) ).GetGenericMethodDefinition();
	}

	/// <summary>
	/// Holds one immutable pair of property name and direction. The name is only resolved when
	/// sorting.
	/// </summary>
	[DebuggerDisplay( "{PropertyName} {SortDirection}" )]
	public sealed class SortDirection
	{
		public string PropertyName { get; private set; }

		public ListSortDirection Direction { get; private set; }

		public SortDirection( string propertyName, ListSortDirection sortDirection = ListSortDirection.Ascending )
		{
			PropertyName = propertyName;
			Direction = sortDirection;
		}
	}
}
