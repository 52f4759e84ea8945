using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	/// <summary>
	/// Список условий поиска
	/// </summary>
	[TypeInfo(Language.EN, @"Search terms")]
	public class SearchTerms : SearchTermList<SearchTerm>
	{
		/// <summary>
		/// Creates a new instance of a <see cref="SearchTerms"/> class.
		/// </summary>
		public SearchTerms() { }
		
		/// <summary>
		/// Creates a new instance of a <see cref="SearchTerms"/> class.
		/// </summary>
		public SearchTerms(IEnumerable<SearchTerm> terms)
		{
			// Null input gives an empty list.
			Initialize(terms);
		}

		/// <summary>
		/// Creates a new instance of a <see cref="SearchTerms"/> class.
		/// </summary>
		public static SearchTerms CreateInstance(IEnumerable<SearchTerm> terms)
		{
			return new SearchTerms(terms);
		}

		/// <summary>
		/// Implicitly converts list of the <see cref="SearchTerm"/> to <see cref="SearchTerms"/> object
		/// </summary>
		/// <param name="searchTerms">The list of search terms.</param>
		public static implicit operator SearchTerms(List<SearchTerm> searchTerms)
		{
			// Because of this operator, a macro can pass a plain List or array wherever
			// SearchTerms is expected.
			return GetSearchTermList<SearchTerms>(searchTerms);
		}

		/// <summary>
		/// Implicitly converts array of the <see cref="SearchTerm"/> to <see cref="SearchTerms"/> object
		/// </summary>
		/// <param name="searchTerms">The array of search terms.</param>
		public static implicit operator SearchTerms(SearchTerm[] searchTerms)
		{
			return GetSearchTermList<SearchTerms>(searchTerms);
		}

		/// <summary>
		/// Explicitly converts <see cref="SearchTerms"/> object to single-dimensional array of <see cref="SearchTerm"/>
		/// </summary>
		/// <param name="searchTerms">The list of search terms.</param>
		public static explicit operator SearchTerm[](SearchTerms searchTerms)
		{
			// Copies the items, so changes to the resulting array do not affect the list.
			return searchTerms.ToArray();
		}

		/// <summary>
		/// Explicitly converts <see cref="SearchTerms"/> object to<see cref="List{SearchTerm}"/>
		/// </summary>
		/// <param name="searchTerms">The list of search terms.</param>
		public static explicit operator List<SearchTerm>(SearchTerms searchTerms)
		{
			return searchTerms.ToList();
		}
	}
}
