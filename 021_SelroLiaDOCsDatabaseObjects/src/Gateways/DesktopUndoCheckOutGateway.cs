/*
 * Reverts the checkout of the objects in a packet and returns the objects as they stand
 * afterwards. For each reference group in the packet, UndoCheckoutReference walks that group's
 * table and link subgroups in segments of ids. Each table subgroup queues SQL into one shared
 * batch: stored rows go back to client view 0, working copies are deleted, and cross-links,
 * rights, signatures, desktop entries and hierarchy rows are cleaned up. Link subgroups run their
 * own small batch at once and queue their restoring inserts into the shared batch. UndoCheckOut
 * then runs that batch once, with retries. After it succeeds, UndoCheckOut runs the deferred cache
 * removals, writes the log, publishes events, deletes instance rows and loads the result from the
 * row keys it collected.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Cache.References;
using SelroLia.DOCs.DatabaseObjects.Gateways.Desktop;
using SelroLia.DOCs.DatabaseObjects.Gateways.Logging;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers.FullTextSearching.Events;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;
using SelroLia.DOCs.DatabaseObjects.LogSync.Readers;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    public class DesktopUndoCheckOutGateway : DesktopBaseGateway
    {
        #region Константы

        /// <summary>
        /// Key under which the set of group ids that support extended parameters is stored in the
        /// builders context. UndoCheckoutReference fills the set while walking the groups, and
        /// UndoCheckOut reads it only after every reference group has been processed.
        /// </summary>
        private const string _contextGroups = "ContextGroups";

        #endregion

        #region Конструктор

        /// <summary>
        /// Only hands the database and client session to DesktopBaseGateway; this class keeps no
        /// state of its own beyond them.
        /// </summary>
        public DesktopUndoCheckOutGateway(DatabaseGateway database, ClientSessionData session)
            : base(database, session)
        {
        }

        #endregion

        #region Методы

        /// <summary>
        /// Отмена извлечения объекта(ов).
        /// </summary>
        /// <param name="info">Объекты которые надо отменить.</param>
        /// <returns>Отмененные объекты.</returns>
        public List<GroupObjects<ReferenceDataObject>> UndoCheckOut(PacketOperationInfo info)
        {
            // One groups gateway is shared by every reference group in the packet and by the
            // builders context, so group lookups during the whole operation go through the same
            // instance.
            ParameterGroupsGateway groupsGateway = new ParameterGroupsGateway(this);

            // Collects, per reverted reference group, the row keys (not object ids) of stored rows
            // that were found before the batch ran. MakeObjectsList loads the returned objects
            // from these keys. Objects that exist only as working copies add nothing here.
            ParameterGroupsWithIdentifiers<int> revertedObjectKeys = new ParameterGroupsWithIdentifiers<int>();

            // Filled before any change is queued, so the data log receives the objects as they
            // were before the undo. Only groups with LogData contribute.
            List<SimpleObject> objectsToLog = new List<SimpleObject>(1);

            // Cache removals that must wait until the batch has succeeded. If execution throws or
            // raises the UndoCheckOutError fault, none of them run.
            List<Action> childObjectCacheValidateActions = new List<Action>(16);

            // A single batch that gathers the table queries for all reference groups, so they are
            // executed together by one call further down.
            Batch undoBatch = new Batch(Database);

            // Added before any other query, so the lock timeout statement comes first in the batch
            // ahead of everything queued later.
            undoBatch.TryAddQuery(ServerRequestHelper.CreateSetLockTimeoutQuery(Database, 2000));

            // The context has its own data cache and its own separate Batch.
            // ExtendedParametersDesktopGateway and the extended-parameter builders use it, while
            // undo queries still go into undoBatch.
            BatchBuildersContext desktopObjectsContext = new BatchBuildersContext(Database, new ReferenceDataCache(), new Batch(Database), null, groupsGateway, null, null, null, null);
            HashSet<int> contextGroups = new HashSet<int>();
            desktopObjectsContext[_contextGroups] = contextGroups;

            // Pairs of a group and the instance-row object ids to delete for it. They are kept
            // here because the deletion has to wait until the main batch, logging and events are
            // done.
            List<(ParameterGroup ReferenceRowsGroup, HashSet<int> ObjectIdsToDeleteInInstanceRow)> undoObjectSets = new List<(ParameterGroup ReferenceRowsGroup, HashSet<int> ObjectIdsToDeleteInInstanceRow)>();

            foreach (int referenceId in info.GetParameterGroups())
            {
                HashSet<int> objectIds = info.GetGroupObjects(referenceId, true);

                // Read from the database only to decide whether this group's objects must be
                // logged.
                ParameterGroup referenceRowsGroup = DatabaseObjectsReader.GetParameterGroup(referenceId, Database);

                if (referenceRowsGroup.LogData)
                {
                    // Loaded before UndoCheckoutReference queues anything, so the log gets the
                    // pre-undo state of the objects.
                    List<SimpleObject> undoObjects = ReferenceSimpleObjectsLoader.LoadSimpleObjectsForLogging(Database, referenceId, objectIds);
                    objectsToLog.AddRange(undoObjects);
                }

                // Queues all table queries for this reference group into undoBatch. It may already
                // run link batches and some immediate reads. It returns the object ids whose
                // instance rows should be removed.
                HashSet<int> objectIdsToDeleteInInstanceRowIfExists
                    = UndoCheckoutReference(referenceId, objectIds, groupsGateway, undoBatch, revertedObjectKeys, desktopObjectsContext, childObjectCacheValidateActions);

                // Empty results are dropped, so the deletion loop at the end only creates
                // InstancesGateway objects for groups that have something to delete.
                if (objectIdsToDeleteInInstanceRowIfExists.Count > 0)
                {
                    undoObjectSets.Add((referenceRowsGroup, objectIdsToDeleteInInstanceRowIfExists));
                }
            }

            // Runs after the loop because contextGroups is filled by every reference group. A
            // group that shows up under several references is therefore handled once, since the
            // set removes duplicates.
            foreach (int referenceId in contextGroups)
            {
                BuildersContextExtension.TryExecuteBuilder<ExtParamValuesUndoCheckOutQueriesBuilder>(desktopObjectsContext, referenceId);
            }

            int affectedRowsCount = 0;

            // The lambda stores the row count on each attempt, so after a retry affectedRowsCount
            // holds the count from the attempt that completed.
            ServerRequest.Execute(
                () => affectedRowsCount = undoBatch.Execute("UNDO_CHECKOUT", IsolationLevel.Unspecified),
                RequestHandler.Retry(Database, 50, 2000)
            );

            // A batch that touched no row counts as a failed undo. The throw also skips the
            // deferred cache removals, the log, the events and the instance-row deletion below.
            // The link batches run by UndoCheckoutLink have already executed before this point.
            if (affectedRowsCount == 0)
                throw Fault.Build(FaultType.UndoCheckOutError);

            // The deferred removals run here, after the rows have actually been reverted. They
            // currently come only from hierarchical main groups when ChildObjectsCache is enabled.
            childObjectCacheValidateActions.ForEach(action => action());

            // Запись в лог изменения данных.

            DataLogWriteCheckOutUndoGateway undoCheckOutDataLog = new DataLogWriteCheckOutUndoGateway(this);
            // Passes both the packet and the objects that were loaded before the batch, so the log
            // entries describe the reverted objects.
            undoCheckOutDataLog.LogPacketOperationInfo(info, objectsToLog);

            // Events are published only after the batch and the log have succeeded.
            if (GatewayEventBus.CanPublish())
                PublishUndoCheckedOutEvents(info);

            // Instance rows are deleted last, outside undoBatch, with a new InstancesGateway for
            // each group that had ids to remove.
            foreach ((ParameterGroup ReferenceRowsGroup, HashSet<int> ObjectIdsToDeleteInInstanceRow) in undoObjectSets)
            {
                InstancesGateway instancesGateway = new InstancesGateway(ReferenceRowsGroup, this);
                instancesGateway.InstanceReferenceGateway.DeleteRecords(ObjectIdsToDeleteInInstanceRow, false);
            }

            // Builds the result from the row keys collected in revertedObjectKeys, with default
            // deleted-object settings and the packet's load-parameter map. Groups whose objects
            // were all new checkouts contribute no keys.
            return MakeObjectsList(this, revertedObjectKeys, default(DeletedLoadSettings), false, null, info.LoadParametersMap);
        }

        #region PublishUndoCheckedOutEvents

        /// <summary>
        /// Publishes one ObjectUndoCheckedOutEventArgs per group entry in the packet's Objects map,
        /// all sharing one GatewayEventContext built for this gateway.
        /// </summary>
        private void PublishUndoCheckedOutEvents(PacketOperationInfo checkedInGroups)
        {
            GatewayEventContext context = new GatewayEventContext(this);
            foreach (KeyValuePair<int, HashSet<int>> checkedInGroup in checkedInGroups.Objects)
            {
                PublishUndoCheckedOutEvent(checkedInGroup.Key, checkedInGroup.Value, context);
            }
        }

        private static void PublishUndoCheckedOutEvent(int groupId, HashSet<int> objects, GatewayEventContext context)
        {
            GatewayEventBus.Publish(new ObjectUndoCheckedOutEventArgs(groupId, objects), context);
        }

        #endregion

        /// <summary>
        /// Обрабатывает одну справочную группу для отмены извлечения объекта
        /// </summary>
        /// <param name="revertedReferenceId">Идентификатор основной группы</param>
        /// <param name="objectIds">Отменяемые объекты</param>
        /// <param name="groupsGateway">Шлюз групп параметров</param>
        /// <param name="revertBatch">Пакет, в который записываются запросы на отмену</param>
        /// <param name="existingRevertedObjects">Восстанавливаемые объекты</param>
        /// <param name="desktopObjectsContext">Выполняемые изменения на уровне групп параметров</param>
        /// <param name="childObjectCacheValidateActions">Выполнение действий для очистки кэша дочерних объектов</param>
        /// <returns>Возвращает объекты группы "Строки справочников", которые надо удалить, т.к. она будет пуста</returns>
        private HashSet<int> UndoCheckoutReference
            (
                int revertedReferenceId,
                HashSet<int> objectIds,
                ParameterGroupsGateway groupsGateway,
                Batch revertBatch,
                ParameterGroupsWithIdentifiers<int> existingRevertedObjects,
                BatchBuildersContext desktopObjectsContext,
                List<Action> childObjectCacheValidateActions
            )
        {
            // Loads the whole child group tree of the reverted reference (all child modes). Table
            // and link subgroups are both taken from this tree.
            ParameterGroupCollection groups = groupsGateway.GetParameterGroupTree(revertedReferenceId, LoadChildParameterGroupsMode.All, false);

            ParameterGroup parentGroup = groupsGateway.GetParameterGroup(revertedReferenceId, true);

            // The loop below iterates only what this returns, so a group left out here gets no
            // undo queries for these objects.
            groups = GetParameterGroupsForObjects(parentGroup, objectIds, groupsGateway, groups);

            // This is the same set that UndoCheckOut stored in the context. Adding to it here
            // decides which groups later get ExtParamValuesUndoCheckOutQueriesBuilder.
            HashSet<int> contextGroups = (HashSet<int>)desktopObjectsContext[_contextGroups];

            HashSet<int> objectIdsToDeleteInInstancingRows = new HashSet<int>();

            // Created lazily on the first segment and reused for the rest, and only for parents
            // that support object instances.
            InstancesGateway instancesGateway = null;

            // The ids are split into segments sized by the database's MaxRowsPerInsert. The whole
            // group tree is then processed once per segment, so every query built below receives
            // at most one segment of ids.
            IEnumerable<IReadOnlyList<int>> partitionsOfObjectsToUndoCheckout = objectIds.SplitBySegments(this.Database.Features.MaxRowsPerInsert);

            foreach (var partOfObjectIdsToUndoCheckout in partitionsOfObjectsToUndoCheckout)
            {
                if (parentGroup.SupportsObjectsInstances)
                {
                    if (instancesGateway == null)
                        instancesGateway = new InstancesGateway(parentGroup, this);

                    // Collects instance-row object ids for every segment into one set, which is
                    // returned to UndoCheckOut for deletion after the batch.
                    objectIdsToDeleteInInstancingRows.AddRange
                    (
                        instancesGateway.GetInstancesToDeleteForUndoStandaloneObjectCheckout(new HashSet<int>(partOfObjectIdsToUndoCheckout), this)
                    );
                }

                // Created fresh for each segment. The reverted table adds its ids first, and
                // subgroups and links read master ids from it. They therefore see only ids that
                // were added earlier in this loop, so they depend on the reverted group being
                // visited before them in groups.
                ParameterGroupsWithIdentifiers<int> undoObjects = new ParameterGroupsWithIdentifiers<int>();

                foreach (var group in groups)
                {
                    // Recorded before the activity check, so extended parameters are handled even
                    // for groups that get no other queries.
                    if (group.SupportsExtendedParameters)
                        contextGroups.Add(group.Key.Id);

                    // Groups with any activity status other than Normal are skipped completely for
                    // this segment.
                    if (group.ActivityStatus == GroupActivityStatus.Normal)
                    {
                        // Rebuilt for each group. An empty Where clause means the user has no view
                        // restriction, and the filters below then use ClientViewID != 0 instead of
                        // an IN subquery.
                        SelectQueryBuilder availableClientViewIdsQuery = GetAvailableClientViewIdWithAccessCheck();
                        bool allAvailableClientViewIds = availableClientViewIdsQuery.Where.IsEmpty;

                        // Only table and link groups are handled; every other group kind falls
                        // through without queries.
                        if (group.IsTable)
                        {
                            UndoCheckoutTable(
                                revertedReferenceId,
                                groupsGateway,
                                revertBatch,
                                existingRevertedObjects,
                                desktopObjectsContext,
                                childObjectCacheValidateActions,
                                group,
                                partOfObjectIdsToUndoCheckout,
                                undoObjects,
                                allAvailableClientViewIds,
                                availableClientViewIdsQuery
                            );
                        }
                        else if (group.IsLink)
                        {
                            // ManyToOne links get no undo work here.
                            if (group.LinkType != LinkType.ManyToOne)
                            {
                                UndoCheckoutLink(revertedReferenceId, revertBatch, parentGroup, group, undoObjects, availableClientViewIdsQuery);
                            }
                        }
                    }
                }
            }

            return objectIdsToDeleteInInstancingRows;
        }

        /// <summary>
        /// Handles one table group for one segment. The reverted group itself goes through the full
        /// revert of rows, rights, caches and desktop entries. Subordinate tables only derive ids
        /// from their master, and only hierarchy tables use them.
        /// </summary>
        private void UndoCheckoutTable(
            int revertedReferenceId,
            ParameterGroupsGateway parameterGroupsGateway,
            Batch revertBatch,
            ParameterGroupsWithIdentifiers<int> existingRevertedObjects,
            BatchBuildersContext desktopObjectsContext,
            List<Action> childObjectCacheValidateActions,
            ParameterGroup parameterGroup,
            IReadOnlyList<int> partOfObjectIdsToUndoCheckout,
            ParameterGroupsWithIdentifiers<int> affectedReferenceObjects,
            bool allAvailableClientViewIds,
            SelectQueryBuilder clientViewIdsQuery)
        {
            // Assigned only in the hierarchical cache branch and captured by the deferred closure
            // there, so the closure removes the set as it was built at that moment.
            HashSet<int> objectIds;

            List<int> undoObjectIds = new List<int>();

            // Registering the ids in affectedReferenceObjects here is what lets later subgroups
            // and links of this segment find their master objects.
            if (parameterGroup.Key.Id == revertedReferenceId) // Основная группа, объекты которой мы отменяем, т.е. для ветви жизненного цикла версии
            {
                undoObjectIds.AddRange(partOfObjectIdsToUndoCheckout);
                affectedReferenceObjects.AddObjects(revertedReferenceId, undoObjectIds);

                if (ChildObjectsCache.Enabled && parameterGroup.HierarchyType != ParameterGroupHierarchyType.None)
                {
                    ReferenceGateway referenceGateway = new ReferenceGateway(parameterGroupsGateway, parameterGroup);

                    // The cache entries to drop are the restored parents of these objects plus the
                    // objects themselves. Their removal is deferred until UndoCheckOut has
                    // executed the batch.
                    objectIds = ObjectsCacheReader.GetParentIdsForRestore(referenceGateway, undoObjectIds, false);
                    objectIds.AddRange(undoObjectIds);

                    childObjectCacheValidateActions.Add(() =>
                    {
                        ChildObjectsCache.RemoveObjectsFromCache(revertedReferenceId, objectIds, false);
                    });
                    // Unlike the ChildObjectsCache removal above, this notification runs
                    // immediately, before the batch is executed.
                    CachedObjectActionsManager.Instance.ReferenceObjectsDeleted(Database, revertedReferenceId, undoObjectIds);
                }

                // Макрообработчики, запросы
                BuildQueryDeleteMacroHandlers(revertBatch, parameterGroup, undoObjectIds);

                // The two statements have disjoint IsActualVersion filters. The update returns the
                // stored rows (IsActualVersion != 0) to client view 0, and the delete removes the
                // working copies (IsActualVersion 0) of the views.
                FieldValuesQueryBuilder revertRecordQuery = UpdateQueryBuilder.Create(parameterGroup, Database)
                    .SetQueryName("560CB6D7-0CDD-4A74-B47C-6CE93B6FC7B2")
                    .WithTerm(SystemFields.IsActualVersion, OperationType.NotEqual, 0)
                    .WithOneOfTerm(SystemFields.ObjectID, undoObjectIds)
                    .WithTermIf(allAvailableClientViewIds, SystemFields.ClientViewID, OperationType.NotEqual, 0)
                    .WithOneOfTermIf(!allAvailableClientViewIds, SystemFields.ClientViewID, clientViewIdsQuery)
                    .SetFieldValue(SystemFields.ClientViewID, 0);

                // The update is queued before the delete. Both use the same ObjectID and
                // client-view filter and differ only in the IsActualVersion condition.
                revertBatch.AddQuery(revertRecordQuery);

                DeleteQueryBuilder deleteRecordQuery = DeleteQueryBuilder.Create(parameterGroup, this.Database)
                    .SetQueryName("E3D411A3-BE2C-4EE6-B093-A7B90DCF445A")
                    .WithTerm(SystemFields.IsActualVersion, OperationType.Equal, 0)
                    .WithOneOfTerm(SystemFields.ObjectID, undoObjectIds)
                    .WithTermIf(allAvailableClientViewIds, SystemFields.ClientViewID, OperationType.NotEqual, 0)
                    .WithOneOfTermIf(!allAvailableClientViewIds, SystemFields.ClientViewID, clientViewIdsQuery);

                revertBatch.AddQuery(deleteRecordQuery);

                // The extended-parameter batch is built against the shared context and is merged
                // only when it has at least one query.
                if (parameterGroup.SupportsExtendedParameters)
                {
                    Batch extendedUndoBatch = ExtendedParametersDesktopGateway.BuildUndoValuesVersionsBatch(desktopObjectsContext, this, parameterGroup, undoObjectIds);

                    if (!extendedUndoBatch.IsNullOrEmpty())
                    {
                        revertBatch.AddBatch(extendedUndoBatch);
                    }
                }

                // Runs now with NOLOCK, before the batch. After the batch runs, the update above
                // would have moved these rows to client view 0. It returns the rows' keys, not
                // object ids, of the stored rows in the working views.
                List<int> undoCheckInNewObjects = SelectQueryBuilder.Create(parameterGroup, Database)
                        .SetQueryName("61A4EDC8-968C-465A-A9F1-68E20CF82AFE")
                        .WithNoLock()
                        .AddField(SystemFields.Key)
                        .WithOneOfTerm(SystemFields.ObjectID, undoObjectIds)
                        .WithTerm(SystemFields.IsActualVersion, OperationType.NotEqual, 0)
                        .WithTermIf(allAvailableClientViewIds, SystemFields.ClientViewID, OperationType.NotEqual, 0)
                        .WithOneOfTermIf(!allAvailableClientViewIds, SystemFields.ClientViewID, clientViewIdsQuery)
                        .Get<List<int>>(true);

                // True only when none of the segment's objects had a stored row in the working
                // views, meaning every one was created by the checkout. For example, three ids
                // where one has a stored row give Count 1, so this is false and
                // BuildQueryCleanRights does nothing for all three.
                bool undoOnlyNewObjects = undoCheckInNewObjects.Count == 0;

                BuildQueryCleanRights(revertBatch, parameterGroup, revertedReferenceId, undoObjectIds, undoOnlyNewObjects);

                // Resets the access object id on the objects' rows. This is queued only for groups
                // with access enabled, and TryAddQuery is used so a missing query is skipped.
                if (parameterGroup.IsAccessEnabled())
                {
                    // Id версии - у объектов записи сбрасываем
                    revertBatch.TryAddQuery(AccessGatewayQueries.BuildResetAccessObjectIdQuery(parameterGroupsGateway.Database, parameterGroup, null, undoObjectIds, true));
                }

                // These are row keys from the select above, and UndoCheckOut later loads the
                // result from them.
                existingRevertedObjects.AddObjects(revertedReferenceId, undoCheckInNewObjects);

                // The select runs now, before the batch. It finds objects that have a non-deleted
                // row of type 1 in a non-zero view and hands them to
                // DeleteApplicabilityIntervalsWriter. Groups with a Complex hierarchy are excluded
                // here.
                if (parameterGroup.SupportsApplicability && parameterGroup.HierarchyType != ParameterGroupHierarchyType.Complex)
                {
                    SelectQueryBuilder query = SelectQueryBuilder.Create(parameterGroup, Database)
                        .AddField(SystemFields.ObjectID)
                        .WithTerm(SystemFields.ObjectRowType, OperationType.Equal, 1)
                        .WithTerm(SystemFields.Deleted, OperationType.Equal, 0)
                        .WithTerm(SystemFields.ClientViewID, OperationType.NotEqual, 0)
                        .WithOneOfTerm(SystemFields.ObjectID, undoObjectIds);

                    DeleteApplicabilityIntervalsWriter.Delete(this, parameterGroup, query.Get<List<int>>(true));
                }

                if (parameterGroup.HierarchyType == ParameterGroupHierarchyType.Complex && undoObjectIds.Count > 0)
                {
                    // Complex hierarchies also need their hierarchy-group rows removed. This is
                    // skipped when the segment has no ids.
                    BuildQueryUndoCheckOutHierarchyGroup(revertBatch, parameterGroupsGateway, parameterGroup, undoObjectIds, clientViewIdsQuery, allAvailableClientViewIds);
                }

                // Selects the keys of every row of these objects, in any view or state, to find
                // desktop entries. Read now: the batch deletes the copies' rows before this delete.
                SelectQueryBuilder multiobjectReferenceRowsQuery = SelectQueryBuilder.Create(parameterGroup, Database);
                multiobjectReferenceRowsQuery
                    .AddField(SystemFields.Key);

                multiobjectReferenceRowsQuery.Where
                    .AddOneOfTerm(SystemFields.ObjectID, undoObjectIds);

                // Removes this reference group's desktop entries whose ObjectPK is one of the keys
                // read above, limited to the user's working views or, without a restriction, to
                // every non-zero view.
                DeleteQueryBuilder queryDeleteMultiobjectReferenceRows = DeleteQueryBuilder.Create<SystemTables>(SystemTables.Desktop, Database)
                    .SetQueryName("E348B33A-0872-4556-81B0-F2EE7C82D957")
                    .WithTerm(Fields.Desktop.GroupID, OperationType.Equal, revertedReferenceId)
                    .WithOneOfTerm(Fields.Desktop.ObjectPK, multiobjectReferenceRowsQuery.Get<List<int>>(true))
                    .WithTermIf(allAvailableClientViewIds, Fields.Desktop.ClientViewID, OperationType.NotEqual, 0)
                    .WithOneOfTermIf(!allAvailableClientViewIds, Fields.Desktop.ClientViewID, clientViewIdsQuery);

                revertBatch.AddQuery(queryDeleteMultiobjectReferenceRows);
            }
            else // Отменяется подчиненная группа (кросслинки, индексы, маппинги, таблицы, неограниченные ссылки) для ветви жизненного цикла версии
            {
                // For a subordinate group the master ids come from what the master table
                // registered earlier in this segment. If the master was not registered, the list
                // stays empty.
                List<int> undoMasterObjectIds;
                ParameterGroup masterReferenceGroup = null;

                if (affectedReferenceObjects.ContainsGroup(parameterGroup.MasterGroupId))
                {
                    undoMasterObjectIds = affectedReferenceObjects.GetGroupObjects(parameterGroup.MasterGroupId);
                    masterReferenceGroup = parameterGroupsGateway.GetParameterGroup(parameterGroup.MasterGroupId, true);
                }
                else
                {
                    undoMasterObjectIds = new List<int>();
                }

                // Hierarchy tables derive their ids through the master and then return early, so
                // they get no cross-link, signature or remark handling in this method.
                if (parameterGroup.GroupType == ParameterGroupType.HierarchyTable)
                {
                    if (masterReferenceGroup is null || undoMasterObjectIds.Count == 0)
                        return;

                    // Joins the master's rows to hierarchy rows whose HierarchicalID is the master
                    // object, in the same client view and row type. Only master objects being
                    // undone in the user's views are used.
                    SelectQueryBuilder query = SelectQueryBuilder.Create(this.Table(masterReferenceGroup, true), Database)
                        .SetQueryName("52EB06AC-1F31-49CD-BD4C-115FC5EFC43E")
                        .WithNoLock()
                        .AddField(parameterGroup, SystemFields.ObjectID)
                        .WithOneOfTerm(masterReferenceGroup, SystemFields.ObjectID, undoMasterObjectIds)
                        .WithOneOfTerm(masterReferenceGroup, SystemFields.ClientViewID, clientViewIdsQuery);
                    // Distinct keeps an id that joins from several master rows from appearing more
                    // than once.
                    query.Distinct = true;

                    Join joinHierarchy = query.AddJoin(this.Table(parameterGroup, true), JoinType.Inner);
                    joinHierarchy.On.AddTerm(masterReferenceGroup, SystemFields.ObjectID, OperationType.Equal, parameterGroup, SystemFields.HierarchicalID);
                    joinHierarchy.On.AddTerm(masterReferenceGroup, SystemFields.ClientViewID, OperationType.Equal, parameterGroup, SystemFields.ClientViewID);
                    joinHierarchy.On.AddTerm(masterReferenceGroup, SystemFields.ObjectRowType, OperationType.Equal, parameterGroup, SystemFields.ObjectRowType);

                    undoObjectIds.AddRange(query.Get<List<int>>(true));

                    // Registered under the hierarchy table's own id, so later link groups of this
                    // segment can find these objects as undone ids.
                    affectedReferenceObjects.AddObjects(parameterGroup.Key.Id, undoObjectIds);
                    return;
                }
            }

            // Only the reverted main group reaches this point with ids. Other subordinate tables
            // arrive with an empty list, so for them only the signature query is queued.
            if (undoObjectIds.Count > 0)
            {
                // Восстанавливаем связи прав
                BuildQueryRestoreAccessRightsLinks(revertBatch, parameterGroup, undoObjectIds);

                // Cross-links whose slave is one of these objects and that were marked deleted in
                // the user's views (with no delete change list) get both view markers set back to
                // 0.
                FieldValuesQueryBuilder restoreCrossLinksQuery = UpdateQueryBuilder.Create<SystemTables>(SystemTables.CrossLinks, this.Database)
                    .SetQueryName("05B002FC-CFD6-4666-A7F3-AF47118F9857")
                    .SetFieldValue(Fields.CrossLinks.AddedClientViewID, 0)
                    .SetFieldValue(Fields.CrossLinks.DeletedClientViewID, 0)
                    .WithTerm(Fields.CrossLinks.SlaveGroupID, OperationType.Equal, parameterGroup.Key.Id)
                    .WithOneOfTerm(Fields.CrossLinks.SlaveID, undoObjectIds)
                    .WithTerm(Fields.CrossLinks.DeleteChangeListID, OperationType.Equal, 0)
                    .WithOneOfTerm(Fields.CrossLinks.DeletedClientViewID, clientViewIdsQuery);

                revertBatch.AddQuery(restoreCrossLinksQuery);
            }

            // Удаляем подписи
            BuildQueryDeleteSignatures(revertBatch, parameterGroup);

            if (undoObjectIds.Count > 0)
            {
                DeleteRemarksOfObjectsWriter.DeleteIfThereIsNoActualVersionOfObject(this, parameterGroup, this.Database, undoObjectIds);
            }
        }

        /// <summary>
        /// Handles one link group for one segment, on its master side and its slave side. Deletions
        /// and restorations of link rows go into a local batch that is executed at the end of this
        /// method. That happens before UndoCheckOut runs the shared batch, while the restoring
        /// inserts are queued into revertBatch.
        /// </summary>
        private void UndoCheckoutLink(int revertedReferenceId, Batch revertBatch, ParameterGroup sourceReference, ParameterGroup linkGroup, ParameterGroupsWithIdentifiers<int> affectedReferenceObjects, SelectQueryBuilder clientViewIdsQuery)
        {
            Batch undoCheckOutLinks = new Batch(this.Database);
            bool someLinksCheckedOut = false;

            // A link whose master and slave group are the same is a self-link.
            bool isSelfLink = linkGroup.SlaveGroupId == linkGroup.MasterGroupId;

            // For a double-direction self-link, the inserted links are added with needReverse
            // false.
            bool skipSelfLinkWhenMasterGroupAndSlaveGroupEquals = linkGroup.DoubleDirectionLink && isSelfLink;

            // Using a set means a self-link has only one group, so the loop below runs once for
            // it.
            HashSet<int> uniqueGroups = new HashSet<int>() { linkGroup.MasterGroupId, linkGroup.SlaveGroupId };

            foreach (int groupId in uniqueGroups)
            {
                // Decides whether the objects are matched on the link's master column or its slave
                // column.
                bool isMaster = groupId == linkGroup.MasterGroupId;
                // Skips a side whose group registered no objects in this segment.
                if (!affectedReferenceObjects.ContainsGroup(groupId))
                    continue;

                List<int> undoObjectIds = affectedReferenceObjects.GetGroupObjects(groupId);
                if (undoObjectIds.Count == 0)
                    continue;

                // Links to any reference live in the CrossLinks table and are matched by LinkID,
                // MasterGroupID and MasterID. These filters are the same for whichever side is
                // being processed.
                if (linkGroup.LinkType == LinkType.AnyReference)
                {
                    // Loads the links added in the user's working views, so that
                    // BatchAddDeleteLinksQuery can queue their access-related deletion before the
                    // link rows themselves are deleted.
                    IList<SimpleLink> infiniteLinks = ReferenceSimpleObjectsLoader.LoadSimpleAnyLinks(SelectQueryBuilder.Create(SystemTables.CrossLinks, Database)
                                            .SetQueryName("AC5379E8-5C1A-4FC4-B9E9-4F33B0C6A94F")
                                            .WithNoLock()
                                            .WithTerm(Fields.CrossLinks.LinkID, OperationType.Equal, linkGroup.Key.Id)
                                            .WithTerm(Fields.CrossLinks.MasterGroupID, OperationType.Equal, linkGroup.MasterGroupId)
                                            .WithOneOfTerm(Fields.CrossLinks.MasterID, undoObjectIds)
                                            .WithOneOfTerm(Fields.CrossLinks.AddedClientViewID, clientViewIdsQuery));
                    LinkInheritedAccessHelper.BatchAddDeleteLinksQuery(undoCheckOutLinks, this.Database, infiniteLinks);

                    DeleteQueryBuilder deleteChosenReferenceLinksQuery = DeleteQueryBuilder.Create<SystemTables>(SystemTables.CrossLinks, Database)
                        .SetQueryName("C64F522F-CFFA-4174-85EA-C694B198C955")
                        .WithTerm(Fields.CrossLinks.LinkID, OperationType.Equal, linkGroup.Key.Id)
                        .WithTerm(Fields.CrossLinks.MasterGroupID, OperationType.Equal, linkGroup.MasterGroupId)
                        .WithOneOfTerm(Fields.CrossLinks.MasterID, undoObjectIds)
                        .WithOneOfTerm(Fields.CrossLinks.AddedClientViewID, clientViewIdsQuery);

                    undoCheckOutLinks.AddQuery(deleteChosenReferenceLinksQuery);

                    // The loader receives user id 0 when the session is an administrator and
                    // AccessGateway.AccessRightsChecksAdmins is false; otherwise it receives the
                    // current UserId.
                    IList<SimpleLink> linksToRestore =
                        ReferenceSimpleObjectsLoader.LoadAnyReferenceLinksToUndo
                        (
                            Database,
                            linkGroup.MasterGroupId,
                            undoObjectIds,
                            true,
                            Session.Access.IsAdministrator && !AccessGateway.AccessRightsChecksAdmins ? 0 : UserId,
                            linkGroup.Key.Id
                        );
                    // Queued into revertBatch, not undoCheckOutLinks, so these inserts run only
                    // when UndoCheckOut executes the shared batch, after this method's local
                    // batch.
                    LinkInheritedAccessHelper.BatchAddInsertLinksQuery(revertBatch, this.Database, linksToRestore, needReverse: !skipSelfLinkWhenMasterGroupAndSlaveGroupEquals);

                    // Cross-links marked deleted in the user's views are restored by setting both
                    // their added and deleted view markers back to 0.
                    FieldValuesQueryBuilder restoreAnyLinksQuery = UpdateQueryBuilder.Create<SystemTables>(SystemTables.CrossLinks, Database)
                        .SetQueryName("7277091C-F3B9-4C53-9D99-86A5749AFF1B")
                        .SetFieldValue(Fields.CrossLinks.AddedClientViewID, 0)
                        .SetFieldValue(Fields.CrossLinks.DeletedClientViewID, 0)
                        .WithTerm(Fields.CrossLinks.LinkID, OperationType.Equal, linkGroup.Key.Id)
                        .WithTerm(Fields.CrossLinks.MasterGroupID, OperationType.Equal, linkGroup.MasterGroupId)
                        .WithOneOfTerm(Fields.CrossLinks.MasterID, undoObjectIds)
                        .WithOneOfTerm(Fields.CrossLinks.DeletedClientViewID, clientViewIdsQuery);

                    undoCheckOutLinks.AddQuery(restoreAnyLinksQuery);
                }
                else
                {
                    // Limited links first get a query that restores those marked as deleted, built
                    // by DesktopLimitedLinksQueryBuilder for this side.
                    if (linkGroup.IsLinkLimited)
                    {
                        DesktopLimitedLinksQueryBuilder linksQueryBuilder = new DesktopLimitedLinksQueryBuilder(this, linkGroup);
                        linksQueryBuilder.BuildRestoreMarkedAsDeletedLimitedLinkQuery(undoCheckOutLinks, isMaster, undoObjectIds);
                    }

                    // Selects the link rows that were added in the user's working views on this
                    // side, so their inherited-access cleanup can be queued.
                    SelectQueryBuilder linksQueryBuilderOfObjectsDeletedInRevertedCheckin = SelectQueryBuilder.Create(linkGroup, this.Database)
                            .SetQueryName("496488F0-7DE8-4D35-A170-8E94587F467F")
                            .WithNoLock()
                            .WithOneOfTerm(isMaster ? LinkSystemFields.MasterID : LinkSystemFields.SlaveID, undoObjectIds)
                            .WithOneOfTerm(LinkSystemFields.AddedClientViewID, clientViewIdsQuery);

                    IList<SimpleLink> undoDeletedLinks = ReferenceSimpleObjectsLoader.LoadSimpleLinks(Database, linkGroup.Key.Id, linksQueryBuilderOfObjectsDeletedInRevertedCheckin);
                    LinkInheritedAccessHelper.BatchAddDeleteLinksQuery(undoCheckOutLinks, this.Database, undoDeletedLinks);

                    LinkSystemFields linkObjectField = isMaster ? LinkSystemFields.MasterID : LinkSystemFields.SlaveID;

                    // Deletes the same added rows from the link table itself.
                    DeleteQueryBuilder queryDeleteLinks = DeleteQueryBuilder.Create(linkGroup, this.Database)
                        .SetQueryName("A1948C90-B286-47BC-AAA5-FB4196931C73")
                        .WithOneOfTerm(linkObjectField, undoObjectIds)
                        .WithOneOfTerm(LinkSystemFields.AddedClientViewID, clientViewIdsQuery);

                    // Удаляем неограниченные ссылки на отменяемые объекты
                    if (!isSelfLink && linkGroup.LinkVisibility != LinkVisibility.SlaveOnly && linkGroup.GetSlaveGroupId() == revertedReferenceId)
                    {
                        // Adds a NOT EXISTS condition: a link row is deleted only when no row of
                        // its object in the source reference has Deleted = 1. The condition
                        // applies only to non-self links not limited to SlaveOnly visibility whose
                        // slave group is the reverted reference.
                        SelectQueryBuilder queryCheckReferencedObjectAbsence = SelectQueryBuilder.Create(sourceReference, this.Database)
                            .AddValueField(1)
                            .WithTerm(sourceReference.TableName, SystemFields.ObjectID, OperationType.Equal, linkGroup.TableName, linkObjectField)
                            .WithTerm(SystemFields.Deleted, OperationType.Equal, 1);

                        queryDeleteLinks.Where.AddOneOfNotExistsTerm(queryCheckReferencedObjectAbsence);
                    }

                    undoCheckOutLinks.AddQuery(queryDeleteLinks);

                    // Восстановление удаленных вставкой ссылок
                    IList<SimpleLink> linksToRestore = ReferenceSimpleObjectsLoader.LoadLinksToUndo(Database, linkGroup.Key.Id, undoObjectIds, isMaster, Session.Access.IsAdministrator && !AccessGateway.AccessRightsChecksAdmins ? 0 : UserId);
                    // As with links to any reference, the restoring inserts go into the shared
                    // batch and run after the local batch.
                    LinkInheritedAccessHelper.BatchAddInsertLinksQuery(revertBatch, this.Database, linksToRestore, needReverse: !skipSelfLinkWhenMasterGroupAndSlaveGroupEquals);

                    // Link rows marked deleted in the user's views on this side are restored by
                    // setting both view markers back to 0.
                    FieldValuesQueryBuilder queryRestoreLinks = UpdateQueryBuilder.Create(linkGroup, this.Database)
                        .SetQueryName("190CF15B-36F7-4689-A8F3-0821CB91C5A1")
                        .SetFieldValue(LinkSystemFields.AddedClientViewID, 0)
                        .SetFieldValue(LinkSystemFields.DeletedClientViewID, 0)
                        .WithOneOfTerm(isMaster ? LinkSystemFields.MasterID : LinkSystemFields.SlaveID, undoObjectIds)
                        .WithOneOfTerm(LinkSystemFields.DeletedClientViewID, clientViewIdsQuery);

                    undoCheckOutLinks.AddQuery(queryRestoreLinks);
                }

                // Set only when some side had ids, so an empty segment executes nothing.
                someLinksCheckedOut = true;
            }

            // Executed immediately with its own retry handler and outside the shared batch, so a
            // later failure of the shared batch does not undo these statements.
            if (someLinksCheckedOut)
                ServerRequest.Execute(() => undoCheckOutLinks.Execute("UNDO_CHECKOUT_LINK", IsolationLevel.Unspecified), RequestHandler.Retry(Database, 4, 4000));
        }

        /// <summary>
        /// Строит запрос для вставки ссылок с правом, которые были удалены в восстанавливаемых объектах, которые были извлечены в режиме единственного извлечения
        /// </summary>
        /// <param name="revertBatch">Пакет, в который записываются запросы на отмену</param>
        /// <param name="revertedParameterGroup">Группа параметров восстанавливаемого объекта</param>
        /// <param name="undoObjectIds">Идентификаторы восстанавливаемых объектов</param>
        private void BuildQueryRestoreAccessRightsLinks(Batch revertBatch, ParameterGroup revertedParameterGroup, List<int> undoObjectIds)
        {
            // Loads restorable links for this group with no link filter (null). Administrators get
            // user id 0 under the same rule that UndoCheckoutLink uses.
            var linksToRestore = ReferenceSimpleObjectsLoader.LoadAnyReferenceLinksToUndo
            (
                Database,
                revertedParameterGroup.Key.Id,
                undoObjectIds,
                false,
                Session.Access.IsAdministrator && !AccessGateway.AccessRightsChecksAdmins ? 0 : UserId,
                null
            );

            // Uses this group's own DoubleDirectionLink flag and its master and slave groups to
            // decide whether inserted links are reversed.
            bool skipSelfLinkWhenMasterGroupAndSlaveGroupEquals = revertedParameterGroup.DoubleDirectionLink && (revertedParameterGroup.MasterGroupId == revertedParameterGroup.SlaveGroupId);
            LinkInheritedAccessHelper.BatchAddInsertLinksQuery(revertBatch, this.Database, linksToRestore, needReverse: !skipSelfLinkWhenMasterGroupAndSlaveGroupEquals);
            // These cache removals happen at once, not through the deferred actions, so they run
            // before the batch is executed.
            ChildObjectsCache.RemoveObjectsFromCache(revertedParameterGroup.Key.Id, undoObjectIds, false);
            CachedObjectActionsManager.Instance.ReferenceObjectsDeleted(Database, revertedParameterGroup.Key.Id, undoObjectIds);
        }

        /// <summary>
        /// Строит запрос для удаления подписи восстанавливаемого объекта
        /// </summary>
        /// <param name="revertBatch">Пакет, в который записываются запросы на отмену</param>
        /// <param name="revertedParameterGroup">Группа параметров восстанавливаемого объекта</param>
        private void BuildQueryDeleteSignatures(Batch revertBatch, ParameterGroup revertedParameterGroup)
        {
            // Groups without signature support get no query.
            if (!revertedParameterGroup.SupportsSignature)
                return;

            // Selects the signatures of this reference whose ObjectPK has no matching row in the
            // reference table, using a left join filtered on a null reference PK. The statement is
            // queued after the table's delete, so it runs against the table as the batch has
            // changed it by then.
            SelectQueryBuilder queryReferenceRows = SelectQueryBuilder.Create(SystemTables.Signatures, "signatures", this.Database);
            queryReferenceRows
                .AddField(queryReferenceRows.Field("signatures", Fields.Signatures.PK))
                .WithTerm(queryReferenceRows.Field("signatures", Fields.Signatures.ReferenceID), OperationType.Equal, revertedParameterGroup.Key.Id)
                .WhenIsNull(queryReferenceRows.Field("reference", SystemFields.PK));
            queryReferenceRows.AddJoin(revertedParameterGroup, "reference", JoinType.LeftOuter).JoinWithNoLock().On
                .AddTerm(queryReferenceRows.Field("reference", SystemFields.PK), "=", queryReferenceRows.Field("signatures", Fields.Signatures.ObjectPK));

            DeleteQueryBuilder queryDeleteFiles = DeleteQueryBuilder.Create(SystemTables.Signatures, this.Database)
                .SetQueryName("4503D750-AA28-480C-AECB-2E7F5EF8744E")
                .WithOneOfTerm(Fields.Signatures.PK, queryReferenceRows);

            revertBatch.AddQuery(queryDeleteFiles);
        }

        /// <summary>
        /// Строит запрос для очистки прав для восстанавливаемого объекта если он только что был извлечен
        /// </summary>
        /// <param name="revertBatch">Пакет, в который записываются запросы на отмену</param>
        /// <param name="revertedParameterGroup">Группа параметров восстанавливаемого объекта</param>
        /// <param name="revertedReferenceId">Идентификатор основной группы</param>
        /// <param name="undoObjectIds">Идентификаторы восстанавливаемых объектов</param>
        /// <param name="undoOnlyNewObjects">Будут ли восстановлены только объекты, которые только что были созданы в текущей операции извлечения</param>
        private void BuildQueryCleanRights(Batch revertBatch, ParameterGroup revertedParameterGroup, int revertedReferenceId, List<int> undoObjectIds, bool undoOnlyNewObjects)
        {
            // Runs only when every object of the segment was new. If even one object has a stored
            // row, rights and caches are left untouched.
            if (!undoOnlyNewObjects)
                return;

            // This removal runs now with its last argument true, unlike the deferred removal in
            // UndoCheckoutTable.
            ChildObjectsCache.RemoveObjectsFromCache(revertedReferenceId, undoObjectIds, true);
            CachedObjectActionsManager.Instance.ReferenceObjectsDeleted(Database, revertedReferenceId, undoObjectIds);

            // Удаляем права и ограниченные ссылки на созданные объекты
            Query preparedPurgeObjectsQuery = LinkInheritedAccessHelper.xPreparePurgeObjectsQuery
                    (
                        Database,
                        revertedReferenceId,
                        undoObjectIds,
                        check4SingleVersions: false
                    );
            // A null purge query means there is nothing to purge, and then the query that sets
            // access object ids to 0 is not built either.
            if (preparedPurgeObjectsQuery is not null)
            {
                revertBatch.AddQuery(preparedPurgeObjectsQuery);

                // Проставляем у объектов, которые наследуют свои права - 0
                Query preparedUpdateObjectsQuery = LinkInheritedAccessHelper.xPrepareUpdateAccessObjectsQuery
                        (
                            Database,
                            revertedReferenceId,
                            undoObjectIds,
                            accessObjectID: 0
                        );
                if (preparedUpdateObjectsQuery is not null)
                {
                    revertBatch.AddQuery(preparedUpdateObjectsQuery);
                }
            }

            // Для записи обновим кэш доступа
            if (revertedParameterGroup.IsTable
                    && revertedParameterGroup.Key.Id == revertedReferenceId
                    && revertedParameterGroup.IsAccessEnabled())
            {
                // The access rights cache is cleared immediately. Because this method is called
                // only for the reverted group itself, the id check is always met and only IsTable
                // and IsAccessEnabled decide.
                AccessRightsCacheGateway.DeleteObjects(this.Database, revertedReferenceId, undoObjectIds);
            }
        }

        /// <summary>
        /// Строит запрос для удаления макрообработчиков, которые были созданы под удаляемыми объектами групп Макросы, Записи системы
        /// </summary>
        /// <param name="revertBatch">Пакет, в который записываются запросы на отмену</param>
        /// <param name="revertedParameterGroup">Группа параметров восстанавливаемого объекта</param>
        /// <param name="undoObjectIds">Идентификаторы восстанавливаемых объектов</param>
        private void BuildQueryDeleteMacroHandlers(Batch revertBatch, ParameterGroup revertedParameterGroup, List<int> undoObjectIds)
        {
            // Only the system Macros group has handlers to delete; every other group returns here.
            if (revertedParameterGroup.Key.Guid != SystemParameterGroups.Macros)
                return;

            // Despite its name, this selects the ObjectGuid of the macros' non-deleted object rows
            // (row type 1) in the session's ClientViewId. These guids are matched against handler
            // ids.
            SelectQueryBuilder availableClientViewIdsQuery = SelectQueryBuilder.Create(revertedParameterGroup, Database)
                .WithNoLock()
                .AddField(SystemFields.ObjectGuid)
                .WithTerm(SystemFields.Deleted, OperationType.Equal, 0)
                .WithTerm(SystemFields.ClientViewID, OperationType.Equal, ClientViewId)
                .WithTerm(SystemFields.ObjectRowType, OperationType.Equal, 1)
                .WithOneOfTerm(SystemFields.ObjectID, undoObjectIds);

            // Deletes type 0 event handlers whose HandlerID is one of those guids. It is queued
            // before the update and delete of the table rows, so the subquery still sees the rows
            // in the session's view.
            DeleteQueryBuilder queryDeleteApplemacro = DeleteQueryBuilder.Create(SystemTables.EventHandlers, this.Database)
                .SetQueryName("3D2A90C4-6190-4DE0-AF04-590E6B155151")
                .WithTerm(Fields.EventHandlers.Type, OperationType.Equal, 0)
                .WithOneOfTerm(Fields.EventHandlers.HandlerID, availableClientViewIdsQuery);

            revertBatch.AddQuery(queryDeleteApplemacro);
        }

        /// <summary>
        /// Removes the hierarchy-group rows that belong to the undone objects of a Complex
        /// hierarchy. It then passes the collected record keys and guids to the other
        /// BuildQueryUndoCheckOutHierarchyGroup overload.
        /// </summary>
        private void BuildQueryUndoCheckOutHierarchyGroup
            (
                Batch revertBatch,
                ParameterGroupsGateway parameterGroupsGateway,
                ParameterGroup revertedParameterGroup,
                List<int> objectKeys,
                SelectQueryBuilder clientViewIdsQuery,
                bool allAvailableClientViewIds
            )
        {
            // Starts as all the given ids and is narrowed below when some objects have deleted
            // rows.
            ICollection<int> objectKeysForGroup = objectKeys;

            // Without a hierarchy group there is nothing to clean.
            ParameterGroup hierarchyParameterGroup = parameterGroupsGateway.GetHierarchyGroup(revertedParameterGroup.Key.Id, false);
            if (hierarchyParameterGroup == null)
                return;

            // Runs now, before the batch, and finds objects that have a row with Deleted = 1 in
            // the views being reverted.
            List<int> undoObjectIdsByUnresolvedObjects = SelectQueryBuilder.Create(revertedParameterGroup, Database)
                    .AddField(SystemFields.ObjectID)
                    .WithTerm(SystemFields.Deleted, OperationType.Equal, 1)
                    .WithOneOfTerm(SystemFields.ObjectID, objectKeys)
                    .WithTermIf(allAvailableClientViewIds, SystemFields.ClientViewID, OperationType.NotEqual, 0)
                    .WithOneOfTermIf(!allAvailableClientViewIds, SystemFields.ClientViewID, clientViewIdsQuery)
                    .Get<List<int>>(true);

            // Objects with such a row are excluded. For example, ids {5, 6, 7} with a deleted row
            // for 6 leave {5, 7}, and if every id is excluded the method returns.
            if (undoObjectIdsByUnresolvedObjects.Count > 0)
            {
                HashSet<int> objectKeysWithoutUnresolvedObjects = new HashSet<int>(objectKeys);

                objectKeysWithoutUnresolvedObjects.ExceptWith(undoObjectIdsByUnresolvedObjects);

                if (objectKeysWithoutUnresolvedObjects.Count == 0)
                    return;

                objectKeysForGroup = objectKeysWithoutUnresolvedObjects;
            }

            // Instance data of the remaining objects is removed while the queries are being built,
            // not through revertBatch.
            if (revertedParameterGroup.SupportsObjectsInstances)
            {
                InstancesGateway instancesGateway = new InstancesGateway(revertedParameterGroup, this);
                instancesGateway.RemoveInstanceData(objectKeysForGroup.ToList());
            }

            // Получаем ключи объектов, попадающих в группу
            Union knownObjects = new Union(Database);
            knownObjects.AddSelect(hierarchyParameterGroup)
                .AddField(SystemFields.HierarchyRecordID)
                .AddField(SystemFields.ObjectGuid)
                .WithTerm(SystemFields.Deleted, OperationType.Equal, 0)
                .WithOneOfTerm(SystemFields.ClientViewID, clientViewIdsQuery)
                .WithOneOfTerm(SystemFields.ObjectID, objectKeysForGroup);

            knownObjects.AddSelect(hierarchyParameterGroup)
                .AddField(SystemFields.HierarchyRecordID)
                .AddField(SystemFields.ObjectGuid)
                .WithTerm(SystemFields.Deleted, OperationType.Equal, 0)
                .WithOneOfTerm(SystemFields.ClientViewID, clientViewIdsQuery)
                .WithOneOfTerm(SystemFields.ParentID, objectKeysForGroup);

            // Maps HierarchyRecordID (column 0) to ObjectGuid (column 1). If no row is found,
            // nothing is queued.
            Dictionary<int, Guid> objectKeysGroup = knownObjects.ExecuteDictionary<int, Guid>(0, 1, true, true);
            if (objectKeysGroup.Count == 0)
                return;

            // The record ids are deleted in chunks no larger than the database's MaxRowsPerDelete,
            // with one delete query per chunk.
            foreach (var partOfObjectKeysGroup in objectKeysGroup.Keys.SplitBySegments(this.Database.Features.MaxRowsPerDelete))
            {
                DeleteQueryBuilder queryDeleteHierarchyGroup = DeleteQueryBuilder.Create(hierarchyParameterGroup, this.Database);
                queryDeleteHierarchyGroup.Where.AddOneOfTerm(SystemFields.HierarchyRecordID, partOfObjectKeysGroup);
                revertBatch.AddQuery(queryDeleteHierarchyGroup);
            }

            BuildQueryUndoCheckOutHierarchyGroup(revertBatch, hierarchyParameterGroup, objectKeysGroup, parameterGroupsGateway, revertedParameterGroup.Key.Id);
        }

        #endregion
    }
}
