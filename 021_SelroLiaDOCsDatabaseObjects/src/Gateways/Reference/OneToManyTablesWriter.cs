/*
 * Applies the rows of one-to-many child tables to the database batch for a set of parent objects.
 * For each child group, the incoming data is split into links to add or update and ids to remove.
 * When existing objects are being edited, edit rights on the parents are checked first. Child ids
 * are then matched against what is already stored under each parent. Insert, update and delete
 * queries are appended to the batch, and cached entries for the touched objects are reset.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Logging;
using AccessesLog = SelroLia.DOCs.Data.Logging.AccessesLog;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference.Links;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;
using SelroLia.DOCs.DatabaseObjects.Import;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference
{
    internal static class OneToManyTablesWriter
    {
        /// <summary>
        /// Handles each child group separately, giving it a derived context whose ParameterGroup is
        /// that group, so the per-group code reads the group from the context.
        /// </summary>
        public static void Update(BatchBuildersContext context, bool adding, Dictionary<ParameterGroup, List<TempDataObject>> oneToManyTablesDataMap)
        {
            foreach (KeyValuePair<ParameterGroup, List<TempDataObject>> pair in oneToManyTablesDataMap)
            {
                Update(new BatchBuildersContext(context, (ParameterGroupCollection)null, pair.Key, context.ImportContext), adding, pair.Value);
            }
        }

        private static void Update(BatchBuildersContext context, bool adding, List<TempDataObject> dataList)
        {
            // addLinksMap pairs each parent with the child objects to insert or update;
            // removeLinksMap pairs each parent with the child ids to delete.
            var (addLinksMap, removeLinksMap) = ObjectListActionMapBuilder.BuildLinkMaps(context.ParameterGroup, adding, dataList);
            if (addLinksMap.Count == 0 && removeLinksMap.Count == 0)
                return;

            // Access is checked only in edit mode (adding is false); parents that are being
            // created are not checked.
            if (!adding)
                CheckAccess(context, addLinksMap, removeLinksMap);

            // Add and update queries go into the batch before delete queries.
            AppendAddQueries(context, adding, addLinksMap);
            AppendRemoveQueries(context, removeLinksMap);
        }

        /// <summary>
        /// Throws on the first parent for which ObjectEdit access is explicitly denied, after
        /// writing an access-log record. A null access entry counts as allowed.
        /// </summary>
        private static void CheckAccess(BuildersContext context, List<ObjectListValues<ReferenceDataObject>> addLinksMap, List<ObjectListValues<int>> removeLinksMap)
        {
            // Keyed by parent id, so a parent that appears in both maps, or more than once, is
            // requested only once; the last object seen for an id is kept.
            var accessRequestInfosMap = new Dictionary<int, ReferenceDataObject>(addLinksMap.Count + removeLinksMap.Count);
            foreach (ReferenceDataObject dataObject in addLinksMap.Select(d => d.Data.DataObject))
            {
                accessRequestInfosMap[dataObject.Key.Id] = dataObject;
            }
            foreach (ReferenceDataObject dataObject in removeLinksMap.Select(d => d.Data.DataObject))
            {
                accessRequestInfosMap[dataObject.Key.Id] = dataObject;
            }

            var accessMap = context.DataCache.ObjectAccessCommands.GetCommandAccesses(
                context.ReferenceGateway, context.ParameterGroupsGateway, AccessCommandId.ObjectEdit, accessRequestInfosMap.Values);
            foreach (int objId in accessRequestInfosMap.Keys)
            {
                AllowedObjectInfo accessInfo = accessMap[objId];
                if (accessInfo != null && accessInfo.IsAllowed == false)
                {
                    var accessesLogRecord = new AccessesLogRecord(AccessesLog.AccessesLogEventType.ChangeReferenceObjectDenied, context.ReferenceGateway.Session.UserId, context.ReferenceGateway.Session.HostId, context.ParameterGroup.Key.Guid, objId);
                    var logWriter = new WriterAccessesLogRecord();
                    logWriter.WriteLogRecord(accessesLogRecord);

                    string errorMessage = string.Format(Strings.Texts.NoRightsToEditObject, objId, context.ParameterGroup.Caption);
                    throw Fault.Build(FaultType.ChangeReferenceObjectDeniedError, errorMessage, errorMessage);
                }
            }
        }

        private static void AppendAddQueries(BatchBuildersContext context, bool adding, List<ObjectListValues<ReferenceDataObject>> addLinksMap)
        {
            // capacity is the total number of child objects over all parents and is used only to
            // presize collections; for example, two parents with 3 and 4 children give 7.
            if (addLinksMap.Count == 0)
                return;

            int capacity = addLinksMap.Sum(d => d.Values.Count);
            // Must run before PrepareUpdateListObject, because it can rewrite child ids and so
            // change which children count as new.
            CheckListObjectIds(context.ReferenceGateway, adding, context.ParameterGroup, addLinksMap, capacity, context.ImportContext);
            var (newListObjects, updateListObjects, cachedLinksKeys) = PrepareUpdateListObject(addLinksMap, capacity);

            AddRecordsQueryBuilders.BuildNewListObjectsBatch(context, adding, newListObjects);
            UpdateRecordsQueryBuilders.BuildUpdateListObjectsBatch(context, updateListObjects);

            // Only the keys of updated rows are reset here; newly inserted children add no keys.
            ChildObjectsCache.RemoveObjectsFromCache(context.ParameterGroup.Key.Id, cachedLinksKeys, false);
            CachedObjectActionsManager.Instance.ReferenceObjectsAddedOrUpdated(context.Database, context.ParameterGroup.Key.Id, cachedLinksKeys);
        }

        /// <summary>
        /// In edit mode, makes the client-supplied child keys agree with the rows stored under the
        /// same parent. Ids that are not found under that parent are reset to 0, so those children
        /// are inserted. Guid-only keys that are found get the stored id, so those children are
        /// updated.
        /// </summary>
        private static void CheckListObjectIds(ReferenceGateway gateway, bool adding, ParameterGroup objectListGroup, List<ObjectListValues<ReferenceDataObject>> addLinksMap, int capacity, ImportContext importContext)
        {
            if (adding)
                return;

            var idsMap = new Dictionary<int, (ReferenceDataObject SourceObject, ReferenceDataObject ListObject)>(capacity);
            var guidsMap = new Dictionary<Guid, (ReferenceDataObject SourceObject, ReferenceDataObject ListObject)>();
            foreach (ObjectListValues<ReferenceDataObject> pair in addLinksMap)
            {
                ReferenceDataObject sourceObject = pair.Data.DataObject;
                foreach (ReferenceDataObject referenceObject in pair.Values)
                {
                    // Children with an empty key are left as they are and later go to the insert
                    // list.
                    if (referenceObject.Key.IsEmpty)
                        continue;

                    // Dictionary.Add throws if two children in the call share an id, or share a
                    // guid.
                    if (referenceObject.Key.Id > 0)
                        idsMap.Add(referenceObject.Key.Id, (sourceObject, referenceObject));
                    else
                        guidsMap.Add(referenceObject.Key.Guid, (sourceObject, referenceObject));
                }
            }
            if (idsMap.Count > 0)
            {
                // The query returns only ids that exist under the given parent. For example,
                // children 5 and 9 under parent 3, with only 5 stored there, leave 9 in the map;
                // its id is then set to 0.
                foreach (int id in BuildCheckIdsQuery(gateway, objectListGroup, idsMap, importContext).ExecuteList<int>())
                {
                    idsMap.Remove(id);
                }
                foreach (ReferenceDataObject object_ in idsMap.Values.Select(p => p.ListObject))
                {
                    object_.Key.Id = 0;
                }
            }
            if (guidsMap.Count > 0)
            {
                // Columns are read by position: 0 is the id and 1 is the guid, matching the field
                // order in BuildCheckGuidsQuery. Guids with no matching row keep their
                // non-positive id.
                using (DbDataReader reader = BuildCheckGuidsQuery(gateway, objectListGroup, guidsMap, importContext).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int id = reader.GetInt32(0);
                        Guid guid = reader.GetGuid(1);
                        if (guidsMap.TryGetValue(guid, out var objects))
                            objects.ListObject.Key.Id = id;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a constant row set of (MasterId, Id) pairs under the alias "d" and inner-joins it
        /// to the child table on both columns. A stored row is returned only when its id belongs to
        /// the same parent that sent it, and when it also passes the update terms added for the
        /// gateway and import context.
        /// </summary>
        private static SelectQueryBuilder BuildCheckIdsQuery(ReferenceGateway gateway, ParameterGroup objectListGroup, Dictionary<int, (ReferenceDataObject SourceObject, ReferenceDataObject ListObject)> idsMap, ImportContext importContext)
        {
            var database = gateway.Database;
            string alias = gateway.Alias(objectListGroup);

            var query = SelectQueryBuilder.Create(objectListGroup, alias, database)
                .AddField(alias, SystemFields.Id)
                .WithContext();
            query.EncryptionSupported = gateway.EncryptionSupported;
            QueryTermsManager.AddUpdateTerms(gateway, importContext, query, alias);

            // The constant row set is sized to the number of ids to check, with one row per map
            // entry.
            var conditionQuery = ConstantSelectQueryBuilder.Create("d", database, idsMap.Count, true);

            foreach (KeyValuePair<int, (ReferenceDataObject SourceObject, ReferenceDataObject ListObject)> pair in idsMap)
            {
                conditionQuery.SetFieldValue(SystemFields.MasterId, pair.Value.SourceObject.Key.Id);
                conditionQuery.SetFieldValue(SystemFields.Id, pair.Key);
            }

            var join = query.AddJoinQuery(conditionQuery, "d", JoinType.Inner);
            join.On.AddTerm(alias, SystemFields.MasterId, "=", "d", SystemFields.MasterId);
            join.On.AddTerm(alias, SystemFields.Id, "=", "d", SystemFields.Id);
            return query;
        }

        /// <summary>
        /// Same approach as BuildCheckIdsQuery, but the join is on (MasterId, Guid), and both the
        /// id and the guid are returned so that ids can be assigned back by guid.
        /// </summary>
        private static SelectQueryBuilder BuildCheckGuidsQuery(ReferenceGateway gateway, ParameterGroup objectListGroup, Dictionary<Guid, (ReferenceDataObject SourceObject, ReferenceDataObject ListObject)> guidsMap, ImportContext importContext)
        {
            var database = gateway.Database;
            string alias = gateway.Alias(objectListGroup);

            var query = SelectQueryBuilder.Create(objectListGroup, alias, database)
                .AddField(alias, SystemFields.Id)
                .AddField(alias, SystemFields.Guid)
                .WithContext();
            query.EncryptionSupported = gateway.EncryptionSupported;
            QueryTermsManager.AddUpdateTerms(gateway, importContext, query, alias);

            var conditionQuery = ConstantSelectQueryBuilder.Create("d", database, guidsMap.Count, true);

            foreach (KeyValuePair<Guid, (ReferenceDataObject SourceObject, ReferenceDataObject ListObject)> pair in guidsMap)
            {
                conditionQuery.SetFieldValue(SystemFields.MasterId, pair.Value.SourceObject.Key.Id);
                // The guid is passed through database.Escape before it is placed in the constant
                // row set.
                conditionQuery.SetFieldValue(SystemFields.Guid, database.Escape(pair.Key));
            }

            var join = query.AddJoinQuery(conditionQuery, "d", JoinType.Inner);
            join.On.AddTerm(alias, SystemFields.MasterId, "=", "d", SystemFields.MasterId);
            join.On.AddTerm(alias, SystemFields.Guid, "=", "d", SystemFields.Guid);

            return query;
        }

        /// <summary>
        /// Links each child to its parent and sorts the child into the insert list or the update
        /// list. It also collects the object ids whose cache entries must be reset after updates.
        /// </summary>
        private static (List<TempDataObject> newListObjects, List<TempDataObject> updateListObjects, HashSet<int> linksKeysForCacheReset) PrepareUpdateListObject(List<ObjectListValues<ReferenceDataObject>> addLinksMap, int capacity)
        {
            var newListObjects = new List<TempDataObject>(capacity);
            var updateListObjects = new List<TempDataObject>(capacity);
            var cachedLinksKeys = new HashSet<int>();
            foreach (ObjectListValues<ReferenceDataObject> pair in addLinksMap)
            {
                var tempSourceObject = pair.Data;
                var sourceObject = tempSourceObject.DataObject;
                foreach (ReferenceDataObject listObject in pair.Values)
                {
                    listObject.MasterId = sourceObject.Key.Id;
                    // A parent with MasterId 0 is itself the root. For example, parent 7 with
                    // MasterId 0 gives RootId 7, and parent 12 under 7 with RootId 7 also gives 7.
                    listObject.RootId = sourceObject.MasterId == 0 ? sourceObject.Key.Id : sourceObject.RootId;
                    TempDataObject temp = TempDataObject.Create(listObject, tempSourceObject.Version, tempSourceObject.ClientViewId);
                    // Any id below 1, including negative ids, is set to 0 and the child is
                    // inserted.
                    if (listObject.Key.Id < 1)
                    {
                        listObject.Key.Id = 0;
                        newListObjects.Add(temp);
                    }
                    else
                    {
                        updateListObjects.Add(temp);
                        // Both parent and child ids are collected, along with their ParentIds, so
                        // that cache entries built for any of them are reset.
                        cachedLinksKeys.Add(sourceObject.ParentId);
                        cachedLinksKeys.Add(sourceObject.Key.Id);
                        cachedLinksKeys.Add(listObject.ParentId);
                        cachedLinksKeys.Add(listObject.Key.Id);
                    }
                }
            }
            return (newListObjects, updateListObjects, cachedLinksKeys);
        }

        /// <summary>
        /// Deletes child rows for each parent, in chunks of at most MaxRowsPerInsert ids. When the
        /// reference group uses a recycle bin and the gateway does not support desktop, released
        /// rows are flagged instead of deleted.
        /// </summary>
        private static void AppendRemoveQueries(BatchBuildersContext context, List<ObjectListValues<int>> removeLinksMap)
        {
            if (removeLinksMap.Count == 0)
                return;

            ParameterGroup referenceGroup = context.ReferenceGateway.Group;
            DatabaseGateway database = context.ReferenceGateway.Database;
            bool supportsDesktop = context.ReferenceGateway.SupportsDesktop;
            bool encryptionSupported = context.ReferenceGateway.EncryptionSupported;

            foreach (ObjectListValues<int> pair in removeLinksMap)
            {
                ReferenceDataObject sourceObject = pair.Data.DataObject;

                // Makes sure the parent's parameter group is loaded into the data cache before
                // queries for its children are built.
                context.DataCache.ParameterGroups.GetOrAdd(context.ParameterGroupsGateway, sourceObject);

                foreach (ICollection<int> part in pair.Values.SplitBy(context.Database.Features.MaxRowsPerInsert))
                {
                    if (referenceGroup.SupportsRecycleBin && !supportsDesktop)
                    {
                        // This select runs immediately, not through the batch. It finds the ids in
                        // the chunk that have IsRelease 1 and Hash 0.
                        var query = SelectQueryBuilder.Create(context.ParameterGroup, database);
                        query.EncryptionSupported = encryptionSupported;
                        query.AddField(SystemFields.Id);
                        query.Where.AddOneOfTerm(SystemFields.Id, part);
                        query.Where.AddTerm(SystemFields.IsRelease, "=", 1);
                        query.Where.AddTerm(SystemFields.Hash, "=", 0);
                        List<int> releasedIds = new List<int>(part.Count);
                        using (DbDataReader reader = query.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                releasedIds.Add(reader.GetInt32(0));
                                // Removing the id from the chunk keeps it out of the delete below,
                                // so a released row is flagged and not deleted.
                                part.Remove(reader.GetInt32(0));
                            }
                        }
                        if (releasedIds.Count > 0)
                        {
                            // Sets Hash to 1 on those released rows; the Where terms repeat the
                            // select's IsRelease and Hash conditions.
                            var updateQuery = UpdateQueryBuilder.Create(context.ParameterGroup, database);
                            updateQuery.SetFieldValue(SystemFields.Hash, 1);
                            updateQuery.Where.AddOneOfTerm(SystemFields.Id, releasedIds);
                            updateQuery.Where.AddTerm(SystemFields.IsRelease, "=", 1);
                            updateQuery.Where.AddTerm(SystemFields.Hash, "=", 0);
                            context.Batch.AddQuery(updateQuery);
                        }
                    }

                    // The chunk can be empty here if every id in it was a released row.
                    if (part.Count > 0)
                    {
                        var query = DeleteQueryBuilder.Create(context.ParameterGroup, database);
                        query.Where.AddOneOfTerm(SystemFields.Id, part);
                        QueryTermsManager.AddUpdateTerms(context.ReferenceGateway, query);
                        context.Batch.AddQuery(query);
                        foreach (int objectId in part)
                        {
                            // A new link builder is created for each deleted child. It appends
                            // queries that delete that child's links in the same batch as the row
                            // delete.
                            var linkQueriesBuilder = new LinkQueriesBuilder(context.ReferenceGateway);
                            linkQueriesBuilder.BuildDeleteLinksQueries(context.Batch, context.ParameterGroup.Key.Id, objectId, null, false, false);
                        }
                    }
                }
            }
        }
    }
}
