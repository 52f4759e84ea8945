/*
 * Holds the settable inputs for building a search query: main group, filter, root and main query
 * builders, key table and field, CTE name and hierarchy options.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	using System;

	using SelroLia.DOCs.Data;
	using SelroLia.DOCs.Data.Search;
	using SelroLia.DOCs.Database.Select;

	internal sealed class BuildSearchQueryArgs
	{
		public ParameterGroup MainGroup
		{ get; set; }

		/// <summary>
		/// Starts as true until a caller sets it.
		/// </summary>
		public bool UseHierarchyPrimaryKeys
		{ get; set; } = true;

		public LoadSettingsFilter Filter
		{ get; set; }

		public SelectQueryBuilder RootQuery
		{ get; set; }

		public SelectQueryBuilder MainQuery
		{ get; set; }

		public bool LinkSearchQuery
		{ get; set; }

		public string KeyTableName
		{ get; set; }

		public string KeyField
		{ get; set; }

		public string SearchQueryCteName
		{ get; set; }

		/// <summary>
		/// Starts as an empty string, unlike the other string properties, which stay null until
		/// set.
		/// </summary>
		public string HierarchyGroupAlias
		{ get; set; } = String.Empty;
	}
}
