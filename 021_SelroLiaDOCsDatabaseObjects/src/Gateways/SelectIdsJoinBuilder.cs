/*
 * Extends a select query with three inner joins that hang off a ref-links row, reached under
 * queryAlias: extended parameters, parameter groups and classes. Each join matches the joined
 * table's Guid against a Guid column of that row. AddGetIdsJoin applies the three in that order.
 * Before each join, addJoinPks is passed to AddFieldIf together with the joined alias and primary
 * key.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	using System;
	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Data;
	using static SelroLia.DOCs.Data.ExtendedParameters;
	using static SelroLia.DOCs.Data.ExtendedParameters.Fields;
	using ExtendedParameters = SelroLia.DOCs.Data.ExtendedParameters.Fields.ExtendedParameters;
	using Fields = SelroLia.DOCs.DatabaseObjects.Fields;
	using SelroLia.DOCs.Data.Search;
	using SelroLia.DOCs.Database;
	using SelroLia.DOCs.Database.Select;
	using Cache;

	internal static class SelectIdsJoinBuilder
	{
		/// <summary>
		/// The default alias under which the caller's query must already expose the ref-links
		/// table; the other three constants name the joined tables.
		/// </summary>
		internal const string AliasExtParameterRefLinks = "extParRefLinks";
		internal const string AliasExtParametersJoin = "extParams";
		internal const string AliasParameterGroupJoin = "parGroups";
		internal const string AliasGroupClassesJoin = "groupClasses";

		internal static void AddGetIdsJoin(
			SelectQueryBuilder query,
			string queryAlias = AliasExtParameterRefLinks,
			bool addJoinPks = true)
		{
			// The private helpers do no null check of their own and rely on this one running
			// first.
			ArgumentsValidator.ThrowIfQueryIsNull(query);

			// All joins are inner, so a ref-links row with no matching parameter, group or class
			// drops out of the result.
			AddExtendedParameterJoin(query, queryAlias, addJoinPks);
			AddParameterGroupsJoin(query, queryAlias, addJoinPks);
			AddGroupClassesJoin(query, queryAlias, addJoinPks);
		}

		private static void AddExtendedParameterJoin(
			SelectQueryBuilder query,
			string queryAlias = AliasExtParameterRefLinks,
			bool addJoinPks = true)
		{
			// The key field added here is the extended-parameter key under the parameter alias;
			// the builder result is never used.
			var joinBuilder = query.AddFieldIf(addJoinPks, AliasExtParametersJoin, ExtendedParameters.PK)
				.AddJoin(
					Tables.ExtendedParameters,
					AliasExtParametersJoin,
					JoinType.Inner)
				.On.AddTerm(
					query.Field<ExtendedParameters>(AliasExtParametersJoin, ExtendedParameters.Guid),
					OperationType.Equal,
					query.Field<ExtendedParameterRefLinks>(queryAlias, ExtendedParameterRefLinks.ParameterGuid));
		}

		internal static void AddParameterGroupsJoin(
			SelectQueryBuilder query,
			string queryAlias = AliasExtParameterRefLinks,
			bool addJoinPks = true)
		{
			ArgumentsValidator.ThrowIfQueryIsNull(query);
			// Callers can use this alone to get only the group join; the joined alias is always
			// AliasParameterGroupJoin whatever queryAlias is.
			var joinBuilder = query.AddFieldIf(addJoinPks, AliasParameterGroupJoin, Fields.ParameterGroups.PK)
				.AddJoin(
					SystemTables.ParameterGroups,
					AliasParameterGroupJoin,
					JoinType.Inner)
				.On.AddTerm(
					query.Field<Fields.ParameterGroups>(AliasParameterGroupJoin, Fields.ParameterGroups.Guid),
					OperationType.Equal,
					query.Field<ExtendedParameterRefLinks>(queryAlias, ExtendedParameterRefLinks.GroupGuid));
		}

		private static void AddGroupClassesJoin(
			SelectQueryBuilder query,
			string queryAlias = AliasExtParameterRefLinks,
			bool addJoinPks = true)
		{
			// Classes are matched on the ref-links ClassGuid column, not through the group joined
			// earlier, so this join does not depend on that one.
			query.AddFieldIf(addJoinPks, AliasGroupClassesJoin, Fields.Classes.PK).AddJoin(
				SystemTables.Classes,
				AliasGroupClassesJoin, JoinType.Inner)
				.On.AddTerm(
					query.Field<Fields.Classes>(AliasGroupClassesJoin, Fields.Classes.Guid),
					OperationType.Equal,
					query.Field<ExtendedParameterRefLinks>(queryAlias, ExtendedParameterRefLinks.ClassGuid));
		}
	}
}
