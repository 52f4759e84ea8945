/*
 * Turns a full-text search term into an ordinary "Id is one of" term that the regular search can
 * run. Convert rejects the call when full-text searching is disabled. For field searches it then
 * checks that the parameter exists and allows full-text search. It queries the search service
 * either over file content or over one parameter, and narrows the hits to actual object versions.
 * Field searches load the parameter group once through a per-call cache field, which Convert
 * resets first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers.FullTextSearching;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Objects;
using SelroLia.DOCs.FullTextSearch.Domain.Services.Objects;
using SelroLia.DOCs.ServerResources.Strings;
using Strings = SelroLia.DOCs.ServerResources.Strings;
using ObjectVersion = SelroLia.DOCs.FullTextSearch.Domain.Models.Objects.ObjectVersion;

namespace SelroLia.DOCs.FullTextSearch.Domain.Services.Searching
{
	internal class FullTextSearchTermConverter:IFullTextSearchTermConverter
	{
		private readonly IFullTextSearchService _searchService;
		private readonly IParameterGroupRepository _parameterGroupRepository;
		private readonly IActualObjectVersionFilter _objectVersionFilter;
		private readonly ISearchQueryFactory _searchQueryFactory;
		private readonly bool _fullTextSearchingEnabled;

		/// <summary>
		/// Holds the group loaded for the current Convert call, so Validate and
		/// SearchInParameterGroup share one repository lookup.
		/// </summary>
		private ParameterGroup _cachedParameterGroup;

		public FullTextSearchTermConverter( IFullTextSearchService searchService, IParameterGroupRepository parameterGroupRepository, IActualObjectVersionFilter objectVersionFilter, ISearchQueryFactory searchQueryFactory, bool fullTextSearchingEnabled )
		{
			_searchService           = searchService;
			_parameterGroupRepository = parameterGroupRepository;
			_objectVersionFilter     = objectVersionFilter;
			_searchQueryFactory      = searchQueryFactory;
			_fullTextSearchingEnabled = fullTextSearchingEnabled;
		}

		public SearchTerm Convert( SearchTerm searchTerm )
		{
			if ( !_fullTextSearchingEnabled )
			{
				throw new InvalidOperationException( Strings.Texts.FullTextSearchIsDisabled );
			}

			// GetParameterGroup returns the cached group whatever id it is given, so without this
			// reset a second call would reuse the previous term's group.
			ClearCache();

			// Only field searches are checked, because file-content searches have no parameter to
			// look up.
			Validate( searchTerm );

			IReadOnlyCollection<ObjectVersion> objects         = SearchObjects( searchTerm );
			ICollection<ObjectVersion>         actualObjectVersions = Filter( objects, searchTerm );
			return CreateIsOneOfSearchTerm( searchTerm, actualObjectVersions );
		}

		private void ClearCache()
		{
			_cachedParameterGroup = null;
		}

		private ICollection<ObjectVersion> Filter( IReadOnlyCollection<ObjectVersion> objects, SearchTerm searchTerm )
		{
			var  searchField  = GetSearchField( searchTerm );
			// Reads the group straight from the repository rather than the cache, because
			// file-content searches never fill the cache.
			ParameterGroup parameterGroup = _parameterGroupRepository.GetById( searchField.PathToParameter.Last() );
			var  context      = new ActualObjectVersionFilterContext( parameterGroup, searchField.SearchTarget );
			return _objectVersionFilter.Apply( objects, context );
		}

		private IReadOnlyCollection<ObjectVersion> SearchObjects( SearchTerm searchTerm )
		{
			return IsSearchingInFileContent( searchTerm ) ? SearchInFileContent( searchTerm ) : SearchInParameterGroup( searchTerm );
		}

		private void Validate( SearchTerm searchTerm )
		{
			if ( !IsSearchingInFileContent( searchTerm ) )
			{
				SearchField searchField = GetSearchField( searchTerm );
				Validate( searchField );
			}
		}

		private void Validate( SearchField searchField )
		{
			// Matches on the parameter key's numeric Id against the field's ParameterId, taking
			// the group from the last element of the path.
			ParameterInfo parameter = GetParameterGroup( searchField.PathToParameter.Last() )
			  .Parameters
			  .FirstOrDefault( t => t.Key.Id == searchField.ParameterId );

			if ( parameter == null )
			{
				throw new InvalidOperationException( string.Format( Strings.Texts.ParameterNotFound, searchField.ParameterId ) );
			}

			if ( !parameter.IsFullTextSearchEnabled )
			{
				throw new InvalidOperationException( string.Format( Strings.Texts.FullTextSearchIsDisabledForParameter, searchField.ParameterId ) );
			}
		}

		private ParameterGroup GetParameterGroup( int groupId )
		{
			// The groupId is used only on the first call after ClearCache; later calls return the
			// stored group unchanged.
			return _cachedParameterGroup ?? (_cachedParameterGroup = _parameterGroupRepository.GetById( groupId ));
		}

		private SearchTerm CreateIsOneOfSearchTerm( SearchTerm searchTerm, ICollection<ObjectVersion> objects )
		{
			// Repeated ids are collapsed, so hits (5,v1), (5,v2), (7,v1) become the value list [5,
			// 7] on the Id system field under the original path.
			return new SearchTerm
			       {
				       Operation = OperationType.IsOneOf,
				       First = new SearchField
				               {
					               SystemField = SystemFields.Id,
					               PathToParameter = GetSearchField( searchTerm ).PathToParameter
				               },
				       Second = new ValueListOperand
				                {
					                Values = DynamicData.Create( objects.Select( t => t.Id.Value )
					                 .Distinct()
					                 .ToList() )
				                }
			       };
		}

		private static bool IsSearchingInFileContent( SearchTerm searchTerm )
		{
			return GetSearchField( searchTerm ).SearchTarget == SearchTargets.FileContent;
		}

		private IReadOnlyCollection<ObjectVersion> SearchInFileContent( SearchTerm searchTerm )
		{
			return _searchService.SearchFiles( _searchQueryFactory.CreateFileContentSearchQuery( searchTerm ) );
		}

		private IReadOnlyCollection<ObjectVersion> SearchInParameterGroup( SearchTerm searchTerm )
		{
			SearchField    searchField    = GetSearchField( searchTerm );
			ParameterGroup parameterGroup = GetParameterGroup( searchField.PathToParameter.Last() );
			ParameterInfo  parameter      = parameterGroup.Parameters.Find( searchField.ParameterId );
			var            searchQuery    = _searchQueryFactory.CreateSearchQueryByParameter( parameter, searchTerm );

			return _searchService.SearchObjects( searchQuery, GetParameterGroupId( parameterGroup ) );
		}

		private static ParameterGroupId GetParameterGroupId( ParameterGroup parameterGroup )
		{
			return new ParameterGroupId( parameterGroup.Key.Guid );
		}

		private static SearchField GetSearchField( SearchTerm searchTerm )
		{
			// A direct cast, so a term whose First operand is not a SearchField throws
			// InvalidCastException.
			return (SearchField)searchTerm.First;
		}
	}
}
