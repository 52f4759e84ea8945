/*
 * Builds search-service queries from a search term. The target field is either the fixed
 * "attachment.content" path or a parameter's GUID text. The search text type is chosen from the
 * term's full-text operation.
 */
using System;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Searching.SearchQueries;

namespace SelroLia.DOCs.FullTextSearch.Domain.Services.Searching
{
	public class SearchQueryFactory : ISearchQueryFactory
	{
		public SearchQuery CreateFileContentSearchQuery( SearchTerm searchTerm )
		{
			return new SearchQuery( "attachment.content", CreateSearchText( searchTerm ) );
		}

		public SearchQuery CreateSearchQueryByParameter( ParameterInfo parameter, SearchTerm searchTerm )
		{
			return new SearchQuery( GetParameterId( parameter ), CreateSearchText( searchTerm ) );
		}

		private SearchText CreateSearchText( SearchTerm searchTerm )
		{
			string searchValue = GetSearchValue( searchTerm );

			// Each of the four full-text operations maps to its own search-text kind. Any other
			// operation throws, so only full-text terms may reach this factory.
			switch ( searchTerm.Operation )
			{
				case OperationType.FullTextSearchMatch:
					return new ExtendedSyntaxSearchText( searchValue );

				case OperationType.FullTextSearchByExactPhrase:
					return new ExactPhraseSearchText( searchValue );

				case OperationType.FullTextSearchByPhrase:
					return new PhraseSearchText( searchValue );

				case OperationType.FullTextSearchByWord:
					return new WordSearchText( searchValue );

				default:
					throw new InvalidOperationException();
			}
		}

		private static string GetParameterId( ParameterInfo parameter )
		{
			// Parameters are addressed in the index by their key's GUID string, not by their
			// numeric id.
			return parameter.Key.Guid.ToString();
		}

		private static string GetSearchValue( SearchTerm searchTerm )
		{
			// The Second operand must be a ValueOperand. A null value gives a null search string
			// rather than an exception here.
			return ((ValueOperand)searchTerm.Second).Value?.GetString();
		}
	}
}
