/*
 * Writes one access object into the xAccessRights table as a single multi-row insert or update
 * covering a list of object ids, and supplies the steps around such a save. Those steps are
 * writing the change to the data or structure log, refreshing the cached access rights, and
 * queuing queries that recompute each object's inherited access object from its owner. All queries
 * are only added to a caller's Batch and run with it. GetAccessTypeId picks the access type stored
 * on a row, and AccessInfo is a value-compared record whose set of linked objects is built up by
 * reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways.Logging;
using SelroLia.DOCs.DatabaseObjects.Gateways.Logging.DataLog;


namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    /// <summary>
    /// Предоставляет доступ к прямым объектам и правам доступа к этим объектам.
    /// </summary>
    public partial class AccessGateway : Gateway
    {
        /// <summary>
        /// Adds at most one query to the batch, writing the same access object for every id in
        /// objectIds, so the row count equals objectIds.Count and ObjectID is the only column that
        /// differs per row.
        /// </summary>
        private void AddSaveAccessObjectQuery(int referenceId, IReadOnlyList<int> objectIds, int stageId,
            AccessObject accessObject, List<GuidKey> savedGroupGuids, Batch batch)
        {
            // A GroupId of 0 means the group got its id during the same save, so the id is looked
            // up by Guid in savedGroupGuids; if no match is found or the match still has id 0,
            // nothing is added to the batch.
            if (accessObject.GroupId == 0)
            {
                var savedGroup = savedGroupGuids.FirstOrDefault(k => k.Guid == accessObject.GroupGuid);
                if (savedGroup == null || savedGroup.Id == 0)
                    return;

                accessObject.GroupId = savedGroup.Id;
            }

            // A primary key equal to _defaultOwnerPrimaryKey is reset to 0, so that row is
            // inserted as a new record instead of updated.
            if (accessObject.PrimaryKey == _defaultOwnerPrimaryKey)
            {
                accessObject.PrimaryKey = 0;
            }

            // PrimaryKey above 0 selects an update of the existing row, otherwise an insert;
            // exactly one builder is non-null, and query refers to it so the shared steps below
            // work for both.
            var updateQuery = accessObject.PrimaryKey > 0
                ? UpdateQueryBuilder.Create(SystemTables.xAccessRights, Database) : null;
            var insertQuery = accessObject.PrimaryKey <= 0
                ? InsertQueryBuilder.Create(SystemTables.xAccessRights, Database) : null;
            FieldValuesQueryBuilder query = updateQuery;
            if (updateQuery == null)
                query = insertQuery;

            // The multi-row values are aliased "u"; for an update the target table is aliased "s"
            // and rows are matched on ObjectID.
            query.UseMultipleOptions(objectIds.Count);

            query.MultipleOptions.DataTableAlias = "u";
            if (updateQuery != null)
            {
                updateQuery.TableAlias = Database.Naming.GetAlias("s");
                query.MultipleOptions.AddUpdateOnField(Fields.xAccessRights.ObjectID);
            }

            // редактирование права относится к объекту или группе в свойствах группы.
            var accessTypeId = GetAccessTypeId(referenceId, 1, stageId, accessObject);

            // The access type above is computed with objectId fixed at 1, so it is always Object,
            // Link when LinkId is non-zero, or Owner, never Reference or Stage. An update
            // addresses its row by PrimaryKey.
            if (updateQuery != null)
            {
                updateQuery.Where.AddTerm(Fields.xAccessRights.PrimaryKey, "=", accessObject.PrimaryKey);
                // When duplicate checks are on, the join "j" compares the new values "u" with
                // existing rows on every identifying column, including LinkTypeID.
                if (AccessRightsDuplicateChecks)
                {
                    var join = query.MultipleOptions.AddCheckExistenceJoin(
                        "j", Fields.xAccessRights.PrimaryKey);
                    join.On.AddTermEquals("j", Fields.xAccessRights.AccessTypeID, "u", Fields.xAccessRights.AccessTypeID);
                    join.On.AddTermEquals("j", Fields.xAccessRights.AccessGroupID, "u", Fields.xAccessRights.AccessGroupID);
                    join.On.AddTermEquals("j", Fields.xAccessRights.UserID, "u", Fields.xAccessRights.UserID);
                    join.On.AddTermEquals("j", Fields.xAccessRights.ReferenceID, "u", Fields.xAccessRights.ReferenceID);
                    join.On.AddTermEquals("j", Fields.xAccessRights.ObjectID, "u", Fields.xAccessRights.ObjectID);
                    join.On.AddTermEquals("j", Fields.xAccessRights.StageID, "u", Fields.xAccessRights.StageID);
                    join.On.AddTermEquals("j", Fields.xAccessRights.LinkTypeID, "u", Fields.xAccessRights.LinkTypeID);
                    join.On.AddTermEquals("j", Fields.xAccessRights.LinkID, "u", Fields.xAccessRights.LinkID);
                    join.On.AddTermEquals("j", Fields.xAccessRights.AccessDirection, "u", Fields.xAccessRights.AccessDirection);
                }
            }

            // Inserts always get an existence join. It leaves out LinkTypeID, and for Object
            // rights also AccessGroupID, so an existing object right that differs only in its
            // group counts as a match.
            if (insertQuery != null)
            {
                var join = query.MultipleOptions.AddCheckExistenceJoin(
                        "j", Fields.xAccessRights.AccessTypeID);
                join.On.AddTermEquals("j", Fields.xAccessRights.AccessTypeID, "u", Fields.xAccessRights.AccessTypeID);
                join.On.AddTermEquals("j", Fields.xAccessRights.AccessDirection, "u", Fields.xAccessRights.AccessDirection);
                join.On.AddTermEquals("j", Fields.xAccessRights.ReferenceID, "u", Fields.xAccessRights.ReferenceID);
                join.On.AddTermEquals("j", Fields.xAccessRights.ObjectID, "u", Fields.xAccessRights.ObjectID);
                join.On.AddTermEquals("j", Fields.xAccessRights.UserID, "u", Fields.xAccessRights.UserID);
                if (accessTypeId != AccessTypeID.Object)
                    join.On.AddTermEquals("j", Fields.xAccessRights.AccessGroupID, "u", Fields.xAccessRights.AccessGroupID);
                join.On.AddTermEquals("j", Fields.xAccessRights.StageID, "u", Fields.xAccessRights.StageID);
                join.On.AddTermEquals("j", Fields.xAccessRights.LinkID, "u", Fields.xAccessRights.LinkID);
            }

            // Each single value is repeated objectIds.Count times so every column has one value
            // per row; ObjectID takes the list itself.
            query.SetFieldOneValues(Fields.xAccessRights.AccessTypeID, (int)accessTypeId, objectIds.Count);
            query.SetFieldOneValues(Fields.xAccessRights.AccessDirection, (int)accessObject.AccessDirection, objectIds.Count);
            query.SetFieldOneValues(Fields.xAccessRights.ReferenceID, referenceId, objectIds.Count);
            query.SetFieldValues(Fields.xAccessRights.ObjectID, objectIds);
            query.SetFieldOneValues(Fields.xAccessRights.UserID, accessObject.UserId, objectIds.Count);
            query.SetFieldOneValues(Fields.xAccessRights.AccessGroupID, accessObject.GroupId, objectIds.Count);
            query.SetFieldOneValues(Fields.xAccessRights.StageID, stageId, objectIds.Count);
            query.SetFieldOneValues(Fields.xAccessRights.LinkID, accessObject.LinkId, objectIds.Count);

            // A missing start or end date is stored as the server's minimum or maximum date value,
            // so the range is open on that side; a given date is escaped into a SQL literal.
            string startDate = accessObject.StartDate == null
                ? DatabaseValuesManager.GetDateTimeMinValue(DatabaseServer)
                : (string)Database.Escape(accessObject.StartDate);
            string endDate = accessObject.EndDate == null
                ? DatabaseValuesManager.GetDateTimeMaxValue(DatabaseServer)
                : (string)Database.Escape(accessObject.EndDate);
            query.SetFieldOneValues(Fields.xAccessRights.StartDate, startDate, objectIds.Count);
            query.SetFieldOneValues(Fields.xAccessRights.EndDate, endDate, objectIds.Count);

            // The same now-expression feeds both the creation and the edit date; on SQL Server it
            // is wrapped in parentheses.
            var now = Database.DatabaseServer == DatabaseServerType.SqlServer
                ? $"({SysFunc.Now()})"
                : SysFunc.Now();
            // Author and creation date are written only on insert, while editor and edit date are
            // set on both insert and update.
            if (insertQuery != null)
            {
                query.SetFieldOneValues(Fields.xAccessRights.AuthorID, Session.UserId, objectIds.Count);
                query.SetFieldOneValues(Fields.xAccessRights.CreationDate, now, objectIds.Count);
            }
            query.SetFieldOneValues(Fields.xAccessRights.EditorID, Session.UserId, objectIds.Count);
            query.SetFieldOneValues(Fields.xAccessRights.EditDate, now, objectIds.Count);
            batch.AddQuery(query);
        }

        /// <summary>
        /// Chooses the log from which ids are set. For example (5, 10, 0) writes the object's data
        /// log with new and old rights, and (5, 0, 3) writes the reference structure log because
        /// any positive reference with objectId 0 wins. (0, 0, 3) is a stage change and is neither
        /// logged nor warned about. Other combinations, such as (5, 10, 3) or (0, 0, 0), only
        /// produce a warning.
        /// </summary>
        private void WriteSetAccessEventToLog(int referenceId, int objectId, int stageId, IReadOnlyList<AccessObject> accessObjects, IReadOnlyList<AccessObject> oldAccessObjects)
        {
            bool writeObjAccess = referenceId > 0 && objectId > 0 && stageId == 0;
            bool writeRefAccess = referenceId > 0 && objectId == 0;
            bool writeStageAccess = referenceId == 0 && objectId == 0 && stageId > 0;

            if (writeObjAccess)
            {
                // пишем в лог логичский пакет установки прав
                var dataLogWriteAccessGateway = new DataLogWriteAccessGateway(this);
                dataLogWriteAccessGateway.LogSetAcessToReferenceObject(referenceId, objectId, accessObjects, oldAccessObjects);
            }
            else if(writeRefAccess)
            {
                // пишем в лог подключения прав доступа
                var structureLogWriteAccessGateway = new StructureLogWriteAccessGateway(this);
                structureLogWriteAccessGateway.LogSetAcessToReference(referenceId, accessObjects, oldAccessObjects);
            }
            else if (!writeStageAccess)
            {
                GatewayLogger.Warn("AccessGateway.WriteEventToLog: Пропущена запись в лог. Параметры: referenceId={referenceId}, objectId={objectId} , stageId={stageId}", referenceId, objectId, stageId);
            }
        }

        /// <summary>
        /// Bulk form: with a positive reference and stage 0 it writes one data-log entry per
        /// object, each with an empty old-rights list; otherwise it writes one warning per object
        /// id.
        /// </summary>
        private void WriteSetAccessEventToLog(int referenceId, IReadOnlyList<int> objectIds, int stageId, IReadOnlyList<AccessObject> accessObjects)
        {
            bool writeObjAccess = referenceId > 0 && stageId == 0;

            if (writeObjAccess)
            {
                // пишем в лог логичский пакет установки прав
                var dataLogWriteAccessGateway = new DataLogWriteAccessGateway(this);
                foreach (var objId in objectIds)
                {
                    dataLogWriteAccessGateway.LogSetAcessToReferenceObject(referenceId, objId, accessObjects, Array.Empty<AccessObject>());
                }
            }
            else
            {
                foreach (var objId in objectIds)
                {
                    GatewayLogger.Warn("AccessGateway.WriteEventToLog: Пропущена запись в лог. Параметры: referenceId={referenceId}, objectId={objectId} , stageId={stageId}", referenceId, objId, stageId);
                }
            }
        }

        /// <summary>
        /// Any positive stage id refreshes the stage cache as a whole, not just that stage.
        /// </summary>
        private void RefreshStagesAccessRightsCache(int stageId)
        {
            if (stageId > 0)
                AccessRightsCacheGateway.RefreshStages(Database, AccessCommandId.Any);
        }

        /// <summary>
        /// More than 25 ids, or cacheDeleted, refreshes the whole reference and returns before the
        /// cached options are touched; 30 ids, for example, take that path. Up to 25 ids are
        /// refreshed one object at a time. objectIds is enumerated by Count() and again by
        /// RefreshObjects.
        /// </summary>
        private void RefreshReferencesAccessRightsCache(int referenceId, IEnumerable<int> objectIds, bool cacheDeleted)
        {
            if (referenceId <= 0)
                return;

            if (cacheDeleted || objectIds.Count() > 25)
            {
                AccessRightsCacheGateway.RefreshReference(Database, AccessCommandId.Any, referenceId);
                return;
            }

            AccessRightsCacheGateway.RefreshObjects(Database, AccessCommandId.Any, referenceId, objectIds);

            // No cached options for the reference means there is nothing to keep in step with the
            // refreshed cache.
            var refOptions = ParameterGroupOptionsCache.FindOptions(referenceId);
            if (refOptions == null)
                return;

            int maxAccessDirection = GetReferenceMaxAccessDirection(referenceId);
            // Stores the reference's highest access direction under the arc_AccessDirection key as
            // text, read back from the freshly refreshed cache table.
            refOptions[Fields.AccessRightsCache.arc_AccessDirection.EnumToString()] = maxAccessDirection.ToString();
        }

        /// <summary>
        /// List form: always refreshes per object, whatever the count, then updates the cached
        /// options the same way.
        /// </summary>
        private void RefreshReferencesAccessRightsCache(int referenceId, IReadOnlyList<int> objectIds)
        {
            if (referenceId <= 0)
                return;

            AccessRightsCacheGateway.RefreshObjects(Database, AccessCommandId.Any, referenceId, objectIds);

            var refOptions = ParameterGroupOptionsCache.FindOptions(referenceId);
            if (refOptions == null)
                return;

            int maxAccessDirection = GetReferenceMaxAccessDirection(referenceId);
            refOptions[Fields.AccessRightsCache.arc_AccessDirection.EnumToString()] = maxAccessDirection.ToString();
        }

        /// <summary>
        /// Returns MAX(arc_AccessDirection) over the cache rows of the given reference as an int.
        /// </summary>
        private int GetReferenceMaxAccessDirection(int referenceID)
        {
            return SelectQueryBuilder.Create<SystemTables>(SystemTables.AccessRightsCache, Database)
                .AddValueField(SysFunc.Max(Field(Fields.AccessRightsCache.arc_AccessDirection))).WithTerm(Fields.AccessRightsCache.arc_ReferenceID, OperationType.Equal, referenceID).ExecuteInt(true);
        }

        /// <summary>
        /// Single-object form: returns for non-positive ids or when access is disabled on the
        /// reference's group, and throws ParameterGroupNotFound when the group is missing. It reads
        /// the object's OwnerID, queues recomputation of the object's access object from that
        /// owner, then adds the link-inherited access query.
        /// </summary>
        private void BuildQueriesUpdateAccessRightsTable(
            int referenceId, int objectId,
            HashSet<int> accessDependedObjects,
            Batch batch)
        {
            if (referenceId <= 0 || objectId <= 0)
                return;

            var groupsGateway = new ParameterGroupsGateway(this);
            var group = groupsGateway.GetParameterGroup(referenceId, true) ?? throw Fault.Build(FaultType.ParameterGroupNotFound);
            if (!group.IsAccessEnabled())
                return;

            var selectOwner = SelectQueryBuilder.Create(group, Database);
            selectOwner.Top = 1;
            selectOwner.AddField(Fields.System.OwnerID);
            selectOwner.Where.AddTerm(Fields.System.PrimaryKey, "=", objectId);
            int ownerId = selectOwner.ExecuteInt();
            // An object whose owner is itself takes no access from an owner, so only owned objects
            // get the update batch.
            if (ownerId != objectId)
                batch.AddBatch(AccessGatewayQueries
                    .BuildAccessObjectUpdateBatch(this, group, null, objectId, ownerId, objectId));

            batch.TryAddQuery(LinkInheritedAccessHelper
                .xPrepareUpdateAccessObjectQuery(
                    Database, referenceId, accessDependedObjects, objectId));
        }

        /// <summary>
        /// Multi-object form: reads owners for all ids at once and groups the owned objects by
        /// owner. For example {10→10, 11→10, 12→10, 13→20} gives {10: [11, 12], 20: [13]}, so one
        /// update batch is built per owner. Ids not found in the table are left out, and if none
        /// are found nothing is queued.
        /// </summary>
        private void BuildQueriesUpdateAccessRightsTable(
            int referenceId,
            IReadOnlyList<int> objectIds,
            Batch batch)
        {
            if (referenceId <= 0)
                return;

            var groupsGateway = new ParameterGroupsGateway(this);
            var group = groupsGateway.GetParameterGroup(referenceId, true) ?? throw Fault.Build(FaultType.ParameterGroupNotFound);
            if (!group.IsAccessEnabled())
                return;

            var accesses = ReadReferenceAccesses(group, objectIds);
            if(accesses.Count == 0)
                return;

            Dictionary<int, List<int>> includes = new Dictionary<int, List<int>>();
            foreach (var kv in accesses)
            {
                var objId = kv.Key;
                var ownerId = kv.Value;
                if (ownerId == objId)
                    continue;
                if (!includes.TryGetValue(ownerId, out var children))
                {
                    // Capacity accesses.Count is an upper bound on how many children one owner can
                    // have.
                    includes.Add(ownerId, children = new List<int>(accesses.Count));
                }
                children.Add(objId);
            }

            foreach (var include in includes)
            {
                batch.AddBatch(AccessGatewayQueries
                    .BuildAccessObjectsUpdateBatch(this, group, null, include.Value, include.Key));
            }

            // The link-inherited query gets every object read and its owner, including self-owned
            // objects skipped above; key and value enumeration of the same dictionary keep the
            // same order.
            batch.TryAddQuery(LinkInheritedAccessHelper
                .xPrepareUpdateAccessObjectQuery(
                    Database, referenceId, accesses.Keys, accesses.Values));
        }

        /// <summary>
        /// Maps each found object id to its OwnerID; ids with no row are absent, and a repeated key
        /// keeps its last row. The reader is disposed when the map is returned.
        /// </summary>
        private Dictionary<int, int> ReadReferenceAccesses(ParameterGroup group, IReadOnlyList<int> objectIds)
        {
            var select = SelectQueryBuilder.Create(group, Database);
            select.AddField(Fields.System.PrimaryKey);
            select.AddField(Fields.System.OwnerID);
            select.Where.AddOneOfTerm(Fields.System.PrimaryKey, objectIds);
            using (var reader = select.ExecuteReader())
            {
                var result = new Dictionary<int, int>(objectIds.Count);
                while (reader.Read())
                {
                    int objectId = reader.GetInt32(0);
                    int ownerId = reader.GetInt32(1);
                    result[objectId] = ownerId;
                }
                return result;
            }
        }

        /// <summary>
        /// Later rules override earlier ones. Stage is the default; a non-zero reference gives
        /// Reference, a non-zero object gives Object, and a non-zero LinkId gives Link. With
        /// objectId 0, no link and a stage set, the result becomes Object, so (5, 0, 3) yields
        /// Object. An Owner type on the access object always wins.
        /// </summary>
        private static AccessTypeID GetAccessTypeId(int referenceId, int objectId, int stageId, AccessObject accessObject)
        {
            var accessTypeId = AccessTypeID.Stage;

            if (referenceId != 0 || accessObject.AccessTypeID == AccessTypeID.Reference)
                accessTypeId = AccessTypeID.Reference;
            if (objectId != 0 || accessObject.AccessTypeID == AccessTypeID.Object)
                accessTypeId = AccessTypeID.Object;
            if (accessObject.LinkId != 0)
                accessTypeId = AccessTypeID.Link;

            if (objectId == 0 && accessObject.LinkId == 0 && stageId != 0)
            {
                accessTypeId = AccessTypeID.Object;
            }
            if (accessObject.AccessTypeID == AccessTypeID.Owner)
            {
                accessTypeId = accessObject.AccessTypeID;
            }

            return accessTypeId;
        }

        /// <summary>
        /// Equality and hash use seven fields and ignore LinkPrimaryKey, ServerId, LinkedObjects
        /// and AccessObjects. StageId, AccessObjectId, ObjectOwnerId and ParentAccessObjectId are
        /// settable yet take part in both, so changing them moves the instance to a different hash
        /// slot.
        /// </summary>
        internal class AccessInfo
        {
            public AccessInfo(
                int referenceId,
                int objectId,
                int stageId,
                AccessTypeID accessTypeId)
            {
                ReferenceId = referenceId;
                ObjectId = objectId;
                StageId = stageId;
                AccessTypeID = accessTypeId;
            }

            /// <summary>
            /// Основной для связи 
            /// </summary>
            public int LinkPrimaryKey { get; set; }

            /// <summary>
            /// Идентификатор измененного справочника
            /// </summary>
            public int ReferenceId { get; }
            public int ObjectId { get; }
            public int StageId { get; set; }
            public AccessTypeID AccessTypeID { get; }
            public int AccessObjectId { get; set; }
            public int ObjectOwnerId { get; set; }
            public HashSet<AccessInfo> LinkedObjects { get; set; }
            public List<AccessObject> AccessObjects { get; set; }
            public int ParentAccessObjectId { get; set; }
            public int ServerId { get; set; }

            /// <summary>
            /// Creates the set on first use. The explicit check skips only the very same instance,
            /// and HashSet.Add then also drops a different instance that is equal by value.
            /// </summary>
            public void AddLinkedObject(AccessInfo newObject)
            {
                var linkedObjects = LinkedObjects ?? (LinkedObjects = new HashSet<AccessInfo>());
                if (linkedObjects.Any(x => ReferenceEquals(x, newObject)))
                    return;

                linkedObjects.Add(newObject);
            }

            /// <summary>
            /// Each field is shifted to a different position and the results are XOR-combined;
            /// unchecked lets the shifts wrap. The fields are the same ones Equals compares, so
            /// equal instances hash alike.
            /// </summary>
            public override int GetHashCode()
            {
                unchecked
                {
                    return (ReferenceId.GetHashCode() << 28)
                        ^ (ObjectId.GetHashCode() << 22)
                        ^ (StageId.GetHashCode() << 16)
                        ^ (AccessObjectId.GetHashCode() << 10)
                        ^ (AccessTypeID.GetHashCode() << 8)
                        ^ (ObjectOwnerId.GetHashCode() << 4)
                        ^ (ParentAccessObjectId.GetHashCode());
                }
            }

            /// <summary>
            /// For example "[Object] 5.10/0 - 0/7 @ 3": type, reference.object/stage, parent/access
            /// object, and owner.
            /// </summary>
            public override string ToString()
            {
                return $"[{AccessTypeID}] {ReferenceId}.{ObjectId}/{StageId} - {ParentAccessObjectId}/{AccessObjectId} @ {ObjectOwnerId}";
            }

            /// <summary>
            /// Compares the same seven fields the hash uses, so instances differing only in link
            /// key, server, linked objects or access objects are equal.
            /// </summary>
            public override bool Equals(object obj)
            {
                return obj is AccessInfo instance
                    && AccessTypeID == instance.AccessTypeID
                    && ReferenceId == instance.ReferenceId
                    && ObjectId == instance.ObjectId
                    && StageId == instance.StageId
                    && ParentAccessObjectId == instance.ParentAccessObjectId
                    && AccessObjectId == instance.AccessObjectId
                    && ObjectOwnerId == instance.ObjectOwnerId;
            }
        }
    }
}
