/*
 * Reads, saves and deletes access groups with their allowed and forbidden command lists, and
 * clears or deletes access rights on objects of a reference. Reads open a database session, build
 * a select query and then load each group's commands through ReadAccessGroupCommands. Writes
 * collect their queries into one Batch and execute it once. Afterwards they update the shared
 * caches (AccessCache, AccessRightsCacheGateway) and credential state. The static settings hold
 * access-check options that every instance of the gateway shares.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.DatabaseObjects.Cache;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    public partial class AccessGateway : Gateway
    {
        public const int MaxAccessObjectsToRefresh = 5;

        static ParameterGroup _parameterGroupCredentialTargets;
        static bool _isCredentialReferencesExists;
        /// <summary>
        /// A one-element array whose single element is the default int value 0.
        /// </summary>
        static readonly int[] _zeroId = new int[1];
        const int _defaultOwnerPrimaryKey = int.MaxValue;

        #region Settings

        public static bool AccessRightsDuplicateChecks { get; set; }

        static int? _objectEditDeniedGroupId;

        public static bool AccessRightsChecksAdmins { get; internal set; }
        public static bool EnableAdditionalReferencesAccessCheck { get; internal set; }

        internal static AccessCheckAlgorithms AccessCheckAlgorithm { get; set; }
        internal static AccessTermsBuilder.UseCteAndUseExistsInCaseOptimizationType UseCteAndUseExistsInCaseOptimization { get; private set; }
        internal static bool AccessCheckInMainQuery { get; set; }
        internal static bool AccessCheckLinkedReferences { get; set; }
        internal static AccessTermsBuilder.AccessCheckLinkedReferencesOptimizationType AccessCheckLinkedReferencesOptimization { get; private set; }
        public static bool EnableRelatedObjectsAccessCheck { get; internal set; }

        static readonly AccessCommandId[] _specialInstancesCommands = { AccessCommandId.FileConverter, AccessCommandId.Replication, AccessCommandId.ServerAdministration };

        #endregion

        public AccessGateway(Gateway gateway)
            : base(gateway)
        {
        }

        public AccessGateway(DatabaseGateway database, ClientSessionData session)
            : base(database, session)
        {
        }

        /// <summary>
        /// Each row read becomes an AccessGroup. The reader is closed before the commands for the
        /// whole list are loaded in one ReadAccessGroupCommands call.
        /// </summary>
        public List<AccessGroup> GetGroups(int typeId, int referenceId, int objectId)
        {
            var result = new List<AccessGroup>();
            using (var session = Database.CreateSession())
            {
                using (var reader = BuildGetGroupsQuery(Database, typeId, referenceId, objectId).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result.Add(CreateAccessGroup(reader));
                    }
                }

                ReadAccessGroupCommands(Database, result);

                return result;
            }
        }

        /// <summary>
        /// A positive typeId limits groups to that type. A referenceId of 0 or more keeps permanent
        /// groups plus groups that hold access rights on that reference. A negative referenceId
        /// keeps only permanent groups. For example, typeId = ViewerAccess, referenceId = 5 and
        /// objectId = -1 give groups of type ViewerAccess that are either non-temporary or named in
        /// any ViewerAccess or ViewerInstance right on reference 5, for any object.
        /// </summary>
        internal static SelectQueryBuilder BuildGetGroupsQuery(DatabaseGateway database, int typeId, int referenceId, int objectId)
        {
            var getGroupsQuery = AccessGatewayQueries.BuildGetGroupsSelectQuery(database);

            if (typeId > 0)
            {
                getGroupsQuery.WithTerm(Fields.AccessGroups.TypeID, OperationType.Equal, typeId);
            }

            // This OR block sits beside the type filter, so a group must match the type and then
            // either be permanent or appear in the rights subquery.
            if (referenceId >= 0)
            {
                var groupTerms = getGroupsQuery.Where.AddBlock(LogicalOperatorType.Or);
                groupTerms.AddTerm(Fields.AccessGroups.Temporary, OperationType.Equal, 0);

                var accessRightQuery = SelectQueryBuilder.Create(SystemTables.xAccessRights, database)
                    .AddField(Fields.xAccessRights.AccessGroupID);

                if (typeId > 0)
                {
                    // Viewer access also counts rights of type ViewerInstance, so groups granted
                    // either kind are returned.
                    if (typeId != (int)AccessTypes.ViewerAccess)
                    {
                        accessRightQuery.WithTerm(Fields.xAccessRights.AccessTypeID, OperationType.Equal, typeId);
                    }
                    else
                    {
                        accessRightQuery.WithOneOfTerm(
                            Fields.xAccessRights.AccessTypeID,
                            new[] { typeId, (int)AccessTypes.ViewerInstance });
                    }
                }
                else
                {
                    // With no type filter, every right type counts except Stage rights.
                    accessRightQuery.WithTerm(Fields.xAccessRights.AccessTypeID,
                        OperationType.NotEqual, (int)AccessTypeID.Stage);
                }

                accessRightQuery.WithTerm(Fields.xAccessRights.ReferenceID, OperationType.Equal, referenceId);

                // A negative objectId leaves the object unfiltered, so rights on any object of the
                // reference count.
                if (objectId >= 0)
                {
                    accessRightQuery.WithTerm(Fields.xAccessRights.ObjectID, OperationType.Equal, objectId);
                }

                // For reference 0, only rights whose StageID is 0 count.
                if (referenceId == 0)
                {
                    accessRightQuery.WithTerm(Fields.xAccessRights.StageID, OperationType.Equal, 0);
                }

                // The group primary key must be one of the AccessGroupID values the rights
                // subquery returns.
                groupTerms.AddOneOfTerm(Fields.AccessGroups.PK, accessRightQuery);
            }
            else
            {
                // A negative referenceId skips the rights subquery, so temporary groups are never
                // returned.
                getGroupsQuery.WithTerm(Fields.AccessGroups.Temporary, OperationType.Equal, 0);
            }
            return getGroupsQuery;
        }

        /// <summary>
        /// AddKeyTerm matches on the key's id or its Guid. Returns null when no group matches, and
        /// commands are loaded only for a found group.
        /// </summary>
        public AccessGroup GetGroup(GuidKey key)
        {
            using (var session = Database.CreateSession())
            {
                var query = AccessGatewayQueries.BuildGetGroupsSelectQuery(Database);
                query.SetTop(1);
                query.AddKeyTerm(key, Fields.AccessGroups.PK, Fields.AccessGroups.Guid);
                AccessGroup result = null;
                using (var reader = query.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        result = CreateAccessGroup(reader);
                    }
                }
                if (result != null)
                    ReadAccessGroupCommands(Database, new[] { result });
                return result;
            }
        }

        /// <summary>
        /// Matches the name with LIKE after escaping it with the same 255 length that SaveGroup
        /// uses for Name. Only the first matching row is read, and null is returned when there is
        /// none.
        /// </summary>
        public AccessGroup FindGroup(string name)
        {
            using (var session = Database.CreateSession())
            {
                var query = AccessGatewayQueries.BuildGetGroupsSelectQuery(Database);
                query.SetTop(1);
                query.Where.LogicalOperator = LogicalOperatorType.Or;
                query.WithTerm(Fields.AccessGroups.Name, OperationType.Like, query.Escape(name, 255));
                AccessGroup result = null;
                using (var reader = query.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        result = CreateAccessGroup(reader);
                    }
                }
                if (result != null)
                    ReadAccessGroupCommands(Database, new[] { result });
                return result;
            }
        }

        public GuidKey SaveGroup(AccessGroup group, bool overrideIfExist = true)
        {
            return SaveGroup(group, overrideIfExist, out bool isAdded);
        }

        /// <summary>
        /// An empty key means insert. Otherwise the primary key is looked up by Guid, and if none
        /// is found the group is inserted under that Guid. The group row and its command rows go
        /// into one batch. Afterwards the ObjectRead state may trigger a full access-rights
        /// refresh, and AccessCache is always reinitialised.
        /// </summary>
        public GuidKey SaveGroup(AccessGroup group, bool overrideIfExist, out bool isAdded)
        {
            var batch = new Batch(Database);
            isAdded = group.Key.IsEmpty;
            FieldValuesQueryBuilder query;
            using (var session = Database.CreateSession())
            {
                if (!isAdded)
                {
                    var idQuery = SelectQueryBuilder.Create(SystemTables.AccessGroups, Database);
                    idQuery.Top = 1;
                    idQuery.AddField(Fields.AccessGroups.PK);
                    idQuery.WithTerm(Fields.AccessGroups.Guid, OperationType.Equal, idQuery.Escape(group.Key.Guid));
                    // This stores the id found for the Guid in the key, then treats any result
                    // below 1 as "not stored yet", which switches to the insert path.
                    isAdded = (group.Key.Id = idQuery.ExecuteInt(false)) < 1;
                }
                if (isAdded)
                {
                    // A new group with no Guid gets a fresh one so it can be found by Guid later.
                    if (group.Key.Guid == Guid.Empty)
                        group.Key.Guid = Guid.NewGuid();

                    query = InsertQueryBuilder.Create(SystemTables.AccessGroups, Database);
                    // When a sequenced key can be generated, the id is known before the insert.
                    // Otherwise it comes back through ReturnIdentity once the batch runs.
                    if(PrimaryKeysGenerator.CanGenerateSequencedPrimaryKey(Database, SystemTables.AccessGroups))
                    {
                        group.Key.Id = query.CreatePrimaryKeyValue(SystemTables.AccessGroups, Fields.AccessGroups.PK);
                    }
                    ((InsertQueryBuilder)query).ReturnIdentity = true;
                    query.SetFieldValue(Fields.AccessGroups.Guid, query.Escape(group.Key.Guid));
                    query.SetFieldValue(Fields.AccessGroups.TypeID, group.TypeId);
                }
                else
                {
                    query = UpdateQueryBuilder.Create(SystemTables.AccessGroups, Database);
                    query.WithTerm(Fields.AccessGroups.PK, OperationType.Equal, group.Key.Id);
                }
                query.SetFieldValue(Fields.AccessGroups.Name, query.Escape(group.Name ?? string.Empty, 255));
                query.SetFieldValue(Fields.AccessGroups.Temporary, group.Temporary ? 1 : 0);
                query.SetFieldValue(Fields.AccessGroups.SystemType, (int)group.SystemType);
                query.SetFieldValue(Fields.AccessGroups.TypeID, @group.TypeId);
                BatchQuery batchQuery = null;

                // The stored commands are read before the batch replaces them. They serve two
                // purposes: skipping commands that already exist when not overriding, and
                // comparing the ObjectRead state after the save.
                var commandsQuery = SelectQueryBuilder.Create(SystemTables.AccessGroupCommands, Database)
                    .AddField(Fields.AccessGroupCommands.CommandID)
                    .AddField(Fields.AccessGroupCommands.Enable)
                    .WithTerm(Fields.AccessGroupCommands.GroupID, OperationType.Equal, group.Key.Id);
                var oldCommands = commandsQuery.ExecuteListTuple<int, int>().ToDictionary(x => x.Item1, x => x.Item2);

                // Overriding deletes every existing command row of the group first, so the command
                // rows end up exactly matching AllowedCommands and ForbiddenCommands.
                if (overrideIfExist)
                {
                    var existsCommandsByGroupDeleteQuery = DeleteQueryBuilder.Create(SystemTables.AccessGroupCommands, Database);
                    existsCommandsByGroupDeleteQuery.WithTerm(Fields.AccessGroupCommands.GroupID, OperationType.Equal, group.Key.Id);
                    batch.AddQuery(existsCommandsByGroupDeleteQuery);
                }

                // When not overriding, a command already stored keeps its old Enable value and is
                // not inserted again. For a new group, parentQuery is the group insert, and each
                // command row takes its GroupID from that insert's identity instead of the
                // possibly unset key id.
                void AddGroupCommands(IEnumerable<int> commands, Batch batch, int groupId, BatchQuery parentQuery, bool enable)
                {
                    foreach (var id in commands)
                    {
                        if (overrideIfExist || !oldCommands.ContainsKey(id))
                        {
                            var insertQuery = InsertQueryBuilder.Create(SystemTables.AccessGroupCommands, Database);
                            insertQuery.SetFieldValue(Fields.AccessGroupCommands.CommandID, id);
                            insertQuery.SetFieldValue(Fields.AccessGroupCommands.Enable, enable ? 1 : 0);

                            if (parentQuery == null)
                            {
                                insertQuery.SetFieldValue(Fields.AccessGroupCommands.GroupID, groupId);
                                batch.AddQuery(insertQuery);
                            }
                            else
                            {
                                parentQuery.AddIdentityDependentQuery(insertQuery, Fields.AccessGroupCommands.GroupID);
                            }
                        }
                    }
                }

                // Only an insert keeps its BatchQuery with the group key attached. That is what
                // lets command inserts depend on the identity it returns.
                if (isAdded)
                {
                    batchQuery = batch.AddQuery(query);
                    batchQuery.Key = group.Key;
                }
                else
                {
                    batch.AddQuery(query);
                }

                AddGroupCommands(group.AllowedCommands, batch, group.Key.Id, batchQuery, true);
                // Forbidden commands are added after allowed ones, each with Enable 0.
                AddGroupCommands(group.ForbiddenCommands, batch, group.Key.Id, batchQuery, false);

                batch.Execute("SaveAccessGroup", IsolationLevel.Unspecified);

                var parameterGroupsGateway = new ParameterGroupsGateway(this);
                var parameterGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Users);
                // ObjectRead is described as a pair (present, enabled) before and after the save.
                // For example, a stored row with Enable 0 gives (true, false), and the command now
                // in AllowedCommands gives (true, true). The pairs differ, so a full access-rights
                // cache refresh runs. AllowedCommands is checked before ForbiddenCommands.
                if (parameterGroup != null)
                {
                    var commandId = (int)AccessCommandId.ObjectRead;
                    var old = oldCommands.TryGetValue(commandId, out var v)
                        ? (true, v == 1)
                        : (false, false);
                    var @new = group.AllowedCommands.Contains(commandId)
                        ? (true, true)
                        : group.ForbiddenCommands.Contains(commandId)
                        ? (true, false)
                        : (false, false);
                    if (old != @new)
                    {
                        AccessRightsCacheGatewayQueries.TryExecuteFullRefresh(Database);
                    }
                }

                // The access cache is reinitialised after every save, whether or not ObjectRead
                // changed.
                AccessCache.Instance.Initialize(Database, -1, forceInitialize: true);
                return group.Key;
            }
        }

        /// <summary>
        /// Refuses to delete a group that any access right still refers to, through AccessGroupID
        /// or as a stage author group, by throwing AccessGroupIsInUseError. Returns true when a
        /// group row was deleted.
        /// </summary>
        public bool DeleteGroup(int groupId)
        {
            AccessGroup accessGroup = null;

            try
            {
                using (var session = Database.CreateSession())
                {
                    // An empty Guid makes the key lookup go by id. The group is loaded before
                    // deleting so the finally block can still inspect its commands afterwards.
                    accessGroup = GetGroup(new GuidKey(groupId, Guid.Empty));

                    // Each of the three selects returns at most one row with the value 1, so a
                    // result above 0 means at least one probe found a referencing right.
                    var unionQuery = new Union(Database);

                    var groupRightsQuery = unionQuery.AddSelect(SystemTables.xAccessRights).WithNoLock();
                    groupRightsQuery.Top = 1;
                    groupRightsQuery.AddValueField(1, "res");
                    groupRightsQuery.WithTerm(Fields.xAccessRights.AccessGroupID, OperationType.Equal, groupId);

                    var superUserRightsQuery = unionQuery.AddSelect(SystemTables.xAccessRights).WithNoLock();
                    superUserRightsQuery.Top = 1;
                    superUserRightsQuery.AddValueField(1, "res");
                    superUserRightsQuery.WithTerm(Fields.xAccessRights.AccessTypeID, OperationType.Equal, (int)AccessTypes.SuperUser);
                    superUserRightsQuery.WithTerm(Fields.xAccessRights.AccessGroupID, OperationType.Equal, groupId);

                    var stageAuthorRightsQuery = unionQuery.AddSelect(SystemTables.xAccessRights).WithNoLock();
                    stageAuthorRightsQuery.Top = 1;
                    stageAuthorRightsQuery.AddValueField(1, "res");
                    stageAuthorRightsQuery.WithTerm(Fields.xAccessRights.AccessTypeID, OperationType.Equal, (int)AccessTypeID.Stage);
                    stageAuthorRightsQuery.WithTerm(Fields.xAccessRights.xReferenceAuthorGroupID, OperationType.Equal, groupId);

                    if (unionQuery.ExecuteInt(false) > 0)
                        throw Fault.Build(FaultType.AccessGroupIsInUseError);

                    var batch = DeleteQueryBuilder.Create(SystemTables.AccessGroups, Database)
                        .WithTerm(Fields.AccessGroups.PK, OperationType.Equal, groupId);

                    return batch.ExecuteNonQuery(false, IsolationLevel.Unspecified) > 0;
                }
            }
            finally
            {
                // This runs whether the delete succeeded or threw. Only temporary user-access
                // groups that had ObjectRead, either allowed or forbidden, trigger a full refresh
                // of the access-rights cache.
                if (accessGroup != null && accessGroup.Temporary && accessGroup.TypeId == (int) AccessTypes.UserAccess)
                {
                    if (accessGroup.AllowedCommands.Contains((int) AccessCommandId.ObjectRead) ||
                        accessGroup.ForbiddenCommands.Contains((int) AccessCommandId.ObjectRead))
                    {
                        AccessRightsCacheGatewayQueries.TryExecuteFullRefresh(Database);
                    }
                }
            }
        }

        /// <summary>
        /// Checks that the current user may change access and logs a denial before throwing
        /// AccessDenied. It then removes the object's own rights in one batch, points the object
        /// and its dependent objects back to the parent's access, and updates credential info.
        /// Afterwards it disables broken credentials, logs the clear, clears cached rights and
        /// refreshes ObjectRead for every affected object.
        /// </summary>
        public void ClearAccess(int referenceId, int objectId)
        {
            var clearAccessAllowedObjectInfo = GetChangeAccessAllowedObjectInfo(referenceId, objectId);
            if (!clearAccessAllowedObjectInfo.IsAllowed)
            {
                LogChangeAccessDenied(Session.UserId, Session.HostId, referenceId, objectId);
                throw Fault.Build(FaultType.AccessDenied);
            }

            // A missing parameter group for the reference is treated as an error rather than as
            // "no access".
            var parameterGroup = new ParameterGroupsGateway(this).GetParameterGroup(referenceId, true, false, true) ??
                                 throw new InvalidOperationException("GetParameterGroup");

            if (parameterGroup.IsAccessDisabled()) return; // Нет прав

            var parentObjectId = GetParentAccessId(objectId, parameterGroup);

            // The ids of users holding rights are collected before the batch deletes those rights,
            // so DisableBrokenCredentials can still process those users afterwards.
            var userIds = AccessGatewayQueries.BuildGetAccessRightsUserIdsQuery(Database, referenceId, new[] { objectId }).Get<List<int>>(true);

            var objectDependedObjects = GetAccessDependedObjectsMap(this, parameterGroup, new[] { objectId });

            // When no dependents are mapped for the object, only the object itself is refreshed
            // and updated.
            if (!objectDependedObjects.TryGetValue(objectId, out var objectIds))
            {
                objectIds = new HashSet<int> { objectId };
            }

            var batch = new Batch(Database);

            batch.AddQuery(AccessGatewayQueries.BuildQueryDeleteOldAccess(Database, referenceId, objectId));

            // Child resets, the xAccessRights update and credential info apply only to a positive
            // objectId. For 0 or less, only the old access is deleted and unused temporary groups
            // are cleaned up.
            if (objectId > 0)
            {
                batch.AddQuery(AccessGatewayQueries.BuildQueryResetChildAccesses(Database, parameterGroup, objectId,
                    parentObjectId));

                AddUpdateXAccessRightsQuery(referenceId, objectIds, batch, parentObjectId);

                batch.TryAddQuery(CredentialAccessManagerQueryBuilders.BuildUpdateObjectCredentialsInfo(Database, UserId,
                    referenceId, objectId, clearAccessAllowedObjectInfo.OnBehalfOf,
                    clearAccessAllowedObjectInfo.CredentialId));
            }

            // Unused temporary groups are deleted as the last step of the batch, after the rights
            // that referenced them are gone.
            batch.AddQuery(AccessGatewayQueries.BuildGetDeleteUnusedTemporaryGroupsQuery(Database));

            batch.Execute("ClearAccess", IsolationLevel.Unspecified);

            DisableBrokenCredentials(Database, userIds);

            WriteClearAccessEventToLog(referenceId, objectId);

            AccessCache.Instance.ClearAccessRights();

            // The refresh covers the object and all its dependents for ObjectRead, with an empty
            // second id list.
            AccessRightsCacheGateway.RefreshObjects(Database, AccessCommandId.ObjectRead, referenceId, objectIds, Array.Empty<int>(), false, false);
        }

        /// <summary>
        /// The reference must be non-zero and the object list non-empty. With checkAccess set,
        /// objects the user may not change access on are silently skipped. For example, objectIds
        /// {1, 2, 3} with only 2 allowed deletes rights for object 2 only. When none remain,
        /// AccessDenied is thrown.
        /// </summary>
        public void DeleteAccessRights(int referenceId, IReadOnlyCollection<int> objectIds, bool checkAccess = true, bool logging = true)
        {
            ArgumentsValidator.ThrowIfParameterIdIsZero(referenceId);
            ArgumentsValidator.ThrowIfCollectionIsNullOrEmpty(objectIds);

            // As in ClearAccess, a missing parameter group throws instead of returning.
            var parameterGroup = new ParameterGroupsGateway(this).GetParameterGroup(referenceId, true, false, true) ??
                                 throw new InvalidOperationException("GetParameterGroup");

            if (parameterGroup.IsAccessDisabled()) return; // Нет прав

            IReadOnlyCollection<int> ids;
            if (checkAccess)
            {
                IsCommandAllowed(AccessCommandId.ObjectChangeAccess, parameterGroup, objectIds, out var allowedObjectInfos);
                var allowedObjects = new List<int>();
                allowedObjects.AddRange(allowedObjectInfos.Where(x => x.IsAllowed).Select(x => x.ObjectId));
                ids = allowedObjects;
            }
            else
            {
                ids = objectIds;
            }

            // Because objectIds is already checked to be non-empty, an empty list here can only
            // result from the access check.
            if (ids.Count == 0)
                throw Fault.Build(FaultType.AccessDenied);

            var batch = new Batch(Database);

            batch.AddQuery(AccessGatewayQueries.BuildQueryDeleteAccessRights(Database, referenceId, ids));

            // Child accesses of the deleted objects are reset with 0 passed as the parent object
            // id.
            batch.AddQuery(AccessGatewayQueries.BuildQueryResetChildAccesses(Database, parameterGroup, ids, 0));

            batch.Execute("DeleteAccessRights", IsolationLevel.Unspecified);

            // One clear-access event is logged per object that had its rights deleted, not per
            // requested object.
            if (logging)
            {
                foreach (var item in ids)
                {
                    WriteClearAccessEventToLog(referenceId, item);
                }
            }

            // The affected objects are removed from the access-rights cache. Credentials are then
            // rechecked with no user list, unlike ClearAccess, which passes the users collected
            // before the delete.
            AccessRightsCacheGateway.DeleteObjects(Database, referenceId, ids);

            DisableBrokenCredentials(Database);
        }
    }
}
