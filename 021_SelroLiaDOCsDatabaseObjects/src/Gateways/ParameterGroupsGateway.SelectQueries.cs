/*
 * Builds the SELECT query that reads parameter groups, and the batch queries that renumber a group
 * table's OrderIndex column. InternalPrepareQuery first adds left joins to the access rights and
 * extended parameters storage tables, then appends columns, recording each column's result
 * position in a dictionary keyed by its field enum. Every join and column step checks the
 * column-existence cache first and is skipped when the column is absent, so the set of columns and
 * their positions depend on the database schema. Renumbering uses one correlated UPDATE on SQL
 * Server and, on other servers, repository SQL repeated once per chunk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using static SelroLia.DOCs.Data.ExtendedParameters;
using static SelroLia.DOCs.Data.ExtendedParameters.Fields;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Select.Fields;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.Server.Common.Validators;
using static SelroLia.DOCs.Common.Extensions.AdvancedEnumsExtensions;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    public partial class ParameterGroupsGateway : Gateway, IParameterGroupsGateway
    {
        private static readonly TableExistCache _tablesCache = TableExistCache.Instance;
        private static readonly TableColumnsExistCache _columnsCache = TableColumnsExistCache.Instance;

        /// <summary>
        /// Joins must be added before the columns that read from their aliases. Each AddX call must
        /// record its order straight after its AddField, because positions are taken from the
        /// current field count.
        /// </summary>
        private Dictionary<Enum, int> InternalPrepareQuery(SelectQueryBuilder query, string tableAlias)
        {
            AddJoinToAccessRights(query, tableAlias);

            AddJoinToExtendedParameterValuesSets(query, tableAlias);

            var fieldsOrders = new Dictionary<Enum, int>();

            AddSelectParameterGroupFields(query, tableAlias, fieldsOrders);

            AddxAccessRightsFields(query, fieldsOrders);

            AddAccessRightsDirectionField(query, fieldsOrders);

            AddExtendedParametersStorageFields(query, fieldsOrders);

            return fieldsOrders;
        }

        private static void AddFieldOrder(SelectQueryBuilder query, Enum field, Dictionary<Enum, int> fieldsOrders)
        {
            // The position is the index of the field just added. For example, after the third
            // AddField, FieldCount is 3 and the recorded index is 2. Adding the same enum twice
            // makes Dictionary.Add throw.
            fieldsOrders.Add(field, query.FieldCount - 1);
        }

        private static void AddJoinToAccessRights(SelectQueryBuilder query, string tableAlias)
        {
            // This is the same existence check that AddxAccessRightsFields uses, so the join and
            // the AccessGroupID column are either both present or both absent.
            if (!_columnsCache.CheckColumnExists<SystemTables, Fields.xAccessRights>(query.Database, SystemTables.xAccessRights, Fields.xAccessRights.AccessTypeID, true))
            {
                return;
            }

            Join join;
            // With duplicate checks on, the join targets a DISTINCT subquery over the listed
            // columns, so identical access rights rows collapse to one before the join and cannot
            // multiply a group's row.
            if (AccessGateway.AccessRightsDuplicateChecks)
            {
                var joinQuery = SelectQueryBuilder.Create(SystemTables.xAccessRights, query.Database)
                                .Distinct()
                                .AddFields(Fields.xAccessRights.AccessTypeID, Fields.xAccessRights.AccessGroupID,
                                    Fields.xAccessRights.UserID, Fields.xAccessRights.ReferenceID,
                                    Fields.xAccessRights.ObjectID, Fields.xAccessRights.StageID,
                                    Fields.xAccessRights.LinkTypeID, Fields.xAccessRights.LinkID,
                                    Fields.xAccessRights.AccessDirection, Fields.xAccessRights.xAuthorID,
                                    Fields.xAccessRights.xReferenceID, Fields.xAccessRights.xObjectID,
                                    Fields.xAccessRights.xAccessObjectID, Fields.xAccessRights.xReferenceAuthorGroupID
                                );

                join = query.AddJoinQuery(joinQuery, _joinxAccessRightsAlias, JoinType.LeftOuter);
            }
            else
            {
                join = query.AddJoin(SystemTables.xAccessRights, _joinxAccessRightsAlias, JoinType.LeftOuter, false);
            }

            // The condition requires AccessTypeID to equal the constant 7 and ReferenceID to equal
            // the group's PK. Because the join is left outer, groups with no matching rights row
            // are still returned.
            join.On.LogicalOperator = LogicalOperatorType.And;
            join.On.AddTerm(_joinxAccessRightsAlias, Fields.xAccessRights.AccessTypeID, OperationType.Equal, 7);

            join.On.AddTerm(_joinxAccessRightsAlias, Fields.xAccessRights.ReferenceID, OperationType.Equal,
                tableAlias, Fields.ParameterGroups.PK);
        }

        private static void AddJoinToExtendedParameterValuesSets(SelectQueryBuilder query, string tableAlias)
        {
            // The storage row is matched by its PK against the group's ExtendedParametersStorage
            // column. The join is left outer, so groups with no storage still appear.
            const Fields.ParameterGroups partitionField = Fields.ParameterGroups.ExtendedParametersStorage;
            const ExtendedParametersStorages field = ExtendedParametersStorages.PK;
            if (!_columnsCache.CheckColumnExists<StorageTables, ExtendedParametersStorages>(query.Database, StorageTables.ExtendedParametersStorages, field, true))
            {
                return;
            }

            query.AddJoin(StorageTables.ExtendedParametersStorages, _joinExtendedParametersStorageAlias, JoinType.LeftOuter, false)
                .On.AddTermEquals(_joinExtendedParametersStorageAlias, field, tableAlias, partitionField);
        }

        private static void AddSelectParameterGroupFields(SelectQueryBuilder query, string tableAlias, Dictionary<Enum, int> fieldsOrders)
        {
            // Every ParameterGroups enum value is tried, and columns that cannot be read are
            // skipped. Later columns therefore shift position, and the dictionary is the only
            // reliable map from field to index.
            foreach (var groupField in EnumHelper<Fields.ParameterGroups>.AllValues)
            {
                if (!_columnsCache.CanReadFromField(query.Database, query.TableName, groupField))
                {
                    continue;
                }

                // The column name is the enum value's name, qualified by the caller's table alias.
                query.AddField(tableAlias, groupField.EnumToString());

                AddFieldOrder(query, groupField, fieldsOrders);
            }
        }

        private static void AddxAccessRightsFields(SelectQueryBuilder query, Dictionary<Enum, int> fieldsOrders)
        {
            if (!_columnsCache.CheckColumnExists<SystemTables, Fields.xAccessRights>(query.Database, SystemTables.xAccessRights, Fields.xAccessRights.AccessTypeID, true))
            {
                return;
            }

            query.AddField(Fields.xAccessRights.AccessGroupID);

            AddFieldOrder(query, Fields.xAccessRights.AccessGroupID, fieldsOrders);
        }

        private void AddAccessRightsDirectionField(SelectQueryBuilder query, Dictionary<Enum, int> fieldsOrders)
        {
            if (!_columnsCache.CheckColumnExists<SystemTables, Fields.AccessRightsCache>(query.Database, SystemTables.AccessRightsCache, Fields.AccessRightsCache.arc_AccessDirection, true))
            {
                return;
            }

            // Both subqueries are correlated to _tableParameterGroupsAlias, not to a passed-in
            // alias.
            var accessDirectionQuery = CreateAccessDirectionQuery(_tableParameterGroupsAlias, AccessDirection.Entity);

            var grantDeniedQuery = CreateAccessDirectionQuery(_tableParameterGroupsAlias, AccessDirection.Children);

            // The CASE yields Entity when a cache row with the Entity direction exists, otherwise
            // Children when a Children row exists, otherwise Default. Because the Entity WHEN
            // comes first, Entity wins when both rows exist.
            var grantAccessCase = CaseFieldBuilder.BuildTemplate(query, Fields.AccessRightsCache.arc_AccessDirection.EnumToString())
                                                  .When(new OneOfTerm(accessDirectionQuery) { ExistsInSelect = true }, true)
                                                  .Then((int)AccessDirection.Entity, false);

            query.AddCaseField(grantAccessCase
                                   .When(new OneOfTerm(grantDeniedQuery) { ExistsInSelect = true }, true)
                                   .Then((int)AccessDirection.Children, false)
                                   .Else((int)AccessDirection.Default, false));

            AddFieldOrder(query, Fields.AccessRightsCache.arc_AccessDirection, fieldsOrders);

        }

        /// <summary>
        /// Selects the constant 1 from AccessRightsCache for rows whose reference ID equals the
        /// outer group's PK and whose direction matches. The result is used only as an EXISTS test.
        /// </summary>
        private SelectQueryBuilder CreateAccessDirectionQuery(string mainGroupAlias, AccessDirection accessDirection)
        {
            return SelectQueryBuilder.Create(SystemTables.AccessRightsCache, Database)
                                     .AddValueField(1)
                                     .WithTerm(Fields.AccessRightsCache.arc_ReferenceID, OperationType.Equal, Field<Fields.ParameterGroups>(mainGroupAlias, Fields.ParameterGroups.PK))
                                     .WithTerm(Fields.AccessRightsCache.arc_AccessDirection, OperationType.Equal, (int)accessDirection);
        }

        /// <summary>
        /// This check is the same one that guards the storage join, so the join alias always exists
        /// whenever these four columns are added.
        /// </summary>
        private static void AddExtendedParametersStorageFields(SelectQueryBuilder query, Dictionary<Enum, int> fieldsOrders)
        {
            const ExtendedParametersStorages field = ExtendedParametersStorages.PK;
            if (!_columnsCache.CheckColumnExists<StorageTables, ExtendedParametersStorages>(query.Database, StorageTables.ExtendedParametersStorages, field, true))
            {
                return;
            }

            query.AddField(_joinExtendedParametersStorageAlias, ExtendedParametersStorages.PK);

            AddFieldOrder(query, ExtendedParametersStorages.PK, fieldsOrders);

            query.AddField(_joinExtendedParametersStorageAlias, ExtendedParametersStorages.Guid);

            AddFieldOrder(query, ExtendedParametersStorages.Guid, fieldsOrders);

            query.AddField(_joinExtendedParametersStorageAlias, ExtendedParametersStorages.Name);

            AddFieldOrder(query, ExtendedParametersStorages.Name, fieldsOrders);

            query.AddField(_joinExtendedParametersStorageAlias, ExtendedParametersStorages.LogTableName);

            AddFieldOrder(query, ExtendedParametersStorages.LogTableName, fieldsOrders);
        }

        /// <summary>
        /// On SQL Server this emits a single UPDATE that sets OrderIndex from a row number computed
        /// over Id. For a Simple hierarchy the numbering is partitioned by ParentFK, so it restarts
        /// for each parent. Otherwise the whole table is numbered as one sequence.
        /// </summary>
        private void AppendFillOrderFieldQueryToBatch(ParameterGroup group, Batch batch)
        {
            if (DatabaseServer != DatabaseServerType.SqlServer)
            {
                AppendFillOrderFieldQueryToBatchForDatabaseServer(group, batch);
                return;
            }

            var tableAlias = Alias(group);
            var tableOrderFieldOrderName = Field("RN");
            var prepareDataAlias = AliasBuilder.BuildForSubQuery(tableAlias);

            var updateIndexesQuery =
                SelectQueryBuilder.Create(group, tableAlias, Database)
                                  .AddField(tableOrderFieldOrderName);

            var partitionFields = group.HierarchyType == ParameterGroupHierarchyType.Simple
                ? new[] { Field(SystemFields.ParentFK) }
                : Array.Empty<string>();

            var prepareDataQuery =
                SelectQueryBuilder.Create(group, Database)
                                  .AddField(SystemFields.Id)
                                  .AddValueField(
                                      SysFunc.RowNumber(Field(SystemFields.Id), partitionFields),
                                      tableOrderFieldOrderName,
                                      false);

            // The inner join on Id attaches each row's computed number to the outer alias of the
            // same table.
            updateIndexesQuery.AddJoinQuery(prepareDataQuery, prepareDataAlias, JoinType.Inner)
                              .On.AddTermEquals(
                                  prepareDataAlias, SystemFields.Id,
                                  tableAlias, SystemFields.Id);

            // This WHERE ties the subquery to the row being updated, so each updated row receives
            // its own number rather than a shared value.
            updateIndexesQuery.Where.AddTermEquals(
                prepareDataAlias, SystemFields.Id,
                Table(group), SystemFields.Id);

            var generateOrderFieldsQuery = UpdateQueryBuilder.Create(group, Database)
                                                 .SetFieldValue(
                                                     SystemFields.OrderIndex,
                                                     updateIndexesQuery);

            batch.AddQuery(generateOrderFieldsQuery);
        }

        private void AppendFillOrderFieldQueryToBatchForDatabaseServer(ParameterGroup group, Batch batch)
        {
            // This is the chunk size per server: it is the loop step and the third format
            // argument. Any other server throws before any query is read or added.
            var countObjects = DatabaseServer switch { DatabaseServerType.SqlServer => 700000, DatabaseServerType.PostgreSql => 300000, _ => throw new PlatformNotSupportedException() };

            // The count runs immediately, not through the batch. A null result falls back to 0.
            var countObjecrInGroup = ValuesHelper.GetInt32Value(
                SelectQueryBuilder.Create(group, Database)
                                  .AddValueField(SysFunc.Count(Field(SystemFields.Id)), string.Empty, false)
                                  .ExecuteInt(true),
                0);
            // An empty table adds nothing to the batch.
            if (countObjecrInGroup == 0)
            {
                return;
            }

            var query = RepositoryQueries.GetQuery(Database, "ReorderReferenceObjects", SqlValidatorMode.None);
            Dictionary<string, object?>? customData = null;
            // The SIMPLE_HIERARCHY flag reaches the preprocessor only for Simple hierarchies;
            // otherwise the custom data stays null.
            if (group.HierarchyType == ParameterGroupHierarchyType.Simple)
                customData = new()
                {
                    { "SIMPLE_HIERARCHY", true },
                };
            query = Database.Preprocessor.PreprocessSql(query, customData);

            // One query is added per chunk of the row count. For example, on PostgreSql with
            // 650000 rows, i takes the values 0, 300000 and 600000, giving three queries. Every
            // query has the same text, because i is not passed into it; the format fills in
            // schema, table name and chunk size as {0}, {1} and {2}.
            for (var i = 0; i < countObjecrInGroup; i += countObjects)
            {
                batch.AddQuery(new RawQuery(Database, string.Format(query, Database.Schema, group.TableName, countObjects), true));
            }
        }

        private static void AddCheckTableNameTerm(SelectQueryBuilder query)
        {
            // Keeps only groups whose TableName differs from the empty string, which is escaped
            // through the query's own value converter.
            query.WithTerm(Fields.ParameterGroups.TableName, OperationType.NotEqual, ValuesToEscapedConverter.EscapeString(query, string.Empty));
        }

        private static bool TableNameSystemReserved(string tableName)
        {
            // Returns true when the name matches any SystemTables enum name, compared
            // case-insensitively under the current culture.
            return EnumHelper<SystemTables>.AllNames.Any(x => string.Equals(tableName, x, StringComparison.CurrentCultureIgnoreCase));
        }
    }
}
