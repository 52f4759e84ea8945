/*
 * Builds the batched insert queries that add reference objects to a parameter group's table and to
 * its dependent tables. Objects are added one at a time through BuildAddObjectBatch, or in bulk
 * through BuildNewObjectsBatch, which groups objects by their parameters and emits multi-row
 * inserts. BuildNewListObjectsBatch picks between the two for each group of groups. Before
 * inserting, SetObjectOrders numbers objects per master or parent: it reads the current maximum
 * order from the database and keeps a running maximum in the top builder context, so later batches
 * in the same context continue the numbering. Dependent one-to-one and one-to-many tables are
 * filled afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference.Characteristics;


namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference
{
    internal static class AddRecordsQueryBuilders
    {
        /// <summary>
        /// Context key that, when present, makes SetObjectOrders leave every object's order
        /// untouched.
        /// </summary>
        public const string NoReorderKey = "NoReorder";
        public const string TempDataObjectsKey = "TempDataObjects";


        /// <summary>
        /// Adds one object: assigns its order, queues an insert for the group's main table, and
        /// then queues inserts for its dependent groups. It returns the batch the insert was added
        /// to. Passing targetGroup only changes which group is used for ordering; the insert always
        /// targets the context's group.
        /// </summary>
        internal static BatchQuery BuildAddObjectBatch(
            BatchBuildersContext context,
            TempDataObject data,
            ParameterGroup targetGroup = null
        )
        {
            DatabaseGateway database = context.Database;
            ParameterGroup group = context.ParameterGroup;
            ParameterGroupCollection parameterGroups = context.ParameterGroups;
            ReferenceDataObject dataObject = data.DataObject;

            // Orders are assigned before the insert's parameters are built from data, so the
            // insert sees the final order.
            SetObjectOrders(context, new[] { data }, targetGroup);

            ObjectsInsertQueryBuilder insertQuery = ObjectsInsertQueryBuilder
                .Create(group, database)
                .SetQueryName("00000000-1111-2222-3333-456789ABCDEF");
            insertQuery.Authenticator = $"'{dataObject.Key.Guid.ToString().ToLower()}'";
            // The identity is requested for one-to-many tables that support desktop, and for any
            // group that supports ordering.
            insertQuery.ReturnIdentity = (group.GroupType == ParameterGroupType.TableOneToMany && group.SupportsDesktop) || group.SupportsOrder;

            BatchQuery queries = context.Batch.AddQuery(insertQuery);
            AddRecordsParametersBuilder.Build(context, insertQuery, data);
            // The record's id is the one just generated for the insert, so that is the identity it returns.
            if (insertQuery.ReturnIdentity && dataObject.Key.Id > 0)
            {
                insertQuery.SetIntFixedIdentityValue(dataObject.Key.Id);
                queries.Key = dataObject.Key;
            }

            // With no dependent groups there is nothing left to queue after the main insert.
            if (parameterGroups.Count == 0)
                return queries;

            // -------------------------------- PROCESS DEPENDENT GROUPS --------------------------------
            ProcessDependentGroups(context, data);
            return queries;
        }

        /// <summary>
        /// Adds many objects at once. Objects are grouped by the parameters they carry, and each
        /// group is split into inserts of at most maxRowsPerInsert rows. It returns the inserts in
        /// the order they were queued. A null or empty list queues nothing and returns an empty
        /// list.
        /// </summary>
        internal static List<InsertQueryBuilder> BuildNewObjectsBatch(
            BatchBuildersContext context,
            List<TempDataObject> dataList,
            bool encrypted,
            ParameterGroup targetGroup = null,
            bool processDependentGroups = false
        )
        {
            if (dataList.IsNullOrEmpty())
                return new List<InsertQueryBuilder>();

            DatabaseGateway database = context.Database;
            DatabaseFeatures databaseFeatures = database.Features;
            ParameterGroup group = context.ParameterGroup;
            // Dependent groups are handled here, object by object, only when the caller asks for
            // it and there are groups to handle. Otherwise the caller is expected to queue them,
            // as BuildNewListObjectsBatch does through BuildNewObjectsAdditionalQueries.
            bool useParallelClientCreation = !context.ParameterGroups.IsNullOrEmpty() && processDependentGroups;
            List<InsertQueryBuilder> insertQueries = new(dataList.Count);

            // Sqlite gets no per-statement row limit. PostgreSql uses the MaxRowsPerInsertAll
            // feature value, and every other server uses MaxRowsPerInsert.
            int maxRowsPerInsert = database.DatabaseServer switch
            {
                DatabaseServerType.Sqlite => int.MaxValue,

                DatabaseServerType.PostgreSql => databaseFeatures.MaxRowsPerInsertAll,

                _ => databaseFeatures.MaxRowsPerInsert,
            };

            SetObjectOrders(context, dataList, targetGroup);

            var dataParametersBatches = ParametersBatchBuilder.BatchByParameters(group, dataList);
            foreach (List<TempDataObject> dataParametersBatch in dataParametersBatches)
            {
                var batchesMaxRowsCount = dataParametersBatch.SplitBySegments(maxRowsPerInsert);
                foreach (IReadOnlyList<TempDataObject> dataBatch in batchesMaxRowsCount)
                {
                    InsertQueryBuilder insertQuery = BuildInsertQuery(context, dataBatch);
                    context.Batch.AddQuery(insertQuery);
                    insertQueries.Add(insertQuery);

                    if (useParallelClientCreation)
                        foreach (TempDataObject data in dataBatch)
                            ProcessDependentGroups(context, data);
                }
            }

            return insertQueries;
        }

        /// <summary>
        /// An object with any encrypted parameter goes through the per-object additional-tables
        /// path. All other objects go through ObjectsBatchByGroup.
        /// </summary>
        private static void ProcessDependentGroups(BatchBuildersContext context, TempDataObject tempDataObject)
        {
            ParameterGroup group = context.ParameterGroup;
            ParameterGroupCollection parameterGroups = context.ParameterGroups;

            if (tempDataObject.DataObject.Parameters.Any(p => p.Encrypted))
            {
                BuildAdditionalTablesQueries(context, tempDataObject);
                return;
            }

            ObjectsBatchByGroup.Create(group, tempDataObject, parameterGroups)
                .BuildReferenceQueries(context, true);
        }

        /// <summary>
        /// Assigns NewOrder, and where needed Order, to objects of a group that supports ordering,
        /// working separately for each master id (one-to-many tables), each parent id (simple
        /// hierarchies) or, for other groups, a single bucket keyed 0. Within one bucket, objects
        /// must either all carry an explicit order above zero or all lack one. A mix throws
        /// InvalidOperationException.
        /// </summary>
        public static void SetObjectOrders(
            BatchBuildersContext context,
            IEnumerable<TempDataObject> tempDataObjects,
            ParameterGroup targetGroup
        )
        {
            ParameterGroup group = targetGroup ?? context.ParameterGroup;
            if (!group.SupportsOrder || context.ContainsKey(NoReorderKey))
                return;

            DatabaseGateway database = context.Database;
            bool needTakeMaster = group.GroupType == ParameterGroupType.TableOneToMany;
            bool needTakeParent = group.HierarchyType == ParameterGroupHierarchyType.Simple;
            bool isMergeMode = context.ImportContext?.IsMergeMode == true;

            // сгруппировали по мастеру или родителю
            var groupedObjects = tempDataObjects.GroupBy(x => needTakeMaster
                ? x.DataObject.MasterId
                : needTakeParent
                    ? x.DataObject.ParentId
                    : 0
            );

            foreach (var tempDataGroup in groupedObjects)
            {
                int groupingObjectId = tempDataGroup.Key;
                int objectsCount = tempDataGroup.Count();

                // In merge mode the existing orders are never kept as they are; they only decide
                // the sequence in which the bucket is renumbered after the current maximum.
                if (isMergeMode)
                {
                    RepairGroupedObjectOrders(context, group, groupingObjectId, tempDataGroup);
                    continue;
                }

                int objectsNoOrderCount = tempDataGroup.Count(x => x.DataObject.Order <= 0);

                if (objectsNoOrderCount == 0)
                {
                    foreach (TempDataObject data in tempDataGroup)
                        if (data.NewOrder <= 0) // при обновлении в этот вызов приходят объекты которые уже обработаны, у них NewOrder > 0
                            data.NewOrder = data.DataObject.Order;

                    continue;
                }

                // All objects lack an order, so they are numbered after the current maximum,
                // following their Key.Id.
                if (objectsNoOrderCount == objectsCount)
                {
                    RepairGroupedObjectOrders(context, group, groupingObjectId, tempDataGroup);
                    continue;
                }

                throw new System.InvalidOperationException("objectsNoOrderCount");
            }
        }

        /// <summary>
        /// Numbers a bucket's objects consecutively after the bucket's current maximum order.
        /// Example: with a stored maximum of 5, three objects get 6, 7 and 8, and 8 is written back
        /// to the top context so the next call for the same group and bucket starts at 9.
        /// </summary>
        private static void RepairGroupedObjectOrders(
            BatchBuildersContext context,
            ParameterGroup targetGroup,
            int groupingObjectId,
            IEnumerable<TempDataObject> tempDataObjects
        )
        {
            // Sorting by existing order, then by id, makes the new numbering repeatable when
            // orders are equal or missing.
            var order = tempDataObjects.OrderBy(x => x.DataObject.Order).ThenBy(x => x.DataObject.Key.Id);
            BuildersContext topContext = context.GetTopContext();
            Dictionary<int, int> maxObjectOrders = GetMaxObjectOrders(context, topContext, targetGroup, new[] { groupingObjectId });
            // This cast relies on GetMaxObjectOrders having already stored the dictionary under
            // this key in the top context, so GetMaxObjectOrders must run first.
            var topMaxObjectOrders = (Dictionary<(int, int), int>)topContext[nameof(GetMaxObjectOrders)];

            foreach (TempDataObject data in order)
            {
                ReferenceDataObject dataObject = data.DataObject;
                data.NewOrder = ++maxObjectOrders[groupingObjectId];
                dataObject.Order = data.NewOrder;
                topMaxObjectOrders[(targetGroup.Key.Id, groupingObjectId)] = dataObject.Order;
            }
        }

        /// <summary>
        /// Queues dependent-group inserts for objects already added in bulk. With the encrypted
        /// flag set, each object is handled separately through BuildAdditionalTablesQueries.
        /// Without it, all objects are handled together by ObjectsBatchByGroup.
        /// </summary>
        internal static void BuildNewObjectsAdditionalQueries(BatchBuildersContext context, List<TempDataObject> dataList, bool encrypted)
        {
            ParameterGroupCollection paramGroups = context.ParameterGroups;
            if (paramGroups.IsNullOrEmpty())
                return;

            if (encrypted)
            {
                foreach (TempDataObject data in dataList)
                    BuildAdditionalTablesQueries(context, data);

                return;
            }

            ObjectsBatchByGroup.Create(context.ParameterGroup, dataList, paramGroups)
                .BuildReferenceQueries(context, true);
        }

        /// <summary>
        /// One insert holds every object in dataList as a row. UseMultipleOptions is sized to the
        /// row count before the parameters are added.
        /// </summary>
        private static InsertQueryBuilder BuildInsertQuery(
            BatchBuildersContext context,
            IReadOnlyList<TempDataObject> dataList
        )
        {
            var insertQuery = InsertQueryBuilder.Create(context.ParameterGroup, context.ReferenceGateway.Database);
            insertQuery.UseMultipleOptions(dataList.Count);

            AddRecordsParametersBuilder.Build(context, insertQuery, dataList);

            return insertQuery;
        }

        /// <summary>
        /// Queues the dependent-table work for one object. One-to-one tables get a row linked to
        /// the object through MainId, and only when the object holds values for that table.
        /// One-to-many linked objects are added recursively as objects of their own group. Links
        /// and characteristic usage are then updated unless the gateway ignores links.
        /// </summary>
        private static void BuildAdditionalTablesQueries(BatchBuildersContext context, TempDataObject data)
        {
            DatabaseGateway database = context.ReferenceGateway.Database;
            ReferenceDataObject dataObject = data.DataObject;
            int masterGroupId = context.ParameterGroup.Key.Id;

            var oneToOneGroups = context.ParameterGroups.GetOneToOneTables(masterGroupId);
            foreach (ParameterGroup currentGroup in oneToOneGroups)
            {
                if (!dataObject.ContainsGroupValues(currentGroup))
                    continue;

                var insertQuery = ObjectsInsertQueryBuilder.Create(currentGroup, database);
                insertQuery.Authenticator = $"'{dataObject.Key.Guid.ToString().ToLowerInvariant()}'";

                var newContext = new BatchBuildersContext(context, currentGroup, context.ImportContext);
                QueryFieldValuesManager.SetFieldValues(newContext, insertQuery, data);

                insertQuery.SetFieldValue(SystemFields.MainId, dataObject.Key.Id);
                context.Batch.AddQuery(insertQuery);
            }

            var oneToManyGroups = context.ParameterGroups.GetOneToManyTables(masterGroupId);
            foreach (ParameterGroup currentGroup in oneToManyGroups)
            {
                List<ReferenceDataObject> linkedObjects = dataObject.GetLinkedObjects(currentGroup.Key.Id);
                if (linkedObjects.IsNullOrEmpty())
                    continue;

                var newContext = new BatchBuildersContext(context, currentGroup, context.ImportContext);
                foreach (ReferenceDataObject linkedObject in linkedObjects)
                {
                    // A linked object's MasterId must be set before its insert is built, because
                    // SetObjectOrders groups one-to-many rows by MasterId.
                    linkedObject.MasterId = dataObject.Key.Id;
                    TempDataObject tempObject = TempDataObject.Create(linkedObject, data.Version, data.ClientViewId);
                    BuildAddObjectBatch(newContext, tempObject);
                }

                // Both the new object's id and its parent id are invalidated, since either may
                // have cached child lists for this group.
                var parentIds = new[] { dataObject.Key.Id, dataObject.ParentId };
                ChildObjectsCache.RemoveObjectsFromCache(currentGroup.Key.Id, parentIds, forceRemove: false);
                CachedObjectActionsManager.Instance.ReferenceObjectsAddedOrUpdated(context.Database, masterGroupId, parentIds);
            }

            if (!context.ReferenceGateway.IgnoreLinks)
            {
                UpdateLinksQueryBuilder.Build(context, true, dataObject, masterGroupId);
                UpdateCharacteristicsUsageQueryBuilder.Build(context, dataObject, masterGroupId);
            }
        }

        /// <summary>
        /// Adds objects that may belong to different groups, letting ObjectsBatchByGroup split them
        /// by group. An empty collection queues nothing.
        /// </summary>
        internal static void BuildNewListObjectsBatch(BatchBuildersContext context, bool adding, ICollection<TempDataObject> dataList)
        {
            if (dataList.Count == 0)
                return;

            ObjectsBatchByGroup.Batch(
                context.ParameterGroupsGateway,
                dataList,
                context.DataCache,
                (groups, groupsDataList) =>
                {
                    var newContext = new BatchBuildersContext(context, groups, context.ImportContext);

                    // The one-object path is used for a single object, for groups with encryption
                    // parameters, and for updates of ordered groups. All other cases use the
                    // multi-row insert followed by the dependent-table queries.
                    bool withOrSizeLimit = groupsDataList.Count == 1
                        || EncryptionManager.ContainsEncryptionParameters(context.ReferenceGateway.DatabaseServer, groups)
                        || (!adding && context.ParameterGroup.SupportsOrder);

                    if (withOrSizeLimit)
                    {
                        foreach (TempDataObject data in groupsDataList)
                            BuildAddObjectBatch(newContext, data);

                        return;
                    }

                    BuildNewObjectsBatch(newContext, groupsDataList, false);
                    BuildNewObjectsAdditionalQueries(newContext, groupsDataList, false);
                });
        }

        /// <summary>
        /// Reads the current maximum order for each requested master or parent id in targetGroup.
        /// Rows that are in the recycle bin are skipped when the group has one. A row counts when
        /// it is flagged MaxOrder and not marked, or when it is marked with this client view's id.
        /// For groups that are not one-to-many, marked rows must also not be flagged MaxOrder. The
        /// result is then merged with the running maxima kept in the top context.
        /// </summary>
        private static Dictionary<int, int> GetMaxObjectOrders(
            BatchBuildersContext context,
            BuildersContext topContext,
            ParameterGroup targetGroup,
            IReadOnlyCollection<int> groupingFieldDataIds
        )
        {
            Dictionary<int, int> result;

            var database = context.Database;
            var systemFunctions = database.SystemFunctions;

            string alias = systemFunctions.Max(database.Naming.GetFieldName(SystemFields.Order));
            // Despite its name, this variable holds the equality operator used by every term
            // below.
            string or = OperationType.Equal.GetOperation();
            var maxOrderQuery = SelectQueryBuilder.Create(targetGroup, database)
                .WithNoLock()
                .SetQueryName("F86CFBE0-5D7F-41CA-9E5A-CEA78936DCDE")
                .WithTermIf(targetGroup.SupportsRecycleBin, SystemFields.Recycled, or, false);

            TermBlock mainTermBlock = maxOrderQuery.Where.AddBlock(LogicalOperatorType.Or);
            TermBlock isMaxOrderTermBlock = mainTermBlock.AddBlock(LogicalOperatorType.And);
            TermBlock totalsTermBlock = mainTermBlock.AddBlock(LogicalOperatorType.And);

            isMaxOrderTermBlock.AddTerm(SystemFields.MaxOrder, or, true);
            isMaxOrderTermBlock.AddTerm(SystemFields.UseMark, or, false);
            totalsTermBlock.AddTerm(SystemFields.UseMark, or, context.ParameterGroupsGateway.ClientViewId);

            SystemFields? groupField = null;

            if (targetGroup.GroupType == ParameterGroupType.TableOneToMany)
            {
                groupField = SystemFields.MasterId;
            }
            else
            {
                if (targetGroup.HierarchyType == ParameterGroupHierarchyType.Simple)
                    groupField = SystemFields.ParentId;

                totalsTermBlock.AddTerm(SystemFields.MaxOrder, or, false);
            }

            if (groupField != null)
            {
                maxOrderQuery
                    .AddField(groupField.Value)
                    .AddField(alias)
                    .AddGroup(groupField.Value)
                    .WithOneOfTerm(groupField.Value, groupingFieldDataIds);

                // Column 0 is the grouping id and column 1 is its maximum. Ids with no rows are
                // added with 0, so each requested id has a key.
                result = maxOrderQuery.ExecuteDictionary<int, int>(0, 1);
                foreach (int groupingFieldDataId in groupingFieldDataIds)
                    result.TryAdd(groupingFieldDataId, 0);
            }
            else
            {
                maxOrderQuery.AddField(systemFunctions.IsNull(alias, "0")); // важен порядок - последним
                // With no grouping field, a single bucket keyed 0 is returned. This matches the
                // key SetObjectOrders gives such groups.
                result = new() { { 0, maxOrderQuery.ExecuteInt() } };
            }

            RecalcMaxObjectOrdersByContext(context, topContext, targetGroup, result);
            return result;
        }

        /// <summary>
        /// Keeps a dictionary in the top context, keyed by target group id and grouping id, shared
        /// by every builder under that context. When the stored maximum for a key exceeds the value
        /// just read from the database, the stored value replaces it. This lets numbers already
        /// handed out in this batch, but not yet written, be taken into account.
        /// </summary>
        private static void RecalcMaxObjectOrdersByContext(
            BatchBuildersContext context,
            BuildersContext topContext,
            ParameterGroup targetGroup,
            Dictionary<int, int> maxObjectOrders
        )
        {
            var topContextName = nameof(GetMaxObjectOrders);
            Dictionary<(int, int), int> topMaxObjectOrders;
            if (topContext.TryGetValue(topContextName, out object contextValue))
            {
                topMaxObjectOrders = (Dictionary<(int, int), int>)contextValue;
            }
            else
            {
                topMaxObjectOrders = new();
                topContext[topContextName] = topMaxObjectOrders;
            }

            foreach (int groupingFieldDataId in maxObjectOrders.Keys.ToArray())
            {
                int maxOrder = maxObjectOrders[groupingFieldDataId];

                (int targetGroupFieldDataId, int _) = (targetGroup.Key.Id, groupingFieldDataId);
                (int, int) cacheKey = (targetGroupFieldDataId, groupingFieldDataId);

                if (!topMaxObjectOrders.TryGetValue(cacheKey, out int cachedMaxOrder))
                {
                    maxOrder = 0;
                    topMaxObjectOrders.Add(cacheKey, maxOrder);
                }

                if (cachedMaxOrder > maxOrder)
                {
                    maxObjectOrders[groupingFieldDataId] = cachedMaxOrder;
                    continue;
                }

                topMaxObjectOrders[cacheKey] = maxOrder;
            }
        }
    }
}
