/*
 * Builds DELETE queries on ExtendedParameterRefLinks in three ways: by alias primary keys, by
 * parameter with an optional group filter, or by parameter while keeping a listed set of link
 * guids. Each returns an unexecuted DeleteQueryBuilder for the caller to place in a batch.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	using System;
	using System.Collections.Generic;
	using SelroLia.DOCs.Data;
	using static SelroLia.DOCs.Data.ExtendedParameters;
	using static SelroLia.DOCs.Data.ExtendedParameters.Fields;
	using SelroLia.DOCs.Database;
	using SelroLia.DOCs.Database.ChangingData;
	using SelroLia.DOCs.Database.Select;
	using SelroLia.DOCs.Database.Terms;

	internal static class ParameterAliasesDeleteQueries
	{
		internal static DeleteQueryBuilder BuildDeleteAliasesQuery(
			ExtendedParameterAliasesGateway aliasesGateway,
			IEnumerable<int> aliasesToDeleteIds)
		{
			ArgumentsValidator.ThrowIfParameterAliasesGatewayIsNull(aliasesGateway);
			// Only null is rejected here; the batch builder returns before calling this with an
			// empty id set.
			ArgumentsValidator.ThrowIfCollectionIsNull(aliasesToDeleteIds, nameof(aliasesToDeleteIds));
			var query = DeleteQueryBuilder.Create(Tables.ExtendedParameterRefLinks, aliasesGateway.Database);
			query.Where.AddOneOfTerm(ExtendedParameterRefLinks.PK, aliasesToDeleteIds);
			return query;
		}

		internal static DeleteQueryBuilder BuildDeleteGroupsReferenceLinksQuery(
			DatabaseGateway database,
			ExtendedParameterInfo parameterInfo,
			IReadOnlyCollection<Guid> groupGuids,
			bool notForGroups)
		{
            ArgumentsValidator.ThrowIfDatabaseIsNull(database);
            ArgumentsValidator.ThrowIfParameterIsNull(parameterInfo);
			var query = DeleteQueryBuilder.Create(Tables.ExtendedParameterRefLinks, database);
			query.WithTerm(
				ExtendedParameterRefLinks.ParameterGuid,
				"=",
				query.EscapeGuid(parameterInfo.Key.Guid));
			
			// Null or empty groupGuids leaves only the parameter filter, so every link of the
			// parameter is deleted. Otherwise Not flips the group filter: notForGroups true with
			// {A} deletes the parameter's links in every group except A.
			if (groupGuids != null && groupGuids.Count > 0)
			{
				query.Where.AddOneOfTerm(ExtendedParameterRefLinks.GroupGuid, groupGuids).Not = notForGroups;
			}
			return query;
		}

		internal static DeleteQueryBuilder BuildDeleteReferenceLinksQuery(
			DatabaseGateway database,
			ExtendedParameterInfo parameterInfo,
			IReadOnlyCollection<Guid> linkedReferencesGuids)
		{
            ArgumentsValidator.ThrowIfDatabaseIsNull(database);
            ArgumentsValidator.ThrowIfParameterIsNull(parameterInfo);
			// An empty list throws. Otherwise the parameter's links whose Guid is not in the list
			// are deleted, so only the listed links remain.
			ArgumentsValidator.ThrowIfCollectionIsNullOrEmpty(linkedReferencesGuids, nameof(linkedReferencesGuids));
			var query = DeleteQueryBuilder.Create(Tables.ExtendedParameterRefLinks, database);
			query.WithTerm(
				ExtendedParameterRefLinks.ParameterGuid,
				"=",
				query.EscapeGuid(parameterInfo.Key.Guid))
				.WithNotOneOfTerm(
					ExtendedParameterRefLinks.Guid,
					linkedReferencesGuids,
					LogicalOperatorType.And);
			return query;
		}
	}
}
