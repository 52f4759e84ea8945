/*
 * Builds delimited text from collections by wrapping each item in a prefix and brackets; one
 * variant first passes each item through PrepareStringSQL. Null-or-empty checks are also provided
 * for collections, read-only collections and lookups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.Common
{
	public static class ICollectionExtensions
	{
		/// <summary>
		/// Each item is wrapped as prefix + leftBracket + item + rightBracket and joined with
		/// separator. For example, {1, 2} gives 1,2 and, with brackets '[' and ']', [1],[2]. OfType
		/// drops null items.
		/// </summary>
		public static string JoinCollection( this ICollection collection, string prefix = "", string separator = ",", string leftBracket = "", string rightBracket = "" )
		{
			return string.Join( separator, collection.OfType<object>().Select( item => prefix + leftBracket + item + rightBracket ) );
		}

		/// <summary>
		/// Each non-null item is turned into text and passed through PrepareStringSQL before being
		/// wrapped; null items are dropped by OfType.
		/// </summary>
		public static string JoinCollectionWithPrepareSQL( this ICollection collection, string prefix = "", string separator = ",", string leftBracket = "", string rightBracket = "" )
		{
			var listWithPrepare = collection.OfType<object>()
				.Select( item => ( item?.ToString() ?? string.Empty ).PrepareStringSQL() );
			return string.Join( separator, listWithPrepare.Select( item => prefix + leftBracket + item + rightBracket ) );
		}

		/// <summary>
		/// For a List, which is both an ICollection and an IList&lt;T&gt;: the same text as the
		/// IList&lt;T&gt; form.
		/// </summary>
		public static string JoinCollection<T>( this List<T> collection, string prefix = "", string separator = ",", string leftBracket = "", string rightBracket = "" )
		{
			// The cast sends the call to the IList<T> overload, since a List matches both the
			// ICollection and IList<T> forms.
			return JoinCollection( (IList<T>) collection, prefix, separator, leftBracket, rightBracket );
		}

		public static string JoinCollection<T>( this IList<T> collection, string prefix = "", string separator = ",", string leftBracket = "", string rightBracket = "" )
		{
			// OfType<object> skips null items, so a list of three items with one null joins only
			// two.
			return string.Join( separator, collection.OfType<object>().Select( item => prefix + leftBracket + item + rightBracket ) );
		}

		public static string JoinCollection<T>( this ICollection<T> collection, Func<T, string> convertToStringFn, string prefix = "", string separator = ",", string leftBracket = "", string rightBracket = "" )
		{
			// OfType<T> drops null items, so convertToStringFn is never called with null for
			// reference types.
			return string.Join( separator, collection.OfType<T>().Select( item => prefix + leftBracket + convertToStringFn( item ) + rightBracket ) );
		}

		/// <summary>
		/// A null collection counts as empty, so callers need no separate null check.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static bool IsNullOrEmpty<T>( this ICollection<T> collection )
		{
			return collection == null || collection.Count == 0;
		}

		/// <summary>
		/// It has its own name because a type implementing both ICollection&lt;T&gt; and
		/// IReadOnlyCollection&lt;T&gt;, such as List&lt;T&gt;, would make a same-named overload
		/// ambiguous.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static bool IsNullOrEmptyReadOnlyCollection<T>( this IReadOnlyCollection<T> collection )
		{
			return collection == null || collection.Count == 0;
		}

		/// <summary>
		/// For a lookup, Count is the number of keys, not the number of elements.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public static bool IsNullOrEmpty<TKey, TElement>( this ILookup<TKey, TElement> lookup )
		{
			return lookup == null || lookup.Count == 0;
		}
	}
}
