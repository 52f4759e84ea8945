/*
 * Walks a search-term tree to find recursive search fields or terms of one item type. Groups are
 * searched depth-first through their items, skipping subqueries, and a term is judged by its
 * operands; a field counts only as a RecursiveSearchField whose type matches the requested set.
 */
using System.Linq;

using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Data.Search
{
	public static class RecursiveSearchExtensions
	{
		public static bool HasAnyRecursiveSearchField( this TermGroupItem item )
		{
			return HasAnyRecursiveSearchField( item, RecursiveSearchType.Any );
		}

		public static bool HasAnyRecursiveSearchField( this TermGroupItem item, RecursiveSearchType recursiveSearchTypes,
			bool? checkOnlyFirst = null )
		{
			// Nested items are checked without checkOnlyFirst, so inner terms always have both
			// operands examined.
			if ( item is TermGroup group && group.Items != null )
				return group.Items.Exists( x => !x.IsSubquery && HasAnyRecursiveSearchField( x, recursiveSearchTypes ) );

			if ( item is SearchTerm term )
			{
				// If the first operand is a matching search field true is returned at once;
				// otherwise the second operand is checked as well.
				if ( !checkOnlyFirst.HasValue || checkOnlyFirst.Value )
					if ( term.First is SearchField searchFieldFirst && searchFieldFirst.IsAnyOfRecursiveTypes( recursiveSearchTypes ) )
						return true;

				// Null checks both operands, true only First, false only Second.
				if ( !checkOnlyFirst.HasValue || !checkOnlyFirst.Value )
					if ( term.Second is SearchField searchFieldSecond )
						return searchFieldSecond.IsAnyOfRecursiveTypes( recursiveSearchTypes );
			}

			return false;
		}

		public static bool IsAnyOfRecursiveTypes( this SearchField searchField )
		{
			return searchField.IsAnyOfRecursiveTypes( RecursiveSearchType.Any );
		}

		public static bool HasAnySearchTermOfType( this TermGroupItem item, TermGroupItemType itemType )
		{
			// A group of another item type yields false at once, whatever its inner terms hold.
			if ( item is TermGroup group && group.ItemType == itemType && group.Items != null )
				return group.Items.Exists( x => !x.IsSubquery && HasAnySearchTermOfType( x, itemType ) );
			if ( item is SearchTerm term )
				return term.ItemType == itemType;
			return false;
		}

		public static bool IsAnyOfRecursiveTypes( this SearchField searchField, RecursiveSearchType recursiveSearchTypes )
		{
			return searchField is RecursiveSearchField recSearchField &&
				( recSearchField.RecursiveSearchType ).HasAnyFlag( recursiveSearchTypes );
		}
	}
}
