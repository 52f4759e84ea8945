/*
 * Deletes reference objects of one parameter group, either by physically removing their rows and
 * dependent data or by marking them as moved to the recycle bin. The public DeleteRecord and
 * DeleteRecords run group-specific validations and access checks, read parent ids and prototype
 * status, and update references held by other groups. They then call the private DeleteRecords,
 * which removes duplicate ids, splits the ids into segments of at most MaxInListItemsCount and
 * passes each segment to DeleteRecordsPart. DeleteRecordsPart sorts rows into partial, recycle-bin
 * and physical deletions, deletes children recursively and runs the delete queries as a retried
 * batch. A caller-owned deletedObjects set collects every id that was removed or moved to the bin,
 * including children, and the public methods use it afterwards for notifications, access-right
 * cleanup, cache eviction and recomputing object orders.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Profiler;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Logging;
using AccessesLog = SelroLia.DOCs.Data.Logging.AccessesLog;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Cache.References;
using SelroLia.DOCs.DatabaseObjects.Gateways.Logging;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.DatabaseObjects.ServerEvents;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference
{
    /// <summary>
    /// Holds no state of its own apart from the shared column-existence cache. Every method takes
    /// the ReferenceGateway that supplies the group, database, session, client view and access
    /// gateway.
    /// </summary>
    internal static class DeleteRecordsWriter
    {
        /// <summary>
        /// Used only in the recycle-bin update, to decide whether the DeletedOnBehalfOf and
        /// DeletedByCredentialId columns exist in the group table before values are written to
        /// them.
        /// </summary>
        private static readonly TableColumnsExistCache _columnsCache = TableColumnsExistCache.Instance;

        /// <summary>
        /// Deletes a single object and returns whether its deletion succeeded, together with the
        /// recomputed orders of its parent's children. checkEditingRemarkAccess is passed down to
        /// DeleteRemarkWriter.Delete for every segment, including the recursive deletion of
        /// children.
        /// </summary>
        public static DeleteOperationResult DeleteRecord(
          ReferenceGateway gateway,
          int objectId,
          bool forceDelete,
          bool checkEditingRemarkAccess = true)
        {
            // The three validations throw a fault before anything is changed, and each returns at
            // once unless the gateway's group is the specific system group it guards.
            IReadOnlyCollection<int> objectIds = new[] { objectId };
            ValidateMasterDataServers(gateway, objectIds);
            ValidateCharacteristicObjects(gateway, objectIds);
            ValidateDeleteStructureVariants(gateway, objectIds);
            // A partial object skips the design-context access check and the conflict update here,
            // and later skips child deletion, link deletion and table-row deletion in
            // DeleteRecordsPart.
            bool isPartial = RecordsIdReader.GetIsObjectPartial(gateway.Database, gateway.Group, false, objectId);
            if (!isPartial)
                ObjectAccessManager.ValidateDesignContextAccess(gateway, objectId, 0);
            HashSet<int> deletedObjects = new HashSet<int>();
            DeleteOperationResult operationResult = new DeleteOperationResult();
            bool isPrototype = false;
            // The parent is read only for ordered groups, and only a Simple hierarchy yields a
            // real parent id; other hierarchies give 0 but may still set isPrototype. Without
            // order support, parentId stays 0 and isPrototype stays false when orders are
            // recomputed at the end.
            int parentId = gateway.Group.SupportsOrder ? DeleteRecordsWriter.GetParentId(gateway, objectId, out isPrototype) : 0;
            // Read before deletion because afterwards the rows linking children to parents are
            // gone. The value is null when the child cache is disabled or the group has no
            // hierarchy.
            HashSet<int> parentIdsForDelete = ChildObjectsCache.Enabled && gateway.Group.HierarchyType != ParameterGroupHierarchyType.None ? ObjectsCacheReader.GetParentIdsForDelete(gateway, (IReadOnlyCollection<int>)new[] { objectId }) : (HashSet<int>)null;
            // Runs before the rows are deleted, because ResetConfiguratorGuids reads the
            // ConfiguratorGuid column of the rows that are about to be removed.
            DeleteRecordsWriter.UpdateLinkedReferences(gateway, (IReadOnlyCollection<int>)new[] { objectId });
            if (!isPartial)
                DeleteRecordsWriter.UpdateConflictsForSubstitutedObjects(gateway, (IReadOnlyCollection<int>)new[] { objectId });
            // The private overload fills deletedObjects with the requested id plus any children
            // and recycle-bin children that were actually removed or marked.
            operationResult.IsDeleted = DeleteRecordsWriter.DeleteRecords(gateway, (IReadOnlyCollection<int>)new[] { objectId }, deletedObjects, forceDelete, isPartial, checkEditingRemarkAccess);
            if (gateway.Group.HierarchyType != ParameterGroupHierarchyType.None)
            {
                // Evicts the requested id even if deletion returned false, so the child cache does
                // not keep serving it.
                ChildObjectsCache.RemoveObjectsFromCache(gateway.Group.Key.Id, (IReadOnlyCollection<int>)new[] { objectId }, forceDelete);
                CachedObjectActionsManager.Instance.ReferenceObjectDeleted(gateway.Database, gateway.Group.Key.Id, objectId);
            }
            if (!gateway.Group.SupportsDesktop)
            {
                // Checked once so the loop does not ask for every id; a missing
                // ServerEventsManager counts as having no handlers.
                bool hasDeleteHandlers = ServerEventsManager.Instance?.ContainsHandler(gateway.Group.Key.Id, ServerEventType.Deleted) ?? false;
                // Notifications and server events cover every id in deletedObjects, so children
                // and objects moved to the recycle bin are reported as deleted too.
                foreach (int deletedObjectId in deletedObjects)
                {
                    NotificationManager.Notify(NotificationType.Objects, gateway.Group.Key.Id, deletedObjectId, deletedObjectId, ChangeType.Deleted, gateway.ClientViewId, true);
                    if (hasDeleteHandlers)
                        ServerEventsManager.Instance.ServerEventRaised(gateway.Group.Key.Id, deletedObjectId, (ChangedReferenceData)null, ServerEventType.Deleted);
                }
            }
            // Access rights are dropped only when the group has no recycle bin, because with a
            // recycle bin the marked objects still exist and may be restored.
            if (gateway.Group.IsAccessEnabled() && !gateway.Group.SupportsRecycleBin)
                gateway.AccessGateway.DeleteAccessRights(gateway.Group.Key.Id, deletedObjects, false, false);
            AccessRightsCacheGatewayQueries.TryExecuteFullRefresh(gateway.Database, gateway.Group);
            // For the Users system group, each deleted user is also removed from the access-rights
            // cache, one call per id.
            if (gateway.Group.Key.Guid == SystemParameterGroups.Users)
            {
                foreach (int deletedObjectId in deletedObjects)
                    AccessRightsCacheGateway.DeleteUser(gateway.Database, deletedObjectId);
            }
            if (gateway.Group.HierarchyType != ParameterGroupHierarchyType.None)
            {
                // Parents are evicted with false and the deleted ids with forceDelete, so parents
                // reload their child lists while the deleted ids leave the cache.
                ChildObjectsCache.RemoveObjectsFromCache(gateway.Group.Key.Id, parentIdsForDelete, false);
                ChildObjectsCache.RemoveObjectsFromCache(gateway.Group.Key.Id, deletedObjects, forceDelete);
                CachedObjectActionsManager.Instance.ReferenceObjectsDeleted(gateway.Database, gateway.Group.Key.Id, parentIdsForDelete);
                CachedObjectActionsManager.Instance.ReferenceObjectsDeleted(gateway.Database, gateway.Group.Key.Id, deletedObjects);
            }
            ReferenceCacheUpdater.OnDeleteObjects(gateway.Group, gateway.Database, deletedObjects);
            // Orders are recomputed only when deletion succeeded, under the single parent id found
            // earlier, which is 0 outside a Simple hierarchy.
            if (operationResult.IsDeleted)
                operationResult.NewOrders = UpdateRecordsWriter.UpdateObjectOrders(gateway, new[] { parentId }, isPrototype);
            return operationResult;
        }

        /// <summary>
        /// Deletes a set of objects. Empty input returns a default result and a single id is handed
        /// to DeleteRecord. A set containing any prototype is deleted one object at a time, and all
        /// other sets go through one shared pass.
        /// </summary>
        public static DeleteOperationResult DeleteRecords(
          ReferenceGateway gateway,
          IReadOnlyCollection<int> objectIds,
          bool forceDelete,
          bool checkEditingRemarkAccess = true)
        {
            // These two validations run before the empty check. For a single id they run again
            // inside DeleteRecord.
            DeleteRecordsWriter.ValidateCharacteristicObjects(gateway, objectIds);
            DeleteRecordsWriter.ValidateDeleteStructureVariants(gateway, objectIds);
            DeleteOperationResult operationResult = new DeleteOperationResult();
            // Returns with IsDeleted left at its default and NewOrders unset.
            if (objectIds.IsNullOrEmptyReadOnlyCollection<int>())
                return operationResult;
            if (objectIds.Count == 1)
                return DeleteRecordsWriter.DeleteRecord(gateway, objectIds.First<int>(), forceDelete, checkEditingRemarkAccess);
            // In the multi-object path the master-data-server check happens only here; the
            // single-object path performs it inside DeleteRecord.
            DeleteRecordsWriter.ValidateMasterDataServers(gateway, objectIds);
            bool isPartial = RecordsIdReader.GetIsObjectsPartial(gateway.Database, gateway.Group, false, objectIds);
            if (!isPartial)
            {
                // Each id is checked separately, so the first object without design-context access
                // aborts the whole call before anything is deleted.
                foreach (int objectId in (IEnumerable<int>)objectIds)
                    ObjectAccessManager.ValidateDesignContextAccess(gateway, objectId, 0);
            }
            bool isPrototype;
            // isPrototype is true when at least one id has the Prototype state flag, whatever the
            // hierarchy type, unlike GetParentId, which checks only outside a Simple hierarchy.
            List<int> parentIds = DeleteRecordsWriter.GetParentIds(gateway, objectIds, out isPrototype);
            if (isPrototype)
            {
                // With a prototype present, every object is deleted through DeleteRecord, so each
                // gets its own parent lookup, notifications and order update.
                List<DeleteOperationResult> operationResultList = new List<DeleteOperationResult>(objectIds.Count);
                foreach (int objectId in (IEnumerable<int>)objectIds)
                {
                    DeleteOperationResult record = DeleteRecordsWriter.DeleteRecord(gateway, objectId, forceDelete, checkEditingRemarkAccess);
                    operationResultList.Add(record);
                }
                // True only if every single deletion succeeded. For example, with three ids where
                // one fails, IsDeleted is false and NewOrders stays unset, although the other two
                // objects have already been deleted.
                operationResult.IsDeleted = operationResultList.All<DeleteOperationResult>((Func<DeleteOperationResult, bool>)(r => r.IsDeleted));
                // Orders from all calls are concatenated, and a null NewOrders from any call
                // counts as empty.
                if (operationResult.IsDeleted)
                    operationResult.NewOrders = operationResultList.SelectMany<DeleteOperationResult, NewObjectOrder>((Func<DeleteOperationResult, IEnumerable<NewObjectOrder>>)(r => r.NewOrders ?? new List<NewObjectOrder>())).ToList<NewObjectOrder>();
                return operationResult;
            }
            HashSet<int> deletedObjects = new HashSet<int>();
            // Gathered before deletion for the same reason as in the single-object path.
            HashSet<int> parentIdsForDelete = ChildObjectsCache.Enabled && gateway.Group.HierarchyType != ParameterGroupHierarchyType.None ? ObjectsCacheReader.GetParentIdsForDelete(gateway, objectIds) : (HashSet<int>)null;
            DeleteRecordsWriter.UpdateLinkedReferences(gateway, objectIds);
            if (!isPartial)
                DeleteRecordsWriter.UpdateConflictsForSubstitutedObjects(gateway, objectIds);
            // One call covers every id; the private overload splits them into segments and
            // collects removed ids in deletedObjects.
            operationResult.IsDeleted = DeleteRecordsWriter.DeleteRecords(gateway, objectIds, deletedObjects, forceDelete, isPartial, checkEditingRemarkAccess);
            // As in the single-object path, clients are notified whenever the group is not a
            // desktop group.
            if (!gateway.Group.SupportsDesktop)
            {
                bool hasDeleteHandlers = ServerEventsManager.Instance?.ContainsHandler(gateway.Group.Key.Id, ServerEventType.Deleted) ?? false;
                foreach (int deletedObjectId in deletedObjects)
                {
                    NotificationManager.Notify(NotificationType.Objects, gateway.Group.Key.Id, deletedObjectId, deletedObjectId, ChangeType.Deleted, gateway.ClientViewId, true);
                    if (hasDeleteHandlers)
                        ServerEventsManager.Instance.ServerEventRaised(gateway.Group.Key.Id, deletedObjectId, (ChangedReferenceData)null, ServerEventType.Deleted);
                }
            }
            // Unlike the single-object path, the third argument here is the negation of IsDeleted
            // rather than false.
            if (gateway.Group.IsAccessEnabled() && !gateway.Group.SupportsRecycleBin)
                gateway.AccessGateway.DeleteAccessRights(gateway.Group.Key.Id, deletedObjects, !operationResult.IsDeleted, false);
            AccessRightsCacheGatewayQueries.TryExecuteFullRefresh(gateway.Database, gateway.Group);
            if (gateway.Group.Key.Guid == SystemParameterGroups.Users)
            {
                foreach (int deletedObjectId in deletedObjects)
                    AccessRightsCacheGateway.DeleteUser(gateway.Database, deletedObjectId);
            }
            if (gateway.Group.HierarchyType != ParameterGroupHierarchyType.None)
            {
                // Here the deleted ids are evicted with true regardless of forceDelete, and before
                // the parents; the single-object path uses forceDelete and evicts parents first.
                ChildObjectsCache.RemoveObjectsFromCache(gateway.Group.Key.Id, deletedObjects, true);
                ChildObjectsCache.RemoveObjectsFromCache(gateway.Group.Key.Id, parentIdsForDelete, false);
                CachedObjectActionsManager.Instance.ReferenceObjectsDeleted(gateway.Database, gateway.Group.Key.Id, deletedObjects);
                CachedObjectActionsManager.Instance.ReferenceObjectsDeleted(gateway.Database, gateway.Group.Key.Id, parentIdsForDelete);
            }
            ReferenceCacheUpdater.OnDeleteObjects(gateway.Group, gateway.Database, deletedObjects);
            // isPrototype is passed as false because batches containing a prototype returned
            // earlier; parentIds is empty outside Simple and Complex hierarchies.
            if (operationResult.IsDeleted)
                operationResult.NewOrders = UpdateRecordsWriter.UpdateObjectOrders(gateway, parentIds, false);
            return operationResult;
        }

        /// <summary>
        /// Returns 0 for any hierarchy other than Simple, setting isPrototype only when the group
        /// supports prototypes. For a Simple hierarchy it reads the ParentId of the object's row
        /// and leaves isPrototype false. For example, a Complex-hierarchy prototype gives 0 with
        /// isPrototype true.
        /// </summary>
        private static int GetParentId(ReferenceGateway gateway, int objectId, out bool isPrototype)
        {
            isPrototype = false;
            if (gateway.Group.HierarchyType != ParameterGroupHierarchyType.Simple)
            {
                if (gateway.Group.SupportsPrototype)
                    isPrototype = DeleteRecordsWriter.CheckIsPrototype(gateway, objectId);
                return 0;
            }
            // The ForRecycleBin = 0 term skips a row that is already in the recycle bin when the
            // parent is read.
            SelectQueryBuilder query = SelectQueryBuilder.Create(gateway.Group, gateway.Database).AddField(SystemFields.ParentId).WithTerm(SystemFields.ObjectId, "=", (object)objectId).WithTerm(SystemFields.ForRecycleBin, "=", (object)0);
            query.EncryptionSupported = gateway.EncryptionSupported;
            return query.ExecuteInt(true);
        }

        /// <summary>
        /// Returns the distinct parent ids of the given objects and reports whether any of them is
        /// a prototype. A group with neither a Simple nor a Complex hierarchy gets an empty list,
        /// so no orders are recomputed.
        /// </summary>
        private static List<int> GetParentIds(
          ReferenceGateway gateway,
          IReadOnlyCollection<int> objectIds,
          out bool isPrototype)
        {
            isPrototype = false;
            if (gateway.Group.SupportsPrototype)
                isPrototype = DeleteRecordsWriter.CheckIsPrototype(gateway, objectIds);
            if (gateway.Group.HierarchyType == ParameterGroupHierarchyType.Simple)
            {
                // In a Simple hierarchy the parent is stored on the object's own row, excluding
                // rows that are in the recycle bin.
                SelectQueryBuilder query = SelectQueryBuilder.Create(gateway.Group, gateway.Database).Distinct().AddField(SystemFields.ParentId).WithOneOfTerm(SystemFields.ObjectId, (IEnumerable<int>)objectIds).WithTerm(SystemFields.ForRecycleBin, OperationType.Equal, (object)0);
                query.EncryptionSupported = gateway.EncryptionSupported;
                return query.Get<List<int>>(true);
            }
            if (gateway.Group.HierarchyType == ParameterGroupHierarchyType.Complex)
            {
                // In a Complex hierarchy parents come from the separate hierarchy group, from rows
                // flagged IsLink = 1 whose ObjectId is one of the given ids.
                List<int> list = SelectQueryBuilder.Create(new ParameterGroupsGateway((Gateway)gateway).GetHierarchyGroup(gateway.Group.Key.Id), gateway.Database).Distinct().AddField(SystemFields.ParentId).WithOneOfTerm(SystemFields.ObjectId, (IEnumerable<int>)objectIds).WithTerm(SystemFields.ForRecycleBin, OperationType.Equal, (object)0).WithTerm(SystemFields.IsLink, OperationType.Equal, (object)1).Get<List<int>>(true);
                return list;
            }
            return new List<int>();
        }

        private static bool CheckIsPrototype(ReferenceGateway gateway, int objectId)
        {
            return DeleteRecordsWriter.CheckIsPrototype(gateway, (IReadOnlyCollection<int>)new[] { objectId });
        }

        /// <summary>
        /// Selects the first Key among the given objects whose State carries the Prototype flag. A
        /// positive key means at least one prototype exists; the query does not filter on
        /// ForRecycleBin.
        /// </summary>
        private static bool CheckIsPrototype(ReferenceGateway gateway, IReadOnlyCollection<int> objectIds)
        {
            SelectQueryBuilder query = SelectQueryBuilder.Create(gateway.Group, gateway.Database).First().AddField(SystemFields.Key).WithOneOfTerm(SystemFields.ObjectId, (IEnumerable<int>)objectIds);
            query.EncryptionSupported = gateway.EncryptionSupported;
            query.Where.AddHasFlagTerm(SystemFields.State, (Enum)ReferenceDataObject.States.Prototype, false);
            return query.ExecuteInt(true) > 0;
        }

        /// <summary>
        /// Removes duplicate ids, deletes instance data once for all ids, then processes segments
        /// of at most MaxInListItemsCount ids, deleting remarks before each segment. It returns
        /// true if any segment reported success. DeleteRecordsPart calls it recursively for
        /// children, with forceDelete true and partial false.
        /// </summary>
        private static bool DeleteRecords(
          ReferenceGateway gateway,
          IReadOnlyCollection<int> objectIds,
          HashSet<int> deletedObjects,
          bool forceDelete,
          bool partial,
          bool checkEditingRemarkAccess = true)
        {
            bool anyDeleted = false;
            if (objectIds.Count > 1)
            {
                // For example, [5, 5, 7] becomes {5, 7}. The hash set replaces the input only when
                // duplicates were found.
                HashSet<int> hashSet = ((IEnumerable<int>)objectIds).ToHashSet<int>();
                if (objectIds.Count != hashSet.Count)
                    objectIds = (IReadOnlyCollection<int>)hashSet;
            }
            if (gateway.Group.SupportsObjectsInstances)
                new InstancesGateway(gateway.Group, (Gateway)gateway).RemoveInstanceData((IReadOnlyList<int>)((IEnumerable<int>)objectIds).ToArray<int>());
            // Remarks are deleted before the segment's objects, and remark deletion is not undone
            // if the segment later fails or throws.
            foreach (IReadOnlyList<int> segment in ((IEnumerable<int>)objectIds).SplitBySegments<int>(gateway.Database.Features.MaxInListItemsCount))
            {
                DeleteRemarkWriter.Delete(gateway, segment, checkEditingRemarkAccess);
                if (DeleteRecordsWriter.DeleteRecordsPart(gateway, segment, deletedObjects, forceDelete, partial))
                    anyDeleted = true;
            }
            return anyDeleted;
        }

        /// <summary>
        /// Deletes or marks one segment and adds every id actually processed to deletedObjects. It
        /// returns false when the recycle-bin update touched fewer rows than expected or when the
        /// batch deleted nothing. An empty segment counts as success.
        /// </summary>
        private static bool DeleteRecordsPart(
          ReferenceGateway gateway,
          IReadOnlyList<int> objectIds,
          HashSet<int> deletedObjects,
          bool forceDelete,
          bool partial)
        {
            if (objectIds.Count == 0)
                return true;
            ParameterGroupsGateway groupsGateway = new ParameterGroupsGateway((Gateway)gateway);
            // The full child-group tree is loaded once and reused for table groups, the hierarchy
            // group, link deletion and data logging.
            ParameterGroupCollection groupCollection = groupsGateway.GetParameterGroupTree(gateway.Group.Key, LoadChildParameterGroupsMode.All, false, true);
            BatchBuildersContext buildersContext = (BatchBuildersContext)null;
            // The extended-parameter delete builder is registered now and filled later, and its
            // queries run only after the main batch reports success.
            if (gateway.Group.SupportsExtendedParameters)
            {
                buildersContext = new BatchBuildersContext(gateway.Database, new ReferenceDataCache(), new Batch(gateway.Database), gateway, groupsGateway, groupCollection, gateway.Group, (ImportContext)null, (QueryContext)null);
                buildersContext.GetOrAddQueriesBuilder<ExtParamObjectDeleteQueriesBuilder>(gateway.Group, 0);
            }
            HashSet<ReferenceDataObject> dataObjectSet = (HashSet<ReferenceDataObject>)null;
            // The state before deletion is captured for the data log before any row changes,
            // including prototypes when the group supports them.
            if (gateway.Group.LogData)
                dataObjectSet = DeleteRecordsWriter.GetPreviousObjectsState(gateway, objectIds, gateway.Group.SupportsPrototype);
            // Outside desktop mode, rows are split by state and each part gets its own access
            // check. In desktop mode every id goes straight to physical deletion.
            if (!gateway.SupportsDesktop)
            {
                List<int> notAccessible;
                List<int> partiallyAccessible;
                Dictionary<int, int> toMarkDeleted;
                DeleteRecordsWriter.SeparateObjects(gateway, objectIds, forceDelete, out notAccessible, out partiallyAccessible, out toMarkDeleted);
                // SeparateObjects reads only rows with RelevanceId = 1 within the allowed
                // versions, so an id with no such row, or with several, makes the sum differ. For
                // example, three ids returning two rows gives 2 ≠ 3 and an Unknown fault.
                if (notAccessible.Count + partiallyAccessible.Count + toMarkDeleted.Count != objectIds.Count)
                    throw Fault.Build(FaultType.Unknown);
                if (toMarkDeleted.Count > 0)
                {
                    // The dictionary maps row keys to object ids, and its values are the objects
                    // to be moved to the recycle bin.
                    HashSet<int> markedObjectsIds = toMarkDeleted.Values.ToHashSet<int>();
                    List<AllowedObjectInfo> allowedMarkedObjects;
                    // On denial, each object missing from allowedMarkedObjects is written to the
                    // access log before the AccessDenied fault. The message names the id only when
                    // a single object is involved.
                    if (!gateway.AccessGateway.IsCommandAllowed(AccessCommandId.ObjectDelete, gateway.Group, (IEnumerable<int>)markedObjectsIds, out allowedMarkedObjects))
                    {
                        foreach (int objectId in markedObjectsIds.Except<int>(allowedMarkedObjects.Select<AllowedObjectInfo, int>((Func<AllowedObjectInfo, int>)(ao => ao.ObjectId))))
                            DeleteRecordsWriter.LogDeleteReferenceObjectDenied(gateway.Session.UserId, gateway.Session.HostId, gateway.Group.Key.Guid, objectId);
                        string caption = gateway.Group.Caption;
                        string message = markedObjectsIds.Count > 1 ? string.Format(Strings.Texts.NoRightsToDeleteObjectList, (object)caption) : string.Format(Strings.Texts.NoRightsToDeleteSingleObject, (object)markedObjectsIds.First<int>(), (object)caption);
                        throw Fault.Build<string>(FaultType.AccessDenied, message, message, (Exception)null, false);
                    }
                    // One timestamp is shared by every row marked in this segment, children
                    // included.
                    DateTime recycleBinMoveDate = DateTime.Now;
                    // In a Simple hierarchy the children follow their parents into the recycle
                    // bin. Their state is read before the move for logging, and their ids join
                    // markedObjectsIds so that they are logged and reported in deletedObjects.
                    if (gateway.Group.HierarchyType == ParameterGroupHierarchyType.Simple)
                    {
                        HashSet<int> childObjectsForRecycleBin = gateway.GetChildObjectsForRecycleBin(markedObjectsIds);
                        HashSet<ReferenceDataObject> objectsStateToMove = DeleteRecordsWriter.GetPreviousObjectsState(gateway, (IReadOnlyCollection<int>)childObjectsForRecycleBin, gateway.Group.SupportsPrototype);
                        gateway.MoveObjectsToRecycleBin(markedObjectsIds, (HashSet<int>)childObjectsForRecycleBin, recycleBinMoveDate);
                        markedObjectsIds.AddRange<int>(childObjectsForRecycleBin.Where<int>((Func<int, bool>)(x => !markedObjectsIds.Contains(x))));
                        if (gateway.Group.LogData && dataObjectSet != null)
                            dataObjectSet.AddRange<ReferenceDataObject>(objectsStateToMove.Where<ReferenceDataObject>((Func<ReferenceDataObject, bool>)(x => !dataObjectSet.Contains(x))));
                    }
                    // Rows of the one-to-many tables that belong to the segment's ids are flagged
                    // ForRecycleBin = 1 instead of being deleted, and each update executes
                    // immediately, outside the batch.
                    foreach (ParameterGroup parameterGroup in groupCollection.Where<ParameterGroup>((Func<ParameterGroup, bool>)(x => x.GroupType == ParameterGroupType.TableOneToMany)))
                    {
                        FieldValuesQueryBuilder filesQueryBuilder = ((FieldValuesQueryBuilder)UpdateQueryBuilder.Create(parameterGroup, gateway.Database)).SetFieldValue(SystemFields.ForRecycleBin, (object)1, new ParameterTypeId?());
                        QueryTermsManager.AddCommonTableTerms(gateway, (ImportContext)null, (QueryBuilder)filesQueryBuilder, (IEnumerable<int>)objectIds, gateway.Group.Key.Id, (string)null);
                        ((Query)filesQueryBuilder).ExecuteNonQuery(true, IsolationLevel.Unspecified);
                    }
                    // Builds one multi-row update restricted to the marked row keys and matched on
                    // ObjectId. Each allowed object contributes its own value set: the recycle-bin
                    // flag, the deleting user, the move date and, where the columns exist, the
                    // on-behalf-of user and credential.
                    List<int> keys = toMarkDeleted.Keys.ToList<int>();
                    UpdateQueryBuilder updateQueryBuilder = UpdateQueryBuilder.Create(gateway.Group, gateway.Database);
                    ((ChangingDataQueryBuilder)updateQueryBuilder).TableAlias = ((DatabaseEntityNameCreator)updateQueryBuilder).Field(gateway.GenerateUniqueAlias(""));
                    ((FieldValuesQueryBuilder)updateQueryBuilder).UseMultipleOptions(allowedMarkedObjects.Count);
                    ((FieldValuesQueryBuilder)updateQueryBuilder).MultipleOptions.DataTableAlias = gateway.GenerateUniqueAlias("");
                    ((FieldValuesQueryBuilder)updateQueryBuilder).MultipleOptions.AddUpdateOnField(SystemFields.ObjectId);
                    ((QueryBuilder)updateQueryBuilder).Where.AddOneOfTerm(SystemFields.Key, (IEnumerable<int>)keys);
                    foreach (AllowedObjectInfo allowedObjectInfo in allowedMarkedObjects)
                    {
                        ((FieldValuesQueryBuilder)updateQueryBuilder).SetFieldValue(SystemFields.ObjectId, (object)allowedObjectInfo.ObjectId, new ParameterTypeId?());
                        ((FieldValuesQueryBuilder)updateQueryBuilder).SetFieldValue(SystemFields.ForRecycleBin, (object)1, new ParameterTypeId?());
                        ((FieldValuesQueryBuilder)updateQueryBuilder).SetFieldValue(SystemFields.DeletedByUserId, (object)gateway.UserId, new ParameterTypeId?());
                        ((FieldValuesQueryBuilder)updateQueryBuilder).SetFieldValue(SystemFields.RecycleBinMoveDate, (object)((ParameterManager)updateQueryBuilder).Escape(recycleBinMoveDate), new ParameterTypeId?());
                        // The column-existence check is repeated for each object and answered by
                        // the shared cache.
                        if (DeleteRecordsWriter._columnsCache.CheckColumnExists(gateway.Database, gateway.Group.TableName, SystemFields.DeletedOnBehalfOf, true))
                        {
                            ((FieldValuesQueryBuilder)updateQueryBuilder).SetFieldValue(SystemFields.DeletedOnBehalfOf, (object)allowedObjectInfo.OnBehalfOf, new ParameterTypeId?());
                            ((FieldValuesQueryBuilder)updateQueryBuilder).SetFieldValue(SystemFields.DeletedByCredentialId, (object)allowedObjectInfo.CredentialId, new ParameterTypeId?());
                        }
                    }
                    // The move is written to the data log before the update executes, using the
                    // enlarged markedObjectsIds and state set.
                    if (dataObjectSet != null && dataObjectSet.Count > 0)
                    {
                        DataLogWriteObjectsGateway logWriteObjectsGateway = new DataLogWriteObjectsGateway(gateway);
                        logWriteObjectsGateway.LogMoveToRecycleBin(gateway.Group, groupCollection, markedObjectsIds, dataObjectSet);
                    }
                    // Success requires the affected-row count to equal the number of marked keys.
                    // For example, four keys with three rows updated returns false, and the
                    // segment's remaining physical deletions are skipped.
                    if (((Query)updateQueryBuilder).ExecuteNonQuery(true, IsolationLevel.Unspecified) == keys.Count)
                    {
                        deletedObjects.AddRange<int>((IEnumerable<int>)markedObjectsIds);
                    }
                    else
                    {
                        return false;
                    }
                }
                // With a recycle bin, the objects left here are forced or already in the bin, so
                // they need the physical-delete right; without a recycle bin the ordinary delete
                // right applies. Partial objects are not checked.
                AccessCommandId commandId = gateway.Group.SupportsRecycleBin ? AccessCommandId.DeleteObjectPhysically : AccessCommandId.ObjectDelete;
                List<AllowedObjectInfo> allowedObjects;
                // Unlike the recycle-bin message, this one never names a single object, even when
                // only one id was denied.
                if (notAccessible.Count > 0 && !gateway.AccessGateway.IsCommandAllowed(commandId, gateway.Group, (IEnumerable<int>)notAccessible, out allowedObjects))
                {
                    foreach (int objectId in notAccessible.Except<int>(allowedObjects.Select<AllowedObjectInfo, int>((Func<AllowedObjectInfo, int>)(ao => ao.ObjectId))))
                        DeleteRecordsWriter.LogDeleteReferenceObjectDenied(gateway.Session.UserId, gateway.Session.HostId, gateway.Group.Key.Guid, objectId);
                    string message = string.Format(Strings.Texts.NoRightsToDeleteObjectList, (object)gateway.Group.Caption);
                    throw Fault.Build<string>(FaultType.AccessDenied, message, message, (Exception)null, false);
                }
                // Partial objects join the physical deletion list. Reassigning objectIds removes
                // the marked objects from every step below.
                notAccessible.AddRange((IEnumerable<int>)partiallyAccessible);
                objectIds = notAccessible.ToArray();
            }
            // A segment whose objects were all moved to the recycle bin ends here as a success.
            if (objectIds.Count == 0)
                return true;
            // Applicability intervals are deleted immediately, not as part of the batch.
            if (gateway.Group.SupportsApplicability)
                DeleteApplicabilityIntervalsWriter.Delete(gateway, objectIds.AsEnumerable<int>());
            // Children of non-partial objects in a Simple hierarchy are deleted recursively first,
            // with forceDelete true so that they are removed rather than marked. The recursion
            // adds their ids to deletedObjects.
            if (!partial && gateway.Group.HierarchyType == ParameterGroupHierarchyType.Simple)
            {
                List<int> ids;
                if (gateway.Group.SupportsDesignContexts)
                {
                    DesignContextsGateway contextsGateway = new DesignContextsGateway((Gateway)gateway, gateway.Group.Key.Id);
                    ids = contextsGateway.GetDeletingChildren(objectIds);
                }
                else
                    ids = gateway.GetChildObjectIds(objectIds, true);
                DeleteRecordsWriter.DeleteRecords(gateway, (IReadOnlyCollection<int>)ids, deletedObjects, true, false, true);
            }
            // In a Complex hierarchy, deletion needs the ReferenceChangeStructure right on every
            // hierarchy parent; isPrototype is not used here.
            if (gateway.Group.HierarchyType == ParameterGroupHierarchyType.Complex)
            {
                bool isPrototype;
                List<int> parentIds = DeleteRecordsWriter.GetParentIds(gateway, objectIds, out isPrototype);
                List<AllowedObjectInfo> allowedObjects;
                if (parentIds.Count > 0 && !gateway.AccessGateway.IsCommandAllowed(AccessCommandId.ReferenceChangeStructure, gateway.Group, (IEnumerable<int>)parentIds, out allowedObjects))
                {
                    string message = string.Format(Strings.Texts.NoRightsToDeleteObjectList, (object)gateway.Group.Caption);
                    throw Fault.Build<string>(FaultType.AccessDenied, message, message, (Exception)null, false);
                }
            }
            // The batch runs as one retried unit, separateQueries run one by one with retry after
            // it, and accessQueries run last without retry.
            Batch batch = new Batch(gateway.Database);
            List<Query> separateQueries = new List<Query>();
            List<Query> accessQueries = new List<Query>();
            // Desktop and signature rows refer to the object's row key (ObjectPK) rather than its
            // ObjectId, so the keys are read before the rows are deleted.
            List<int> list = DeleteRecordsWriter.CreateSelectPkFromIds(gateway, objectIds).ExecuteList<int>(0, true);
            // Removes desktop entries for these objects in the current client view only.
            DeleteQueryBuilder queryBuilder1 = DeleteQueryBuilder.Create(SystemTables.Desktop, gateway.Database).WithTerm(Fields.Desktop.ClientViewID, "=", (object)gateway.ClientViewId).WithTerm(Fields.Desktop.GroupID, "=", (object)gateway.Group.Key.Id).WithOneOfTerm(Fields.Desktop.ObjectPK, (IEnumerable<int>)list);
            separateQueries.Add((Query)queryBuilder1);
            if (!partial)
            {
                if (gateway.Group.HierarchyType == ParameterGroupHierarchyType.Complex)
                {
                    // First throws if the group tree contains no hierarchy-table group.
                    ParameterGroup group = groupCollection.First<ParameterGroup>((Func<ParameterGroup, bool>)(g => g.GroupType == ParameterGroupType.HierarchyTable));
                    // Hierarchy rows where the object appears as either child or parent are
                    // removed, hence the two terms joined with Or.
                    DeleteQueryBuilder queryBuilder2 = DeleteQueryBuilder.Create(@group, gateway.Database);
                    ((QueryBuilder)queryBuilder2).Where.AddOneOfTerm(SystemFields.ObjectId, (IEnumerable<int>)objectIds);
                    ((QueryBuilder)queryBuilder2).Where.AddOneOfTerm(SystemFields.ParentId, (IEnumerable<int>)objectIds);
                    ((QueryBuilder)queryBuilder2).Where.LogicalOperator = LogicalOperatorType.Or;
                    batch.AddQuery((Query)queryBuilder2);
                    // The keys of those hierarchy rows are read now, before the batch deletes
                    // them, so that links attached to the rows can be deleted in the same batch.
                    SelectQueryBuilder queryBuilder3 = SelectQueryBuilder.Create(@group, gateway.Database);
                    queryBuilder3.AddField(SystemFields.ObjectKey);
                    ((QueryBuilder)queryBuilder3).Where.AddOneOfTerm(SystemFields.ObjectId, (IEnumerable<int>)objectIds);
                    ((QueryBuilder)queryBuilder3).Where.AddOneOfTerm(SystemFields.ParentId, (IEnumerable<int>)objectIds);
                    ((QueryBuilder)queryBuilder3).Where.LogicalOperator = LogicalOperatorType.Or;
                    List<int> hierarchyRowKeys = ((Query)queryBuilder3).Get<List<int>>(true);
                    if (hierarchyRowKeys.Count > 0)
                    {
                        ParameterGroupCollection groupCollection1 = groupsGateway.GetParameterGroupTree(@group.Key, LoadChildParameterGroupsMode.All, false, true);
                        new Links.LinkQueriesBuilder(gateway.Database, gateway.Session, @group, 0, gateway.EncryptionSupported).BuildDeleteLinksQueries(batch, @group.Key.Id, (IReadOnlyCollection<int>)hierarchyRowKeys, groupCollection1, false, true);
                    }
                }
                // Queues deletion of links attached to the objects themselves within the group
                // tree.
                new Links.LinkQueriesBuilder(gateway).BuildDeleteLinksQueries(batch, gateway.Group.Key.Id, objectIds, groupCollection, false, true);
                foreach (ParameterGroup parameterGroup in groupCollection.Where<ParameterGroup>((Func<ParameterGroup, bool>)(x => x.GroupType == ParameterGroupType.TableOneToMany)).ToList<ParameterGroup>())
                {
                    DeleteQueryBuilder queryBuilder2 = DeleteQueryBuilder.Create(parameterGroup, gateway.Database);
                    QueryTermsManager.AddCommonTableTerms(gateway, (ImportContext)null, (QueryBuilder)queryBuilder2, (IEnumerable<int>)objectIds, gateway.Group.Key.Id, (string)null);
                    batch.AddQuery((Query)queryBuilder2);
                }
            }
            // The cache is evicted before the batch runs, so eviction happens even if deletion
            // later fails.
            ChildObjectsCache.RemoveObjectsFromCache(gateway.Group.Key.Id, objectIds, forceDelete);
            CachedObjectActionsManager.Instance.ReferenceObjectsDeleted(gateway.Database, gateway.Group.Key.Id, objectIds);
            // objectIds here never exceeds the segment size, so the split yields a single piece.
            foreach (IReadOnlyList<int> segment in ((IEnumerable<int>)objectIds).SplitBySegments<int>(gateway.Database.Features.MaxInListItemsCount))
            {
                Query query = LinkInheritedAccessHelper.xPreparePurgeObjectsQuery(gateway.Database, gateway.Group.Key.Id, segment, false);
                if (query != null)
                    accessQueries.Add(query);
            }
            if (!partial)
            {
                if (gateway.Group.SupportsSignature)
                {
                    // Signature rows are matched by group id and row key and deleted with a row
                    // lock; the query name is a fixed identifier.
                    DeleteQueryBuilder queryBuilder2 = DeleteQueryBuilder.Create(SystemTables.Signatures, gateway.Database).SetQueryName("E858CBD0-1C20-4541-88EE-F74436EB40AA").DeleteWithRowLock().WithTerm(Fields.Signatures.ReferenceID, "=", (object)gateway.Group.Key.Id).WithOneOfTerm(Fields.Signatures.ObjectPK, (IEnumerable<int>)list);
                    separateQueries.Add((Query)queryBuilder2);
                }
                // Outside desktop mode, cross-links in which the objects are the slave side are
                // deleted, and inherited-access queries are queued in replace, purge, update
                // order, the order in which they later execute.
                if (!gateway.SupportsDesktop)
                {
                    foreach (IReadOnlyList<int> segment in ((IEnumerable<int>)objectIds).SplitBySegments<int>(gateway.Database.Features.MaxInListItemsCount))
                    {
                        DeleteQueryBuilder queryBuilder2 = DeleteQueryBuilder.Create(SystemTables.CrossLinks, gateway.Database);
                        ((QueryBuilder)queryBuilder2).Where.AddTerm(Fields.CrossLinks.SlaveGroupID, "=", (object)gateway.Group.Key.Id);
                        ((QueryBuilder)queryBuilder2).Where.AddOneOfTerm(Fields.CrossLinks.SlaveID, (IEnumerable<int>)segment);
                        batch.AddQuery((Query)queryBuilder2);
                    }
                    foreach (IReadOnlyList<int> segment in ((IEnumerable<int>)objectIds).SplitBySegments<int>(gateway.Database.Features.MaxInListItemsCount))
                    {
                        Query query = LinkInheritedAccessHelper.xPrepareReplaceAccessObjectsQuery(gateway.Database, gateway.Group.Key.Id, segment, 0);
                        if (query != null)
                            accessQueries.Add(query);
                    }
                    Query query1 = LinkInheritedAccessHelper.xPreparePurgeObjectsQuery(gateway.Database, gateway.Group.Key.Id, objectIds, false);
                    if (query1 != null)
                        accessQueries.Add(query1);
                    foreach (IReadOnlyList<int> segment in ((IEnumerable<int>)objectIds).SplitBySegments<int>(gateway.Database.Features.MaxInListItemsCount))
                    {
                        Query query2 = LinkInheritedAccessHelper.xPrepareUpdateAccessObjectsQuery(gateway.Database, gateway.Group.Key.Id, segment, 0);
                        if (query2 != null)
                            accessQueries.Add(query2);
                    }
                }
            }
            if (gateway.Group.HierarchyType != ParameterGroupHierarchyType.None)
            {
                // Evicted a second time, now with true, no matter how forceDelete was set.
                ChildObjectsCache.RemoveObjectsFromCache(gateway.Group.Key.Id, objectIds, true);
                CachedObjectActionsManager.Instance.ReferenceObjectsDeleted(gateway.Database, gateway.Group.Key.Id, objectIds);
            }
            // Removes every row of the group table whose ObjectId is one of the ids.
            DeleteQueryBuilder deleteObjectsQuery = DeleteQueryBuilder.Create(gateway.Group, gateway.Database);
            ((QueryBuilder)deleteObjectsQuery).Where.AddOneOfTerm(SystemFields.ObjectId, (IEnumerable<int>)objectIds);
            batch.AddQuery((Query)deleteObjectsQuery);
            // The builder exists only when extended parameters are supported; DeleteObjects
            // records the ids, and the builder executes after batch success.
            ExtParamObjectDeleteQueriesBuilder builder = buildersContext != null ? buildersContext.TryGetQueriesBuilder<ExtParamObjectDeleteQueriesBuilder>(gateway.Group) : (ExtParamObjectDeleteQueriesBuilder)null;
            if (builder != null)
                builder.DeleteObjects(objectIds);
            Guid key = gateway.Group.Key.Guid;
            System.Guid productsStructures = SystemParameterGroups.ProductsStructures;
            // For the product-structures system group, exclusions, nomenclature-hierarchy rows and
            // the links on those rows are deleted as well.
            if (key == productsStructures)
            {
                DeleteQueryBuilder queryBuilder2 = DeleteQueryBuilder.Create(SystemTables.ProductsStructuresExclusions, gateway.Database);
                ((QueryBuilder)queryBuilder2).Where.AddOneOfTerm(Fields.ProductsStructuresExclusions.ProductStructureID, (IEnumerable<int>)objectIds);
                batch.AddQuery((Query)queryBuilder2);
                ParameterGroup group = groupsGateway.GetParameterGroup(SystemParameterGroups.NomenclatureHierarchy, true);
                DeleteQueryBuilder queryBuilder3 = DeleteQueryBuilder.Create(group, gateway.Database);
                ((QueryBuilder)queryBuilder3).Where.AddOneOfTerm(SystemFields.ProductStructureId, (IEnumerable<int>)objectIds);
                batch.AddQuery((Query)queryBuilder3);
                // The keys of the nomenclature rows are read before the batch runs so that their
                // links can be queued for deletion.
                SelectQueryBuilder queryBuilder4 = SelectQueryBuilder.Create(group, gateway.Database).AddField(SystemFields.ObjectKey);
                ((QueryBuilder)queryBuilder4).Where.AddOneOfTerm(SystemFields.ProductStructureId, (IEnumerable<int>)objectIds);
                List<int> source3 = ((Query)queryBuilder4).Get<List<int>>(true);
                if (source3.Count > 0)
                {
                    ParameterGroupCollection groupCollection1 = groupsGateway.GetParameterGroupTree(group.Key, LoadChildParameterGroupsMode.All, false, true);
                    new Links.LinkQueriesBuilder(gateway.Database, gateway.Session, group, 0, gateway.EncryptionSupported).BuildDeleteLinksQueries(batch, group.Key.Id, (IReadOnlyCollection<int>)source3, groupCollection1, false, true);
                }
            }
            // Stage history is kept when the group has a recycle bin, except for partial objects.
            if (gateway.Group.SupportsStages && (!gateway.Group.SupportsRecycleBin || partial))
            {
                DeleteQueryBuilder stagesHistoryQuery = new ObjectStagesGateway((Gateway)gateway).BuildDeleteStagesHistoryQuery(gateway.Group.Key.Id, objectIds);
                batch.AddQuery((Query)stagesHistoryQuery);
            }
            DataLogWriteObjectsGateway logWriteObjectsGateway1 = new DataLogWriteObjectsGateway(gateway);
            // The deletion is logged before the batch executes, using the state captured at the
            // start; the snapshot is null when the group does not log data.
            logWriteObjectsGateway1.LogDeleteObject(gateway.Group, groupCollection, dataObjectSet);
            // On SQL Server the batch and the follow-up queries run with read-uncommitted
            // isolation; other servers use the default.
            IsolationLevel isolationLevel = gateway.Database.DatabaseServer == DatabaseServerType.SqlServer ? IsolationLevel.ReadUncommitted : IsolationLevel.Unspecified;
            // The batch is named after the method and the group id, for example DeleteRecord_42,
            // and isDeleted is true only if the batch reports a positive count.
            bool isDeleted = ServerRequest.Execute<int>((Func<int>)(() => batch.Execute(string.Format("{0}_{1}", (object)nameof(DeleteRecord), (object)gateway.Group.Key.Id), isolationLevel)), RequestHandler.Retry(gateway.Database, 4, 4000)) > 0;
            // Separate queries run whether or not the batch deleted anything.
            foreach (Query query in separateQueries)
            {
                Query queryCopy = query;
                ServerRequest.Execute<int>((Func<int>)(() => queryCopy.ExecuteNonQuery(true, isolationLevel)), RequestHandler.Retry(gateway.Database, 4, 4000));
            }
            foreach (Query query in accessQueries)
                query.ExecuteNonQuery(true, isolationLevel);
            // Only after the batch succeeds do the extended-parameter deletions run and the ids
            // count as deleted.
            if (isDeleted)
            {
                if (buildersContext != null)
                    buildersContext.TryExecuteBuilder<ExtParamObjectDeleteQueriesBuilder>(gateway.Group.Key.Id);
                deletedObjects.AddRange<int>((IEnumerable<int>)objectIds);
            }
            return isDeleted;
        }

        /// <summary>
        /// Loads every parameter of the group for the given objects in Select mode, checking access
        /// rights, and returns them as a set for the data log. Prototype-state objects are included
        /// only when requested.
        /// </summary>
        private static HashSet<ReferenceDataObject> GetPreviousObjectsState(
          ReferenceGateway gateway,
          IReadOnlyCollection<int> objectIds,
          bool includePrototypes)
        {
            string message = string.Format("Чтение предыдущего состояния записей. Количество записей={0}", (object)objectIds.Count);
            List<int> list = gateway.Group.Parameters.Select<ParameterInfo, int>((Func<ParameterInfo, int>)(parameter => parameter.Key.Id)).ToList<int>();
            DataLoadSettings parameters = new DataLoadSettings()
            {
                LoadMode = DataLoadSettings.LoadingMode.Select
            };
            parameters.LoadParameters.Parameters.AddRange((IEnumerable<int>)list);
            if (includePrototypes)
                parameters.States.Add(ReferenceDataObject.States.Prototype);
            HashSet<ReferenceDataObject> referenceDataObjectSet = new HashSet<ReferenceDataObject>(objectIds.Count);
            // The whole read is timed under a message that carries the record count.
            using (new TimeWatcher(message))
            {
                ReferenceObjectsCollection records = gateway.GetRecords(objectIds, parameters, false, AccessRightsMode.CheckRights);
                HashSet<ReferenceDataObject> referenceDataObjects = new HashSet<ReferenceDataObject>();
                foreach (ReferenceDataObject referenceDataObject in records.GetObjects())
                    referenceDataObjects.Add(referenceDataObject);
                referenceDataObjectSet = referenceDataObjects;
            }
            return referenceDataObjectSet;
        }

        /// <summary>
        /// Builds, without executing, a query for the row keys of the given object ids, honouring
        /// the gateway's encryption setting.
        /// </summary>
        private static SelectQueryBuilder CreateSelectPkFromIds(
          ReferenceGateway gateway,
          IReadOnlyCollection<int> objectIds)
        {
            SelectQueryBuilder query = SelectQueryBuilder.Create(gateway.Group, gateway.Database).AddField(SystemFields.Key);
            query.EncryptionSupported = gateway.EncryptionSupported;
            return query.WithOneOfTerm(SystemFields.ObjectId, (IEnumerable<int>)objectIds);
        }

        /// <summary>
        /// Reads Key, State, ForRecycleBin and ObjectId for relevant rows, segment by segment, and
        /// sorts each row into exactly one output. Partial rows come first. In a recycle-bin group,
        /// non-forced rows that are not yet in the bin are marked by key, and the rest are deleted
        /// physically. For example, with forceDelete false, a row already in the bin goes to normal
        /// deletion.
        /// </summary>
        private static void SeparateObjects(
          ReferenceGateway gateway,
          IReadOnlyCollection<int> objectIds,
          bool forceDelete,
          out List<int> normalObjectsToDelete,
          out List<int> partialObjectsToDelete,
          out Dictionary<int, int> objectsToMarkDeleted)
        {
            normalObjectsToDelete = new List<int>();
            partialObjectsToDelete = new List<int>();
            objectsToMarkDeleted = new Dictionary<int, int>();
            foreach (IReadOnlyList<int> segment in ((IEnumerable<int>)objectIds).SplitBySegments<int>(gateway.Database.Features.MaxInListItemsCount))
            {
                SelectQueryBuilder query = SelectQueryBuilder.Create(gateway.Group, gateway.Database);
                query.EncryptionSupported = gateway.EncryptionSupported;
                query.AddField(SystemFields.Key);
                query.AddField(SystemFields.State);
                query.AddField(SystemFields.ForRecycleBin);
                query.AddField(SystemFields.ObjectId);
                query.Where.AddOneOfTerm(SystemFields.ObjectId, (IEnumerable<int>)segment);
                query.Where.AddTerm(SystemFields.RelevanceId, "=", (object)1);
                // Non-system sessions with a client view see only base-version rows (version 0)
                // and rows of their own view.
                if (!gateway.Session.IsSystem && gateway.ClientViewId != 0)
                    query.Where.AddOneOfTerm(SystemFields.VersionId, (IEnumerable<int>)new int[2]
                    {
            0,
            gateway.ClientViewId
                    });
                // The reader runs inside its own database session, which is disposed after each
                // segment.
                using (new DatabaseSession(gateway.Database))
                {
                    using (DbDataReader dataReader = query.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            int objectKey = dataReader.GetInt32(0);
                            ReferenceDataObject.States state = (ReferenceDataObject.States)dataReader.GetInt32(1);
                            bool inRecycleBin = dataReader.GetInt32(2) > 0;
                            int objectId = dataReader.GetInt32(3);
                            if (state.HasFlag((Enum)ReferenceDataObject.States.Partial))
                                partialObjectsToDelete.Add(objectId);
                            else if (gateway.Group.SupportsRecycleBin && !inRecycleBin && !forceDelete)
                                objectsToMarkDeleted.Add(objectKey, objectId);
                            else
                                normalObjectsToDelete.Add(objectId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Before deletion, clears dependent data for the two system groups that need it: design
        /// contexts and configurators. Any other group returns without doing anything.
        /// </summary>
        private static void UpdateLinkedReferences(
          ReferenceGateway gateway,
          IReadOnlyCollection<int> deletedObjectIds)
        {
            Guid key = gateway.Group.Key.Guid;
            System.Guid designContexts = SystemParameterGroups.DesignContexts;
            if (key == designContexts)
            {
                DeleteRecordsWriter.DeleteDesignContextObjects(gateway, deletedObjectIds);
            }
            else
            {
                key = gateway.Group.Key.Guid;
                System.Guid configurators = SystemParameterGroups.Configurators;
                if (!(key == configurators))
                    return;
                DeleteRecordsWriter.ResetConfiguratorGuids(gateway, deletedObjectIds);
            }
        }

        /// <summary>
        /// For every reference group that supports design contexts, removes the changes recorded in
        /// the deleted contexts.
        /// </summary>
        private static void DeleteDesignContextObjects(
          ReferenceGateway gateway,
          IReadOnlyCollection<int> deletedDesignContexts)
        {
            ParameterGroupsGateway groupsGateway = new ParameterGroupsGateway(gateway.Database, gateway.Session);
            foreach (ParameterGroup parameterGroup in groupsGateway.GetParameterGroups(ParameterGroupType.Reference, 0, false, true).Where<ParameterGroup>((Func<ParameterGroup, bool>)(gr => gr.SupportsDesignContexts)))
                DesignContextsGateway.DeleteDesignContextChanges((Gateway)gateway, parameterGroup, deletedDesignContexts);
        }

        /// <summary>
        /// Reads the configurator GUIDs of the rows being deleted, then, for each reference group
        /// bound to one of them, deactivates the group, reloads it, clears its ConfiguratorGuid,
        /// saves it and reactivates it.
        /// </summary>
        private static void ResetConfiguratorGuids(
          ReferenceGateway gateway,
          IReadOnlyCollection<int> deletedConfigurators)
        {
            HashSet<Guid> configuratorGuids = ((Query)SelectQueryBuilder.Create(gateway.Group, gateway.Database).AddField(SystemFields.ConfiguratorGuid).WithOneOfTerm(SystemFields.ObjectId, (IEnumerable<int>)deletedConfigurators)).ExecuteHashSet<Guid>(0, true);
            ParameterGroupsGateway groupsGateway = new ParameterGroupsGateway(gateway.Database, gateway.Session);
            foreach (ParameterGroup parameterGroup in groupsGateway.GetParameterGroups(ParameterGroupType.Reference, 0, false, true).Where<ParameterGroup>((Func<ParameterGroup, bool>)(gr => configuratorGuids.Contains(gr.ConfiguratorGuid))))
            {
                groupsGateway.SetReferenceActivityStatus(parameterGroup, (ImportContext)null, false, true);
                // Reloaded after deactivation so that the saved copy carries the current state; a
                // group that no longer loads is left deactivated.
                ParameterGroup parameterGroup1 = groupsGateway.GetParameterGroup(parameterGroup.Key.Id, true);
                if (parameterGroup1 != null)
                {
                    parameterGroup1.ConfiguratorGuid = Guid.Empty;
                    int? actualSignatureIndex = new int?();
                    int? pageIndex = new int?();
                    groupsGateway.SaveParameterGroup(parameterGroup1, actualSignatureIndex, pageIndex, (ImportContext)null);
                    groupsGateway.SetReferenceActivityStatus(parameterGroup1, (ImportContext)null, true, false);
                }
            }
        }

        /// <summary>
        /// Writes one access-log record naming the user, host, group GUID and object that was
        /// denied deletion.
        /// </summary>
        private static void LogDeleteReferenceObjectDenied(
          int userId,
          int hostId,
          Guid groupId,
          int objectId)
        {
            DeleteRecordsWriter.WriteToLog(new AccessesLogRecord(AccessesLog.AccessesLogEventType.DeleteReferenceObjectDenied, userId, hostId, groupId, new int?(objectId)));
        }

        private static void WriteToLog(AccessesLogRecord logRecord)
        {
            new WriterAccessesLogRecord().WriteLogRecord(logRecord);
        }

        /// <summary>
        /// Groups that implement object instances are skipped. Otherwise, substituted objects in
        /// design contexts get an UnknownVariant conflict, and the applicability-in-products group
        /// also updates its applicability conflicts.
        /// </summary>
        private static void UpdateConflictsForSubstitutedObjects(
          ReferenceGateway gateway,
          IEnumerable<int> objectIds)
        {
            if (gateway.Group.IsObjectsInstancesImpl)
                return;
            DesignContextsGateway contextsGateway = new DesignContextsGateway((Gateway)gateway, gateway.Group.Key.Id);
            contextsGateway.UpdateConflictsForSubstitutedObjects(objectIds, ConflictWithOriginal.UnknownVariant);
            Guid key = gateway.Group.Key.Guid;
            System.Guid applicabilityInProducts = SystemParameterGroups.ApplicabilityInProducts;
            if (!(key == applicabilityInProducts))
                return;
            contextsGateway.UpdateConflictsForApplicability(objectIds);
        }

        /// <summary>
        /// Applies only to the master-data-servers group. Every active reference group is scanned,
        /// and the first group holding a Normal or Prototype row whose OriginalObjectId is one of
        /// the ids stops deletion with an AccessDenied fault naming that group.
        /// </summary>
        private static void ValidateMasterDataServers(
          ReferenceGateway gateway,
          IReadOnlyCollection<int> objectIds)
        {
            Guid key = gateway.Group.Key.Guid;
            System.Guid dataServers = SystemParameterGroups.MasterDataServers;
            if (!(key == dataServers))
                return;
            foreach (ParameterGroup parameterGroup in new ParameterGroupsGateway((Gateway)gateway).GetParameterGroups(ParameterGroupType.Reference, 0, true, false))
            {
                if (parameterGroup.ActivityStatus == GroupActivityStatus.Normal)
                {
                    ReferenceGateway referenceGateway = new ReferenceGateway((Gateway)gateway, parameterGroup);
                    DataLoadSettings parameters = new DataLoadSettings()
                    {
                        LoadMode = DataLoadSettings.LoadingMode.Select,
                        LoadChildrenCount = true,
                        States = new List<ReferenceDataObject.States>(2)
            {
              ReferenceDataObject.States.Normal,
              ReferenceDataObject.States.Prototype
            }
                    };
                    parameters.LoadParameters.Groups.Add(parameterGroup.Key.Id);
                    if (referenceGateway.HasReferenceData(parameters, (Action<SelectQueryBuilder>)(query => query.WithOneOfTerm(SystemFields.OriginalObjectId, (IEnumerable<int>)objectIds))))
                    {
                        string error = string.Format(Strings.Texts.ObjectsBelongToAnotherServer, (object)parameterGroup.Caption);
                        throw Fault.Build<string>(FaultType.AccessDenied, error, error, (Exception)null, false);
                    }
                }
            }
        }

        /// <summary>
        /// Applies only to the characteristic-objects group. It uses the single-id overload for one
        /// id and the set overload for several, and an empty collection checks nothing.
        /// </summary>
        private static void ValidateCharacteristicObjects(
          ReferenceGateway gateway,
          IReadOnlyCollection<int> objectIds)
        {
            Guid key = gateway.Group.Key.Guid;
            System.Guid characteristicObjects = SystemParameterGroups.CharacteristicObjects;
            if (!(key == characteristicObjects))
                return;
            CharacteristicsGateway characteristicsGateway = new CharacteristicsGateway(gateway);
            if (objectIds.Count == 1 && characteristicsGateway.IsCharacteristicUsagesExist(objectIds.First<int>()) || objectIds.Count > 1 && characteristicsGateway.IsCharacteristicUsagesExist(objectIds))
                throw Fault.Build(FaultType.DeleteCharacteristicWithUsages);
        }

        /// <summary>
        /// Applies only to the structure-variants group, and throws when any applicability record
        /// refers to one of the variants.
        /// </summary>
        private static void ValidateDeleteStructureVariants(
          ReferenceGateway gateway,
          IReadOnlyCollection<int> objectIds)
        {
            Guid key = gateway.Group.Key.Guid;
            System.Guid structureVariants = SystemParameterGroups.StructureVariants;
            if (!(key == structureVariants))
                return;
            ApplicabilityRecordsGateway recordsGateway = new ApplicabilityRecordsGateway(gateway.Database, gateway.Session);
            if (recordsGateway.IsApplicabilityRecordsExists(objectIds))
                throw Fault.Build(FaultType.StructureVariantInUse);
        }
    }
}
