/*
 * Builds select queries over the parameter reference-link table, always aliased "extParRefLinks",
 * which ParametersAliasesReader runs and parses. The full-row query pairs every link column with a
 * join. The primary-key query narrows to links that carry a non-empty alias. The id template
 * selects no columns, so callers add the ones they need.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using Tables = SelroLia.DOCs.Data.ExtendedParameters.Tables;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	using Fields = SelroLia.DOCs.Data.ExtendedParameters.Fields.ExtendedParameterRefLinks;
	internal static class ParameterAliasesSelectQueries
	{
		internal static SelectQueryBuilder BuildSelectParameterAliasesQuery(DatabaseGateway database, IEnumerable<Guid> parameterGuids = null)
		{
			var query = SelectQueryBuilder.Create(Tables.ExtendedParameterRefLinks, "extParRefLinks", database);

			// Columns are added in enum order, ahead of the join's columns. ReadParametersAlias
			// reads them by the enum's integer values and then reads three more ids right after
			// Comment, so this order must hold.
			AddReferenceLinkFields(query);
			SelectIdsJoinBuilder.AddGetIdsJoin(query, "extParRefLinks", true);
			
			// Without guids no filter is added, so every link row is returned;
			// ReadParametersAliasesTable relies on this by passing none.
			if (!parameterGuids.IsNullOrEmpty())
				query.WithOneOfTerm(query.Field("extParRefLinks", Fields.ParameterGuid), parameterGuids);

			return query;
		}

		internal static SelectQueryBuilder BuildSelectParameterAliasesPkQuery(
			DatabaseGateway database,
			Guid parameterGuid,
			Guid? groupGuid = null,
			Guid? classGuid = null
		)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(database);
			ArgumentsValidator.ThrowIfParameterGuidIsEmtpy(parameterGuid);

			var query = SelectQueryBuilder.Create(Tables.ExtendedParameterRefLinks, "extParRefLinks", database)
				.AddField(Fields.PK);

			// Only links whose alias differs from the empty string match. The group and class
			// values are wrapped in a Func so groupGuid.Value and classGuid.Value are not read at
			// the call site, where a missing value would throw.
			query
				.WithTerm(Fields.ParameterGuid, OperationType.Equal, ValuesToEscapedConverter.EscapeGuid(query, parameterGuid))
				.WithTerm(Fields.Alias, OperationType.NotEqual, ValuesToEscapedConverter.EscapeString(query, string.Empty))
				.WithTermIf(groupGuid.HasValue, Fields.GroupGuid, OperationType.Equal, new Func<EscapedValue>(() =>
				{
					return ValuesToEscapedConverter.EscapeGuid(query, groupGuid.Value);
				}))
				.WithTermIf(classGuid.HasValue, Fields.ClassGuid, OperationType.Equal, new Func<EscapedValue>(() =>
				{
					return ValuesToEscapedConverter.EscapeGuid(query, classGuid.Value);
				}));

			return query;
		}

		/// <summary>
		/// Returns the filters and the parameter-groups join but no selected columns.
		/// ReadParameterReferencesIds adds PK, and ReadParameterReferenceLinkIds adds Guid then PK
		/// and passes false for addJoinPk.
		/// </summary>
		internal static SelectQueryBuilder BuildSelectReferencesIdLinkQueryTemplate(
			DatabaseGateway database,
			Guid parameterGuid,
			Guid? groupGuid = null,
			Guid? classGuid = null,
			bool addJoinPk = true
		)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(database);
			ArgumentsValidator.ThrowIfParameterGuidIsEmtpy(parameterGuid);

			var query = SelectQueryBuilder.Create(Tables.ExtendedParameterRefLinks, "extParRefLinks", database);
			SelectIdsJoinBuilder.AddParameterGroupsJoin(query, "extParRefLinks", addJoinPk);

			query
				.WithTerm(Fields.ParameterGuid, OperationType.Equal, ValuesToEscapedConverter.EscapeGuid(query, parameterGuid))
				.WithTermIf(groupGuid.HasValue, Fields.GroupGuid, OperationType.Equal, new Func<EscapedValue>(() =>
				{
					return ValuesToEscapedConverter.EscapeGuid(query, groupGuid.Value);
				}))
				.WithTermIf(classGuid.HasValue, Fields.ClassGuid, OperationType.Equal, new Func<EscapedValue>(() =>
				{
					return ValuesToEscapedConverter.EscapeGuid(query, classGuid.Value);
				}));

			return query;
		}

		private static void AddReferenceLinkFields(SelectQueryBuilder query)
		{
			foreach (var field in AdvancedEnumsExtensions.EnumHelper<Fields>.AllValues)
				query.AddField("extParRefLinks", field);
		}
	}
}
