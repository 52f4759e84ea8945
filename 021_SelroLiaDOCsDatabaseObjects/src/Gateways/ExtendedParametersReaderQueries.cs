/*
 * Builds the select queries that ExtendedParametersReader runs against the extended-parameters
 * table. Every builder starts from a base query that selects all ExtendedParameters fields under
 * the extPars alias. The group overloads add a recursive CTE that collects EntityId values from
 * the reference-link table for the requested parameter groups, then inner-join it to the base
 * query on GlobalId. The single-parameter builders add an equality term on PK or on the escaped
 * GlobalId.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using static SelroLia.DOCs.Data.ExtendedParameters.Fields;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using Tables = SelroLia.DOCs.Data.ExtendedParameters.Tables;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    internal static class ExtendedParametersReaderQueries
    {
        private const String _aliasExtParameters = "extPars";
        private const String _aliasExtParametersRefs = "extParRefs";
        private const String _aliasGetGroupsParameters = "getGroupsParameters";

        internal static SelectQueryBuilder BuildSelectGroupParametersQuery(DatabaseGateway database)
        {
            ArgumentsValidator.ThrowIfDatabaseIsNull(database);

            var selectParameter = SelectQueryBuilder.Create<Tables>(Tables.ExtendedParameters, _aliasExtParameters, database);
            AddParameterFields(selectParameter);
            return selectParameter;
        }

        internal static SelectQueryBuilder BuildSelectGroupParametersQuery(DatabaseGateway database, IEnumerable<Int32> groups)
        {
            ArgumentsValidator.ThrowIfDatabaseIsNull(database);

            var query = BuildSelectGroupParametersQuery(database);

            // A null or empty group list returns the unfiltered base query, so every extended
            // parameter is selected.
            if (groups.IsNullOrEmpty())
            {
                return query;
            }

            AddCteGetGroupsParameters(query, groups);

            var cteAlias = query.Table(_aliasGetGroupsParameters, true);

            var referencedQuery = SelectQueryBuilder.Create(cteAlias, database).Distinct().AddField(_aliasExtParameters, Fields.ExtendedParameters.PK);

            // The ON term uses the alias read back from join.Alias rather than the string passed
            // here.
            var join = query.AddJoin(cteAlias, "%%AutoAlias%%", JoinType.Inner, true);
            var joinAlias = join.Alias;
            join.On.AddTerm(joinAlias, Fields.ExtendedParameterRefLinks.EntityId, OperationType.Equal, _aliasExtParameters, Fields.ExtendedParameters.GlobalId);

            return query;
        }

        /// <summary>
        /// A single group is wrapped in a one-element array, so one group and many groups produce
        /// the same CTE-and-join query shape.
        /// </summary>
        internal static SelectQueryBuilder BuildSelectGroupParametersQuery(DatabaseGateway database, Int32 groupId)
        {
            return BuildSelectGroupParametersQuery(database, new[] { groupId });
        }

        internal static SelectQueryBuilder BuildGetNotCachedParameterQuery(DatabaseGateway database, Int32 parameterId)
        {
            ArgumentsValidator.ThrowIfDatabaseIsNull(database);
            // A zero id throws here, although the reader's callers already return null for zero
            // before building the query.
            ArgumentsValidator.ThrowIfParameterIdIsZero(parameterId);

            var selectParameter = BuildSelectGroupParametersQuery(database)
                .WithTerm(Fields.ExtendedParameters.PK, OperationType.Equal, parameterId);
            
            return selectParameter;
        }

        internal static SelectQueryBuilder BuildGetNotCachedParameterQuery(DatabaseGateway database, Guid parameterGuid)
        {
            ArgumentsValidator.ThrowIfDatabaseIsNull(database);
            ArgumentsValidator.ThrowIfParameterGuidIsEmtpy(parameterGuid);

            var selectParameter = BuildSelectGroupParametersQuery(database);
            
            // The Guid goes through Escape before it becomes a term, while the integer PK at 581
            // is passed as it is.
            return selectParameter.WithTerm(Fields.ExtendedParameters.GlobalId, OperationType.Equal, selectParameter.Escape(parameterGuid));
        }

        private static void AddCteGetGroupsParameters(SelectQueryBuilder mainQuery, IEnumerable<Int32> groups)
        {
            var cteQuery = new CTEQueryBuilder(mainQuery.Table(_aliasGetGroupsParameters, true), mainQuery)
                .AddField(Fields.ExtendedParameterRefLinks.EntityId);

            var unionSelect = cteQuery
                .RecursiveUnion
                .AddSelect(Tables.ExtendedParameterRefLinks, _aliasExtParametersRefs)
                .Distinct()
                .AddField(_aliasExtParametersRefs, Fields.ExtendedParameterRefLinks.EntityId);

            if (!groups.IsNullOrEmpty())
            {
                // The join to parameter groups lets the union member be filtered by group PK being
                // one of groups.
                SelectIdsJoinBuilder.AddParameterGroupsJoin(unionSelect, _aliasExtParametersRefs, false);

                unionSelect.WithOneOfTerm(
                    unionSelect.Field("parGroups", Fields.ParameterGroups.PK),
                    groups);
            }

            // Assigning RecursiveQuery attaches the CTE to the main query, so the table under the
            // getGroupsParameters alias joined in the group overload is defined.
            mainQuery.RecursiveQuery = cteQuery;
        }

        private static void AddParameterFields(SelectQueryBuilder query)
        {
            // The reader gets each column by casting a Fields.ExtendedParameters value to an
            // ordinal, so fields are added in enum order to keep select-list positions matching
            // those ordinals.
            foreach (var value in AdvancedEnumsExtensions.EnumHelper<Fields.ExtendedParameters>.AllValues)
            {
                query.AddField(_aliasExtParameters, value);
            }
        }
    }
}
