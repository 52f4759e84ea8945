/*
 * Loads raw access-right rows for a set of requested objects and turns access requests into access
 * nodes. GetRawAccesses collects object keys from the requests and their linked objects, runs a
 * union of a query over xAccessRights and, when scheduled credentials may apply, a query over the
 * active credential access groups view, and reads each row into an AccessObject. Owner rows that
 * match a request become SimpleAccessRights requests, which GetObjectsInfo resolves into
 * AccessInfo nodes with access object, stage, owner and links; GetRawAccesses then runs on those
 * once more with the recursion flag set, so the expansion goes only one level deep. The
 * edit-denied group id is cached in _objectEditDeniedGroupId across calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Cache;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    public partial class AccessGateway : Gateway
    {
        /// <summary>
        /// Returns every matching row with its dates, plus merged rows from the one-level owner
        /// expansion and synthetic deny rows for server objects. The user filter comes from the
        /// session's groups when currentUser is true, otherwise from userOrGroupIds, and falls back
        /// to _zeroId when that source is null. requestedObjects is enumerated many times, so a
        /// lazy sequence is re-run each time.
        /// </summary>
        private List<AccessObject> GetRawAccesses(
            IEnumerable<AccessInfo> requestedObjects,
            bool currentUser,
            AccessRightsLoadOptions options = default,
            IEnumerable<int> userOrGroupIds = null,
            bool isReqursionRequest = false)
        {
            // An empty request returns an empty list without touching the database.
            if (!requestedObjects.Any())
            {
                return new List<AccessObject>();
            }

            var sf = Database.SystemFunctions;
            // Deferred query: it is re-evaluated at each use below (keys, stages, owner lookup),
            // not stored.
            var linkedObjects = requestedObjects.Where(x => x.LinkedObjects?.Count > 0).SelectMany(x => x.LinkedObjects);

            // Only requests with a positive ReferenceId give object keys; a request whose
            // reference, object and stage are all zero is handled by the global rights block
            // further down. The HashSet drops duplicate keys.
            var keys = requestedObjects
                .Where(x => x.ReferenceId > 0)
                .Select(x => new ObjectKey(x.ReferenceId, x.ObjectId)).ToHashSet();

            // A parent access object is added only when it is positive, so no extra zero key comes
            // from this line.
            keys.AddRange(requestedObjects.Where(x => x.ReferenceId > 0 && x.ParentAccessObjectId > 0).Select(x => new ObjectKey(x.ReferenceId, x.ParentAccessObjectId)));
            keys.AddRange(requestedObjects.Where(x => x.ReferenceId > 0).Select(x => new ObjectKey(x.ReferenceId, x.AccessObjectId)));
            // Linked object keys are added without the positive-reference check used for requests.
            keys.AddRange(linkedObjects.Select(o => new ObjectKey(o.ReferenceId, o.ObjectId)));
            keys.AddRange(linkedObjects.Select(o => new ObjectKey(o.ReferenceId, o.AccessObjectId)));
            // For each reference, a key with object id 0 is added so reference-level rights
            // (ObjectID 0) are selected too; e.g. keys (5,10) and (5,3) add (5,0). They are built
            // into a separate set first because adding to keys while enumerating it would throw.
            var calcSystemKeys = keys.Select(o => new ObjectKey(o.ReferenceId, 0)).ToHashSet();
            keys.AddRange(calcSystemKeys);

            // Only positive stage ids are kept, from linked objects and from the requests.
            var stageIds = linkedObjects.Where(o => o.StageId > 0).Select(s => s.StageId).ToHashSet();
            stageIds.AddRange(requestedObjects.Select(x => x.StageId).Where(x => x > 0 && !stageIds.Contains(x)));

            var refIds = keys.Select(s => s.ReferenceId).ToHashSet();

            var naming = Database.Naming;
            // With currentUser true but no session, the null chain also falls back to _zeroId.
            var userGroupIds = (currentUser ? Session?.Access?.UserGroupIDs?.ToList() : userOrGroupIds != null ? userOrGroupIds.ToList() : null) ?? _zeroId.ToList();

            // Both selects in the union must give the same sixteen columns in the same order,
            // because the reader reads by index.
            var unionQuery = new Union(Database);

            // Columns 9 and 10 are constant zeros here; in the scheduled query the same positions
            // carry OnBehalfOf and CredentialID, so direct rows always read 0 for both.
            var query = SelectQueryBuilder.Create<SystemTables>(SystemTables.xAccessRights, Database).SetQueryName(nameof(GetRawAccesses))
                .AddField(Fields.xAccessRights.UserID)
                .AddField(Fields.xAccessRights.StageID)
                .AddField(Fields.xAccessRights.LinkID)
                .AddField(Fields.xAccessRights.AccessGroupID)
                .AddField(Fields.xAccessRights.xReferenceAuthorGroupID)
                .AddField(Fields.xAccessRights.ObjectID)
                .AddField(Fields.xAccessRights.AccessDirection)
                .AddField(Fields.xAccessRights.AccessTypeID)
                .AddField(Fields.xAccessRights.PrimaryKey)
                .AddValueField(0, naming.GetFieldName("", Fields.xAccessRights.UserID), true)
                .AddValueField(0, naming.GetFieldName("", CredentialAccessRightsViews.ActiveCredentials.CredentialID), true)
                .AddField(Fields.xAccessRights.ReferenceID)
                .AddField(Fields.xAccessRights.xReferenceID)
                .AddField(Fields.xAccessRights.xAccessObjectID)
                .AddField(Fields.xAccessRights.StartDate)
                .AddField(Fields.xAccessRights.EndDate);

            // The date window is applied unless partially active rights are wanted, and
            // DirectAccessRightsOnly forces it even then. It applies to the xAccessRights select
            // only.
            if (!options.HasFlag(AccessRightsLoadOptions.IncludePartiallyActive) || options.HasFlag(AccessRightsLoadOptions.DirectAccessRightsOnly))
            {
                query.WithTerm(naming.GetFieldName("", Fields.xAccessRights.StartDate), OperationType.LessThanOrEqual, Database.SystemFunctions.Now());
                query.WithTerm(naming.GetFieldName("", Fields.xAccessRights.EndDate), OperationType.GreaterThan, Database.SystemFunctions.Now());
            }

            unionQuery.AddSelectQuery(query, true);

            // When the credential cache is disabled the scheduled query is always added; otherwise
            // it is added only if some user or group is found to have credentials below.
            var searchBySchedule = !CredentialAccessStatesCache.Enabled;
            // termBlock ORs the user-group branch with the stage branch; objectsBlock inside the
            // user-group branch ORs one block per reference.
            var termBlock = query.Where.AddBlock(LogicalOperatorType.Or);
            var userGroupTermBlock = termBlock.AddBlock();
            var objectsBlock = userGroupTermBlock.AddBlock(LogicalOperatorType.Or);

            if (refIds.Count > 0)
            {
                // With IncludePartiallyActive and explicit ids the user filter is left out, so
                // rows of every user match. When refIds is empty no user filter is added at all.
                if (!options.HasFlag(AccessRightsLoadOptions.IncludePartiallyActive) || userOrGroupIds == null)
                {
                    userGroupTermBlock.AddOneOfTerm(Fields.xAccessRights.UserID, userGroupIds);
                }

                foreach (var refId in refIds)
                {
                    // Each reference block matches rows of that reference with no stage whose
                    // object id is one of the keys, including 0 for reference-level rights.
                    var referenceBlock = objectsBlock.AddBlock();
                    referenceBlock.AddTerm(Fields.xAccessRights.ReferenceID, "=", refId);
                    referenceBlock.AddTerm(Fields.xAccessRights.StageID, "=", 0);

                    var objectIds = keys.Where(x => x.ReferenceId == refId).Select(x => x.ObjectId).ToHashSet();
                    referenceBlock.AddOneOfTerm(Fields.xAccessRights.ObjectID, objectIds);

                    // Checked only while searchBySchedule is false; the break stops at the first
                    // positive user or group that has credentials for the reference, and once true
                    // the check is skipped for the remaining references.
                    if (!searchBySchedule && objectIds.Count > 0)
                    {
                        var positiveUserGroupIds = userGroupIds.Where(x => x > 0).ToList();
                        foreach (var userGroupId in positiveUserGroupIds)
                        {
                            searchBySchedule = CredentialAccessRightsManager.HasCredentials(Database, userGroupId, refId);
                            if (searchBySchedule)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            // A request with reference, object and stage all zero asks for global rights, which
            // match rows whose three columns are all zero.
            if (requestedObjects.Any(x => x.ReferenceId == 0 && x.ObjectId == 0 && x.StageId == 0))
            {
                var globalRightsBlock = objectsBlock.AddBlock();
                globalRightsBlock.AddTerm(Fields.xAccessRights.ReferenceID, "=", 0);
                globalRightsBlock.AddTerm(Fields.xAccessRights.StageID, "=", 0);
                globalRightsBlock.AddTerm(Fields.xAccessRights.ObjectID, "=", 0);
            }

            // The stage branch matches stage-wide deny rows (reference 0, object 0) for any listed
            // stage; it sits outside the user-group branch, so it has no user filter unless
            // NoObjectAccesses limits it to rows with a positive UserID.
            if (stageIds.Count != 0)
            {
                var stageBlock = termBlock.AddBlock().AddBlock();
                stageBlock.AddOneOfTerm(Fields.xAccessRights.StageID, stageIds);
                stageBlock.AddTerm(Fields.xAccessRights.ReferenceID, "=", 0);
                stageBlock.AddTerm(Fields.xAccessRights.ObjectID, "=", 0);
                stageBlock.AddTerm(Fields.xAccessRights.AccessTypeID, "=", (int)AccessTypeID.Deny);
                if (options.HasFlag(AccessRightsLoadOptions.NoObjectAccesses))
                {
                    stageBlock.AddTerm(Fields.xAccessRights.UserID, ">", 0);
                }
            }

            // The scheduled select is added when credentials may apply or when partially active
            // rights are requested.
            if (searchBySchedule || options.HasFlag(AccessRightsLoadOptions.IncludePartiallyActive))
            {
                // IsNull turns a missing object or reference id into 0 so GetInt32 can read the
                // column.
                var objectIdField = Field(CredentialAccessRightsConsts.AliasActiveCredentials, CredentialAccessRightsViews.ActiveCredentials.ObjectID);
                var objectIdValueField = sf.IsNull(objectIdField, 0);
                var referenceIdField = Field(CredentialAccessRightsConsts.AliasActiveCredentials, CredentialAccessRightsViews.ActiveCredentials.ReferenceID);
                var referenceIdValueField = sf.IsNull(referenceIdField, 0);

                // Columns follow the order of the xAccessRights select. PrimaryKey is the negated
                // AccessRightPK, so every scheduled row has a negative key, e.g. AccessRightPK 42
                // reads as -42; the reader uses the negative key to recognise these rows. Only
                // Stage or Object targets with a positive UserID are read, and no user-group
                // filter is applied here.
                var scheduledQuery = SelectQueryBuilder.Create(
                        naming.GetTableName(AliasByPlatformHelper.GetPlatformAlias("av_ActiveCredentialAccessGroups", DatabaseServer)),
                        CredentialAccessRightsConsts.AliasActiveCredentials, Database).AddField(
                        naming.GetFieldName(CredentialAccessRightsConsts.AliasActiveCredentials, CredentialAccessRightsViews.ActiveCredentials.UserID))
                    .AddValueField(0, naming.GetFieldName("", Fields.xAccessRights.StageID), true)
                    .AddValueField(0, naming.GetFieldName("", Fields.xAccessRights.LinkID), true)
                    .AddField(naming.GetFieldName(CredentialAccessRightsConsts.AliasActiveCredentials, CredentialAccessRightsViews.ActiveCredentials.AccessGroupID))
                    .AddValueField(0, naming.GetFieldName("", Fields.xAccessRights.xReferenceAuthorGroupID), true)
                    .AddField(objectIdValueField)
                    .AddField(naming.GetFieldName(CredentialAccessRightsConsts.AliasActiveCredentials, CredentialAccessRightsViews.ActiveCredentials.AccessDirection))
                    .AddField(naming.GetFieldName(CredentialAccessRightsConsts.AliasActiveCredentials, CredentialAccessRightsViews.ActiveCredentials.AccessTypeID))
                    .AddField(naming.GetFieldName("", "-" + naming.GetFieldName(CredentialAccessRightsConsts.AliasActiveCredentials, CredentialAccessRightsViews.ActiveCredentials.AccessRightPK), Fields.xAccessRights.PrimaryKey.EnumToString()))
                    .AddField(naming.GetFieldName(CredentialAccessRightsConsts.AliasActiveCredentials, CredentialAccessRightsViews.ActiveCredentials.OnBehalfOf))
                    .AddField(naming.GetFieldName(CredentialAccessRightsConsts.AliasActiveCredentials, CredentialAccessRightsViews.ActiveCredentials.CredentialID))
                    .AddField(referenceIdValueField)
                    .AddValueField(0, naming.GetFieldName("", Fields.xAccessRights.xReferenceID), true)
                    .AddValueField(0, naming.GetFieldName("", Fields.xAccessRights.xAccessObjectID), true)
                    .AddField(Fields.xAccessRights.StartDate)
                    .AddField(Fields.xAccessRights.EndDate)
                    .WithOneOfTerm(
                        naming.GetFieldName(CredentialAccessRightsConsts.AliasActiveCredentials, CredentialAccessRightsViews.ActiveCredentials.TargetType),
                        new[] {(int)AccessTypeID.Stage, (int)AccessTypeID.Object})
                    .WithTerm(naming.GetFieldName(CredentialAccessRightsConsts.AliasActiveCredentials, CredentialAccessRightsViews.ActiveCredentials.UserID.EnumToString()), ">", 0);

                // The variable is reused for the scheduled query's own where block, which ORs one
                // block per reference.
                userGroupTermBlock = scheduledQuery.Where.AddBlock(LogicalOperatorType.Or);

                foreach (var refId in refIds)
                {
                    var referenceBlock = userGroupTermBlock.AddBlock();
                    referenceBlock.AddTerm(referenceIdField, "=", refId);
                    // Within a reference, a row matches if its object id is one of the keys or is
                    // not the database null value string.
                    var objectIdBlock = referenceBlock.AddBlock(LogicalOperatorType.Or);
                    objectIdBlock.AddOneOfTerm(objectIdField, keys.Where(x => x.ReferenceId == refId).Select(x => x.ObjectId));
                    objectIdBlock.AddTerm(objectIdField, OperationType.NotEqual, Database.ValuesManager.NullValueString);
                }

                unionQuery.AddSelectQuery(scheduledQuery, true);
            }

            var result = new List<AccessObject>();
            var requestRules = new HashSet<AccessRightsReader.SimpleAccessRights>();
            // Replacement keys for colliding negative deny rows start at int.MinValue and grow by
            // one, e.g. two collisions get int.MinValue and int.MinValue + 1.
            int denyKey = int.MinValue;

            // The session stays open for the reader and for the recursive call, and is disposed
            // when the method returns.
            using var session = new DatabaseSession(Database);
            using (var reader = unionQuery.ExecuteReader())
            {
                while (reader.Read())
                {
                    // Indexes follow the column order: 5 is ObjectID and 11 is ReferenceID in both
                    // selects.
                    var objectId = reader.GetInt32(5);
                    var referenceId = reader.GetInt32(11);
                    // Dates equal to the database default minimum or maximum become null, meaning
                    // no start or no end bound.
                    var newAccessObject = new AccessObject(new ObjectKey(referenceId, objectId))
                    {
                        UserId = reader.GetInt32(0),
                        StageId = reader.GetInt32(1),
                        LinkId = reader.GetInt32(2),
                        GroupId = reader.GetInt32(3),
                        xReferenceAuthorGroupID = reader.GetInt32(4),
                        ObjectID = objectId,
                        AccessDirection = (AccessDirection)reader.GetInt32(6),
                        AccessTypeID = (AccessTypeID)reader.GetInt32(7),
                        PrimaryKey = reader.GetInt32(8),
                        OnBehalfOf = reader.GetInt32(9),
                        CredentialID = reader.GetInt32(10),
                        ReferenceID = referenceId,
                        xReferenceID = reader.GetInt32(12),
                        xAccessObjectID = reader.GetInt32(13),
                        StartDate = reader.GetNullableDateTime(14) == DatabaseValuesManager.DefaultMinDateTime ? null : reader.GetNullableDateTime(14),
                        EndDate = reader.GetNullableDateTime(15) == DatabaseValuesManager.DefaultMaxDateTime ? null : reader.GetNullableDateTime(15),
                    };

                    // если это порезка, то добавим такую порезку с идентификаторами действительных сущностей,
                    // чтобы присвоение прав, порезанных условиями расписания было возможно
                    if (newAccessObject.PrimaryKey < 0 && newAccessObject.AccessTypeID == AccessTypeID.Deny)
                    {
                        // если такая порезка уже есть (добавлена на клиентской стороне) - пропустим добавление порезки
                        if (result.Any(x => x.PrimaryKey < 0 && x.AccessTypeID == AccessTypeID.Deny &&
                                            x.UserId == newAccessObject.UserId && x.GroupId == newAccessObject.GroupId &&
                                            x.ObjectID == newAccessObject.ObjectID && x.AccessDirection == newAccessObject.AccessDirection))
                        {
                            continue;
                        }

                        // ключи отрицательных прав добавлены на клиенте, поэтому могут не учитывать ключи в этом запросе
                        if (result.Any(x => x.PrimaryKey == newAccessObject.PrimaryKey))
                        {
                            newAccessObject.PrimaryKey = denyKey++;
                        }

                        // Pointing xReferenceID and xAccessObjectID at the row's own reference and
                        // object makes the scheduled deny act on that entity.
                        newAccessObject.xReferenceID = newAccessObject.ReferenceID;
                        newAccessObject.xAccessObjectID = newAccessObject.ObjectID;
                    }

                    // An owner row is matched against the requests first and then against their
                    // linked objects; a match queues a request for the row's xReferenceID and
                    // xAccessObjectID with the request's AccessTypeID, to be resolved after the
                    // reader closes.
                    if (newAccessObject.AccessTypeID == AccessTypeID.Owner)
                    {
                        var accessInfo = requestedObjects.FirstOrDefault(x => x.ReferenceId == newAccessObject.ReferenceID && x.ObjectId == newAccessObject.ObjectID);
                        accessInfo = accessInfo ?? linkedObjects.FirstOrDefault(x => x.ReferenceId == newAccessObject.ReferenceID && x.ObjectId == newAccessObject.ObjectID);

                        if (accessInfo != null)
                        {
                            requestRules.Add(new AccessRightsReader.SimpleAccessRights(newAccessObject.xReferenceID, newAccessObject.xAccessObjectID, accessInfo.AccessTypeID));
                        }
                    }

                    // Each row not skipped is kept in reader order.
                    result.Add(newAccessObject);
                }
            }

            // проверим запрошенные права
            if (requestRules.Count != 0 && !isReqursionRequest)
            {
                // Except drops nodes that are already among the requests; the recursive call
                // passes true, so owner rows it finds are not expanded again.
                var infoWithRealId = GetObjectsInfo(requestRules, options);
                var requestedRules = GetRawAccesses(infoWithRealId.Except(requestedObjects), currentUser, options, userOrGroupIds, true);

                foreach (var secondRule in requestedRules)
                {
                    // A merged rule is dropped if a row with the same type, user, group, object
                    // and direction exists; primary key and reference are not compared.
                    if (result.Any(x => x.AccessTypeID == secondRule.AccessTypeID &&
                                        x.UserId == secondRule.UserId && x.GroupId == secondRule.GroupId &&
                                        x.ObjectID == secondRule.ObjectID && x.AccessDirection == secondRule.AccessDirection))
                    {
                        continue;
                    }

                    result.Add(secondRule);
                }
            }

            // временно запрещаем редактировать объект
            _objectEditDeniedGroupId = _objectEditDeniedGroupId ?? GetAccessGroup(new Guid("5f5f66ed-7c20-4fe4-9cb9-04faf6b40983"))?.Key.Id;

            // The group is looked up by a fixed GUID on first use and cached in the field; if the
            // lookup gives null, the field stays null and the lookup is tried again on the next
            // call.
            if (_objectEditDeniedGroupId != null)
            {
                // Each deny request with a positive ServerId gets a synthetic entity-level row for
                // the cached group, with user, stage, link and primary key 0.
                var serverAccets = requestedObjects.Where(x => x.ServerId > 0 && x.AccessTypeID == AccessTypeID.Deny)
                    .Select(x => new AccessObject(new ObjectKey(x.ReferenceId, x.ObjectId))
                    {
                        PrimaryKey = 0,
                        AccessTypeID = x.AccessTypeID,
                        ReferenceID = x.ReferenceId,
                        ObjectID = x.ObjectId,
                        UserId = 0,
                        StageId = 0,
                        LinkId = 0,
                        GroupId = (int)_objectEditDeniedGroupId,
                        AccessDirection = AccessDirection.Entity,
                        xReferenceAuthorGroupID = 0,
                        xReferenceID = 0,
                        xAccessObjectID = 0,
                    });

                // These rows are appended last and are not checked against existing rows.
                result.AddRange(serverAccets);
            }

            return result;
        }

        /// <summary>
        /// Turns the requests into the access nodes that GetRawAccesses and GetAccessRights work on.
        /// System, stage and reference-root requests are taken as they are. An object request gets
        /// its access object, stage and owner from the reference table, its parent's access object
        /// when the request asks for it, and the objects whose rights reach it through links (the
        /// LinkedObjects rows of xAccessRights). An object that is not found keeps zeros.
        /// </summary>
        private List<AccessInfo> GetObjectsInfo(IEnumerable<AccessRightsReader.SimpleAccessRights> requests, AccessRightsLoadOptions options)
        {
            var result = new List<AccessInfo>();
            var parameterGroupsGateway = new ParameterGroupsGateway(this);

            // Grouping by reference means one reference lookup per group of requests.
            foreach (var byReference in requests.GroupBy(x => x.ReferenceId))
            {
                var objectRequests = new List<AccessRightsReader.SimpleAccessRights>();
                foreach (var request in byReference)
                {
                    // Only positive reference and object ids need database data; other requests
                    // become nodes at once with their own stage and type and a zero access object.
                    if (byReference.Key > 0 && request.ObjectId > 0)
                        objectRequests.Add(request);
                    else
                        result.Add(new AccessInfo(request.ReferenceId, request.ObjectId, request.StageId, (AccessTypeID)request.AccessTypeID));
                }

                // A group with no object requests needs no reference lookup.
                if (objectRequests.Count == 0)
                    continue;

                // A group that is not a reference is replaced by its master group so the reference
                // table is queried; if none is found, the object query is skipped and objects keep
                // zeros.
                var reference = parameterGroupsGateway.GetParameterGroup(byReference.Key, true);
                if (reference != null && reference.GroupType != ParameterGroupType.Reference)
                    reference = parameterGroupsGateway.GetMasterGroup(reference);

                var objectIds = objectRequests.Select(x => x.ObjectId).ToHashSet();
                // Maps object id to access object id, stage and owner read from the reference
                // table.
                var objects = new Dictionary<int, (int AccessObjectId, int StageId, int OwnerId)>(objectIds.Count);
                var linkedObjects = new Dictionary<int, List<AccessInfo>>();

                using (new DatabaseSession(Database))
                {
                    // Ids are queried in segments bounded by the database's limit on IN list
                    // items; each segment is one query.
                    var segments = objectIds.SplitBySegments(Database.Features.MaxInListItemsCount).ToList();
                    if (reference != null)
                    {
                        foreach (var segment in segments)
                        {
                            // For references that support the desktop, only the actual version row
                            // of each object is read.
                            var query = SelectQueryBuilder.Create(reference, Database)
                                .AddField(SystemFields.Id)
                                .AddField(SystemFields.AccessId)
                                .WithOneOfTerm(SystemFields.Id, segment)
                                .WithTermIf(reference.SupportsDesktop, SystemFields.IsActualVersion, OperationType.Equal, 1);
                            if (reference.SupportsStages)
                                query.AddField(SystemFields.StageID);
                            if (reference.SupportsOwner)
                                query.AddField(SystemFields.OwnerID);

                            using (var reader = query.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // Column positions depend on which optional fields were added:
                                    // stage is 2, and owner is 3 with stages or 2 without.
                                    var stageId = reference.SupportsStages ? reader.GetInt32(2) : 0;
                                    var ownerId = reference.SupportsOwner ? reader.GetInt32(reference.SupportsStages ? 3 : 2) : 0;
                                    // If several rows have the same id, the last one read wins.
                                    objects[reader.GetInt32(0)] = (reader.GetInt32(1), stageId, ownerId);
                                }
                            }
                        }
                    }

                    // Rights that come through links are not wanted for direct rights only, nor
                    // when only the object's own rights are asked for.
                    if (!options.HasFlag(AccessRightsLoadOptions.Objects) && !options.HasFlag(AccessRightsLoadOptions.DirectAccessRightsOnly))
                    {
                        foreach (var segment in segments)
                        {
                            // Reads the LinkedObjects rows of this reference whose ObjectID is in
                            // the segment; xReferenceID and xObjectID give the linked node,
                            // xAccessObjectID its access object, and the primary key becomes
                            // LinkPrimaryKey.
                            var query = SelectQueryBuilder.Create<SystemTables>(SystemTables.xAccessRights, Database).SetQueryName(nameof(GetObjectsInfo))
                                .AddField(Fields.xAccessRights.ObjectID)
                                .AddField(Fields.xAccessRights.xReferenceID)
                                .AddField(Fields.xAccessRights.xObjectID)
                                .AddField(Fields.xAccessRights.xAccessObjectID)
                                .AddField(Fields.xAccessRights.PrimaryKey)
                                .WithTerm(Fields.xAccessRights.AccessTypeID, "=", (int)AccessTypeID.LinkedObjects)
                                .WithTerm(Fields.xAccessRights.ReferenceID, "=", byReference.Key)
                                .WithOneOfTerm(Fields.xAccessRights.ObjectID, segment);

                            using (var reader = query.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    var objectId = reader.GetInt32(0);
                                    // One list per object, created on first sight.
                                    if (!linkedObjects.TryGetValue(objectId, out var list))
                                        linkedObjects.Add(objectId, list = new List<AccessInfo>());

                                    list.Add(new AccessInfo(reader.GetInt32(1), reader.GetInt32(2), 0, AccessTypeID.LinkedObjects)
                                    {
                                        AccessObjectId = reader.GetInt32(3),
                                        LinkPrimaryKey = reader.GetInt32(4)
                                    });
                                }
                            }
                        }
                    }

                    foreach (var request in objectRequests)
                    {
                        // A missing id leaves data as the default tuple, so access object, stage
                        // and owner are all 0.
                        objects.TryGetValue(request.ObjectId, out var data);
                        var info = new AccessInfo(request.ReferenceId, request.ObjectId, data.StageId, (AccessTypeID)request.AccessTypeID)
                        {
                            AccessObjectId = data.AccessObjectId,
                            ObjectOwnerId = data.OwnerId
                        };

                        // The parent access object costs one extra query per request that asks for
                        // it; a null query leaves ParentAccessObjectId unset.
                        if (request.EnableCalculateParentAccessObjectId && reference != null)
                        {
                            var parentQuery = AccessGatewayQueries.BuildGetParentAccessIdQuery(this, reference, request.ObjectId);
                            if (parentQuery != null)
                                info.ParentAccessObjectId = parentQuery.ExecuteInt();
                        }

                        // Links found for the object are attached to its node.
                        if (linkedObjects.TryGetValue(request.ObjectId, out var links))
                            links.ForEach(info.AddLinkedObject);

                        result.Add(info);
                    }
                }
            }

            // Within each reference group, nodes that need no lookup come first, then object nodes
            // in request order.
            return result;
        }
    }
}
