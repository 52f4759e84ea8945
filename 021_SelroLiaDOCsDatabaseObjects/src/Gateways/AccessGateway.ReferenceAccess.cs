/*
 * Manages catalogue access rights for AccessGateway: it restores rights through named repository
 * queries, writes default catalogue and link access through SetAccess, reads xAccessRights rows
 * into AccessObject or export records, loads access group data, and stores per-user access
 * filters. Most readers open a database session, build a query through AccessGatewayQueries or
 * SelectQueryBuilder, and map reader columns by position. FillAccessObject is shared by the row
 * readers and takes its ordinals from the MapAllValues map over Fields.xAccessRights. The
 * default-access methods first make sure AccessCache is initialized, because they resolve access
 * group ids from its AccessGroups map. Saving filters checks the change-access command before any
 * write and commits every filter in one session.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Export;
using SelroLia.DOCs.Server.Common.Validators;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Logging.DataLog;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    public partial class AccessGateway : Gateway
    {
        /// <summary>
        /// Picks a repository query by the catalogue's hierarchy type and runs it with table names
        /// and filters passed as parameters; the call returns nothing.
        /// </summary>
        public void RestoreReferenceAccessRights(int referenceId)
        {
            var parameterGroupsGateway = new ParameterGroupsGateway(this);
            ParameterGroup group = parameterGroupsGateway.GetParameterGroup(referenceId, true, false, true);
            // A null group is treated like an access-disabled one: the null-conditional yields
            // null, and ?? true makes the condition true, so the method returns without running
            // any query.
            if (group?.IsAccessDisabled() ?? true)
            {
                return;
            }
            
            ParameterGroup referenceInHierarchy = null;
            // When the group carries the IsActual system field, ActualVersionFilter below becomes
            // an extra condition on that column; otherwise it is an empty string.
            bool hasActualVersionFilter = group.SystemParameters.Any(x => x == SystemFields.IsActual);
            // The query name is this prefix plus one suffix per hierarchy type, so a Simple
            // hierarchy runs RestoreReferenceAccessRights_SimpleTree and None runs
            // RestoreReferenceAccessRights_List.
            string queryName = "RestoreReferenceAccessRights_";
            switch (group.HierarchyType)
            {
                case ParameterGroupHierarchyType.None:
                    queryName += "List";
                    break;
                case ParameterGroupHierarchyType.Simple:
                    queryName += "SimpleTree";
                    break;
                case ParameterGroupHierarchyType.Complex:
                    queryName += "ComplexTree";
                    // Only the Complex case looks up a separate hierarchy group, whose table is
                    // passed later as HierarchyTableName; if that group is missing, this throws
                    // before any query is run.
                    referenceInHierarchy = parameterGroupsGateway.GetHierarchyGroup(group.Key.Id, false) ?? throw new InvalidOperationException($@"HierarchyGroup not found. Reference: {group.Key.Id}");
                    break;
                default:
                    // Any hierarchy type other than the three handled above throws here, before
                    // parameters are built.
                    throw new NotSupportedException(group.HierarchyType.EnumToString());
            }
            // All values are strings: the id goes through ToString, and the table names are
            // produced by Table.
            var parameters = new Dictionary<string, Object>
            {
                { "ReferenceId", group.Key.Id.ToString() },
                { "ReferenceTableName", Table(group.TableName) },
                { "XAccessRights", Table(SystemTables.xAccessRights) },
                { "ActualVersionFilter", hasActualVersionFilter ? $@"and {Field(@"h", SystemFields.IsActual)} = 1" : string.Empty }
            };
            if (group.HierarchyType == ParameterGroupHierarchyType.Complex)
            {
                // referenceInHierarchy is set here, because the Complex branch of the switch
                // either assigned it or threw.
                parameters.Add(@"HierarchyTableName", Table(referenceInHierarchy.TableName));
            }

            // The query runs against Database with the parameters above under
            // SqlValidatorMode.None, and no result is read back.
            RepositoryQueriesExecutor.Perform(Database, queryName, SqlValidatorMode.None, parameters);
        }

        /// <summary>
        /// Writes a clear-access event for one object through a data-log gateway created with this
        /// gateway as its argument.
        /// </summary>
        private void WriteClearAccessEventToLog(int referenceId, int objectId) =>
            new DataLogWriteAccessGateway(this).LogClearAccess(referenceId, objectId);

        /// <summary>
        /// Builds the xAccessRights update for the given objects and access object id through
        /// LinkInheritedAccessHelper and hands it to the batch with TryAddQuery.
        /// </summary>
        private void AddUpdateXAccessRightsQuery(int referenceId, HashSet<int> objectIds, Batch batch, int accessObjectId)
        {
            batch.TryAddQuery(
                LinkInheritedAccessHelper.xPrepareUpdateAccessObjectQuery(Database, referenceId, objectIds, accessObjectId));
        }

        #region Default Access

        /// <summary>
        /// Builds the default rights list for a catalogue and writes it through SetAccess. For
        /// example, a non-system group without object instances, saved by non-administrator user 5,
        /// gets four rows: the view allow row, the objects' edit row and two author rows for user
        /// 5.
        /// </summary>
        public void SetDefaultReferenceAccess(ParameterGroup group, bool importMode = false)
        {
            if (group == null) throw new ArgumentNullException(nameof(group));

            // The AccessGroups lookups below resolve guids to ids from the cache, so the cache is
            // initialized first when it is not valid.
            if (!AccessCache.Instance.IsValid)
                AccessCache.Instance.Initialize(Database);

            GuidKey groupKey = group.Key;

            // Exactly these four groups count as system catalogues. For them, the objects' row
            // uses the object view group, and two rows marked Delete are added below.
            bool isSystem = groupKey.Guid == SystemParameterGroups.Users
                            || groupKey.Guid == SystemParameterGroups.GlobalParameters
                            || groupKey.Guid == SystemParameterGroups.Licenses
                            || groupKey.Guid == SystemParameterGroups.RegistrationJournal;

            // The first row is added for every group: it allows the catalogue view access group
            // and has no user set.
            var viewGroupGuid = SystemAccessGroups.Reference.View;
            // For system catalogues the objects' row gives the object view group; otherwise it
            // gives the object edit group.
            var editGroupGuid = isSystem ? SystemAccessGroups.ReferenceObject.View : SystemAccessGroups.ReferenceObject.Edit;

            // The capacity of six covers the largest case: the view row, the objects' row, two
            // author rows and two system rows.
            var defaultAccess = new List<AccessObject>(6)
            {
                new AccessObject { GroupId = AccessCache.Instance.AccessGroups[viewGroupGuid], AccessTypeID = AccessTypeID.Allow }
            };

            // The flag holds the negation of IsObjectsInstancesImpl, so the objects' row and the
            // author rows below are added only when the group does not implement object instances.
            // The objects' row is an object right (on all objects, ObjectID 0), as its group is an
            // object access group; the access-rights cache holds its rows.
            bool isObjectsInstancesImpl = !group.IsObjectsInstancesImpl;
            if (isObjectsInstancesImpl)
            {
                var allowReferenceEdit = new AccessObject { GroupId = AccessCache.Instance.AccessGroups[editGroupGuid], AccessTypeID = AccessTypeID.Object };
                defaultAccess.Add(allowReferenceEdit);
            }

            // Author rows go only to a signed-in user who is not an administrator. They bind the
            // current UserId to both the catalogue author group and the object author group. When
            // UserId is 0 or the user is an administrator, no author rows are added.
            if (UserId > 0 && !Session.Access.IsAdministrator && isObjectsInstancesImpl)
            {
                defaultAccess.Add(new AccessObject { UserId = UserId, GroupId = AccessCache.Instance.AccessGroups[SystemAccessGroups.Reference.Author] });
                defaultAccess.Add(new AccessObject { UserId = UserId, GroupId = AccessCache.Instance.AccessGroups[SystemAccessGroups.ReferenceObject.Author] });
            }

            // For system catalogues, the edit groups at both catalogue and object level get rows
            // with Delete set to true.
            if (isSystem)
            {
                defaultAccess.Add(new AccessObject { GroupId = AccessCache.Instance.AccessGroups[SystemAccessGroups.Reference.Edit], Delete = true });
                defaultAccess.Add(new AccessObject { GroupId = AccessCache.Instance.AccessGroups[SystemAccessGroups.ReferenceObject.Edit], Delete = true });
            }


            // Writes the list for the catalogue's id with zeros for the next two arguments and
            // true in the position where SetDefaultLinkAccess passes false.
            SetAccess(groupKey.Id, 0, 0, defaultAccess, null, true, importMode);
        }

        /// <summary>
        /// The default access for a link is a single row that grants the Link.Full access group,
        /// with LinkId set to the link key's id.
        /// </summary>
        public void SetDefaultLinkAccess(int referenceId, GuidKey key, bool importMode = false)
        {
            if (!AccessCache.Instance.IsValid)
                AccessCache.Instance.Initialize(Database);

            var defaultAccess = new[]
            {
                new AccessObject {GroupId = AccessCache.Instance.AccessGroups[SystemAccessGroups.Link.Full], LinkId = key.Id}
            };

            // Same call shape as the catalogue default, but with false in the sixth argument.
            SetAccess(referenceId, 0, 0, defaultAccess, null, false, importMode);
        }

        #endregion

        #region Work with hierarchy

        /// <summary>
        /// Returns 0 when the builder yields no query, and turns any non-positive result into 0.
        /// The caller therefore gets either a positive id or 0, for example -1 from the query
        /// becomes 0.
        /// </summary>
        public int GetParentAccessId(int objectId, ParameterGroup group)
        {
            SelectQueryBuilder getParentAccessIdQuery = AccessGatewayQueries.BuildGetParentAccessIdQuery(this, group, objectId);

            if (getParentAccessIdQuery == null)
                return 0;

            int resultInt = getParentAccessIdQuery.ExecuteInt();

            return resultInt <= 0 ? 0 : resultInt;
        }
        #endregion

        /// <summary>
        /// Opens its own DatabaseSession around the delete and returns true when at least one row
        /// was affected.
        /// </summary>
        public static bool DeleteUnusedTemporaryGroups(DatabaseGateway database)
        {
            using (new DatabaseSession(database))
            {
                var query = AccessGatewayQueries.BuildGetDeleteUnusedTemporaryGroupsQuery(database);

                return query.ExecuteNonQuery() > 0;
            }
        }

        /// <summary>
        /// Delegates to AccessTermsBuilder, passing this gateway, so the caller's where block and
        /// root query are changed in place.
        /// </summary>
        public bool AddAccessTerms(ParameterGroup group, string tableAlias, SelectQueryBuilder rootQuery, TermBlock where, AccessCommandId command, bool isLinkedReference = false)
        {
            return AccessTermsBuilder.AddAccessTerms(this, group, tableAlias, rootQuery, where, command, isLinkedReference);
        }

        /// <summary>
        /// Returns null rather than an empty dictionary for null or empty input, so callers must
        /// check for null.
        /// </summary>
        public Dictionary<int, int> GetAccessGroupTypes(IEnumerable<int> accessGroupIds)
        {
            if (accessGroupIds == null || !accessGroupIds.Any())
                return null;

            var query = AccessGatewayQueries.BuildGetAccessGroupTypesQuery(Database, accessGroupIds);
            return query.ExecuteDictionary<int, int>();
        }

        /// <summary>
        /// Reads columns by fixed ordinal: 0 id, 1 guid, 2 name, 3 type id, 4 temporary flag
        /// (nonzero means true), 5 system type. The reader must already be on a row, with its
        /// columns in this order.
        /// </summary>
        internal static AccessGroup CreateAccessGroup(DbDataReader reader)
        {
            return new AccessGroup(reader.GetInt32(0), reader.GetGuid(1))
            {
                Name = reader.GetString(2),
                Temporary = reader.GetInt32(4) != 0,
                TypeId = reader.GetInt32(3),
                SystemType = (SystemObjectType)reader.GetInt32(5)
            };
        }

        /// <summary>
        /// Fills AllowedCommands and ForbiddenCommands of the given groups from rows of command id,
        /// group id and allowed flag; null or empty input returns without querying.
        /// </summary>
        internal static void ReadAccessGroupCommands(DatabaseGateway database, IEnumerable<AccessGroup> groups)
        {
            if (groups.IsNullOrEmpty())
                return;

            var query = AccessGatewayQueries.BuildReadAccessGroupCommandsQuery(database, groups);

            // lastGroup holds the group of the previous row, so consecutive rows of one group skip
            // the linear First search; a row whose group id is not among groups makes First throw.
            AccessGroup lastGroup = null;

            using (DbDataReader reader = query.ExecuteReader())
            {
                while (reader.Read())
                {
                    int groupId = reader.GetInt32(1);
                    if (lastGroup == null || lastGroup.Key.Id != groupId)
                        lastGroup = groups.First(g => g.Key.Id == groupId);

                    int commandID = reader.GetInt32(0);
                    // A nonzero third column puts the command in AllowedCommands; zero puts it in
                    // ForbiddenCommands.
                    if (reader.GetInt32(2) != 0)
                        lastGroup.AllowedCommands.Add(commandID);
                    else
                        lastGroup.ForbiddenCommands.Add(commandID);
                }
            }
        }

        #region xAccessRights

        /// <summary>
        /// Reads export records for the given catalogues; the two flags choose whether
        /// catalogue-level rows, object-level rows or both are included.
        /// </summary>
        internal List<Export.Access> GetAccesses(int[] referenceIds, bool includeReferenceAccesses, bool includeObjectAccesses)
        {
            var query = AccessGatewayQueries.BuildGetAccessesQuery(
                Database,
                referenceIds,
                includeReferenceAccesses,
                includeObjectAccesses);

            // The result is ordered by reference, object and access group.
            query.AddOrder("xar", Fields.xAccessRights.ReferenceID).AddOrder("xar", Fields.xAccessRights.ObjectID).AddOrder("xar", Fields.xAccessRights.AccessGroupID);
            // ExecuteTypedList maps the result columns onto Export.Access by its FieldNames.
            return query.ExecuteTypedList<Export.Access>(Export.Access.FieldNames);
        }
        /// <summary>
        /// Reads every row of the import query into an AccessObject inside its own session and
        /// returns them in reader order.
        /// </summary>
        internal List<AccessObject> GetAccessesForImport(int referenceId)
        {
            List<AccessObject> result = new List<AccessObject>();

            using (Database.CreateSession())
            {
                var query = AccessGatewayQueries.BuildGetAccessesForImportQuery(Database, referenceId);

                // MapAllValues gives each Fields.xAccessRights value an ordinal, and
                // FillAccessObject reads every column through this map.
                var fields = AdvancedEnumsExtensions.EnumHelper<Fields.xAccessRights>.MapAllValues();

                using (DbDataReader reader = query.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var accessObject = new AccessObject();
                        FillAccessObject(accessObject, reader, fields);

                        result.Add(accessObject);
                    }

                    return result;
                }
            }
        }
        /// <summary>
        /// Resolves access group ids to GuidKey records inside a session; the overload below does
        /// the same from guids.
        /// </summary>
        internal List<GuidKey> GetGuidKeys(ICollection<int> accessGroupIds)
        {
            using (Database.CreateSession())
            {
                var query = AccessGatewayQueries.BuildGetGuidKeysQuery(Database, accessGroupIds);

                return query.ExecuteTypedList<GuidKey>(GuidKey.FieldNames, false);
            }
        }
        internal List<GuidKey> GetGuidKeys(ICollection<Guid> accessGroupGuids)
        {
            using (Database.CreateSession())
            {
                var query = AccessGatewayQueries.BuildGetGuidKeysQuery(Database, accessGroupGuids);

                return query.ExecuteTypedList<GuidKey>(GuidKey.FieldNames, false);
            }
        }


        [Obsolete("Требует допиливания")]
        public List<Data.AccessRights> GetAccessRights(List<int> primaryKeys)
        {
            ArgumentsValidator.ThrowIfCollectionIsNullOrEmpty(primaryKeys, nameof(primaryKeys));

            using (Database.CreateSession())
            {
                var fieldOrderMap = AdvancedEnumsExtensions.EnumHelper<Fields.xAccessRights>.MapAllValues();

                var query = SelectQueryBuilder.Create(SystemTables.xAccessRights, Database)
                                    .WithOneOfTerm(Fields.xAccessRights.PrimaryKey, primaryKeys)
                                    .AddFields(AdvancedEnumsExtensions.EnumHelper<Fields.xAccessRights>.AllValues);


                // The CASE yields one AccessInheritedFrom value per row, checked top-down so the
                // first match wins: a negative primary key means inherited from the catalogue, a
                // object-rights row with a stage and no link means inherited from a link, and the
                // remaining branches separate group-level and stage-level inheritance by ObjectID
                // versus xAccessObjectID and the link and catalogue columns.
                var inheritedField = $@"(CASE  WHEN ({query.Field(Fields.xAccessRights.PrimaryKey)} < 0) THEN {(int)AccessInheritedFrom.Reference}  WHEN ({query.Field(Fields.xAccessRights.StageID)} > 0 AND {query.Field(Fields.xAccessRights.LinkID)} = 0 AND {query.Field(Fields.xAccessRights.AccessTypeID)} = {(int)AccessTypeID.Object}) THEN {(int)AccessInheritedFrom.Link}  WHEN ({query.Field(Fields.xAccessRights.ObjectID)} <> {query.Field(Fields.xAccessRights.xAccessObjectID)} AND {query.Field(Fields.xAccessRights.LinkID)} = 0 AND {query.Field(Fields.xAccessRights.AccessTypeID)} = {(int)AccessTypeID.Object}) THEN {(int)AccessInheritedFrom.ParentObjects}  WHEN ({query.Field(Fields.xAccessRights.ObjectID)} <> {query.Field(Fields.xAccessRights.xAccessObjectID)} AND {query.Field(Fields.xAccessRights.ObjectID)} > 0 AND {query.Field(Fields.xAccessRights.StageID)} = 0 AND {query.Field(Fields.xAccessRights.LinkID)} > 0 AND {query.Field(Fields.xAccessRights.ReferenceID)} > 0 AND {query.Field(Fields.xAccessRights.AccessTypeID)} = {(int)AccessTypeID.All}) THEN {(int)AccessInheritedFrom.ParentObjects}  WHEN ({query.Field(Fields.xAccessRights.ObjectID)} <> {query.Field(Fields.xAccessRights.xAccessObjectID)} AND {query.Field(Fields.xAccessRights.LinkID)} > 0 AND {query.Field(Fields.xAccessRights.ReferenceID)} > 0 AND {query.Field(Fields.xAccessRights.AccessTypeID)} = {(int)AccessTypeID.All}) THEN {(int)AccessInheritedFrom.LinkedObjectStage}  ELSE {(int)AccessInheritedFrom.Own} END)";
                // The CASE column is appended after all enum fields, so its ordinal equals the
                // map's count: with N enum values, the fields use 0 to N-1 and Inherited is column
                // N.
                query.AddField(Field(string.Empty, inheritedField, "Inherited"));
                int inheritedOrder = fieldOrderMap.Count;

                using (DbDataReader reader = query.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var accessObject = new AccessObject();
                        FillAccessObject(accessObject, reader, fieldOrderMap);

                        accessObject.InheritedFrom = (AccessInheritedFrom)reader.GetInt32(inheritedOrder);
                    }
                    return null;
                }
            }
        }
        /// <summary>
        /// Loads xAccessRights rows by primary key and works out InheritedFrom in memory through
        /// CalculateInheritedFrom instead of a SQL CASE.
        /// </summary>
        internal static List<AccessObject> GetAccessRights(DatabaseGateway database, IEnumerable<int> primaryKeys)
        {
            using (database.CreateSession())
            {
                var fieldOrderMap = AdvancedEnumsExtensions.EnumHelper<Fields.xAccessRights>.MapAllValues();

                // Fields are added in AllValues order, the same order MapAllValues numbers, so
                // fieldOrderMap ordinals match the reader columns.
                var query = SelectQueryBuilder.Create(SystemTables.xAccessRights, database)
                                    .AddFields(AdvancedEnumsExtensions.EnumHelper<Fields.xAccessRights>.AllValues)
                                    .WithOneOfTerm(Fields.xAccessRights.PrimaryKey, primaryKeys);

                var result = new List<AccessObject>();

                using (DbDataReader reader = query.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var accessObject = new AccessObject();
                        FillAccessObject(accessObject, reader, fieldOrderMap);
#pragma warning disable CS0618 // Тип или член устарел
                        // Only the CS0618 obsolete-member warning is suppressed around this call.
                        accessObject.CalculateInheritedFrom();
#pragma warning restore CS0618 // Тип или член устарел
                        result.Add(accessObject);
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// Copies seventeen columns from the current row using the ordinals in fieldsOrders. Each
        /// key used must be in the map, or the indexer throws, and a DBNull value makes GetInt32 or
        /// GetDateTime throw.
        /// </summary>
        private static void FillAccessObject(
            AccessObject accessObject,
            DbDataReader reader,
            Dictionary<Fields.xAccessRights, int> fieldsOrders)
        {
            accessObject.UserId = reader.GetInt32(fieldsOrders[Fields.xAccessRights.UserID]);
            accessObject.StageId = reader.GetInt32(fieldsOrders[Fields.xAccessRights.StageID]);
            accessObject.LinkId = reader.GetInt32(fieldsOrders[Fields.xAccessRights.LinkID]);
            accessObject.GroupId = reader.GetInt32(fieldsOrders[Fields.xAccessRights.AccessGroupID]);
            accessObject.xReferenceAuthorGroupID = reader.GetInt32(fieldsOrders[Fields.xAccessRights.xReferenceAuthorGroupID]);
            accessObject.AccessDirection = (AccessDirection)reader.GetInt32(fieldsOrders[Fields.xAccessRights.AccessDirection]);
            accessObject.AccessTypeID = (AccessTypeID)reader.GetInt32(fieldsOrders[Fields.xAccessRights.AccessTypeID]);
            accessObject.PrimaryKey = reader.GetInt32(fieldsOrders[Fields.xAccessRights.PrimaryKey]);
            accessObject.ReferenceID = reader.GetInt32(fieldsOrders[Fields.xAccessRights.ReferenceID]);
            accessObject.xReferenceID = reader.GetInt32(fieldsOrders[Fields.xAccessRights.xReferenceID]);
            accessObject.LinkTypeID = reader.GetInt32(fieldsOrders[Fields.xAccessRights.LinkTypeID]);
            accessObject.ObjectID = reader.GetInt32(fieldsOrders[Fields.xAccessRights.ObjectID]);
            accessObject.xAccessObjectID = reader.GetInt32(fieldsOrders[Fields.xAccessRights.xAccessObjectID]);
            accessObject.xAuthorID = reader.GetInt32(fieldsOrders[Fields.xAccessRights.xAuthorID]);
            accessObject.xObjectID = reader.GetInt32(fieldsOrders[Fields.xAccessRights.xObjectID]);
            accessObject.StartDate = reader.GetDateTime(fieldsOrders[Fields.xAccessRights.StartDate]);
            accessObject.EndDate = reader.GetDateTime(fieldsOrders[Fields.xAccessRights.EndDate]);
        }
        #endregion

        #region allowedUsers

        /// <summary>
        /// With catalogue id 0, only an administrator is allowed. Otherwise object id 0 checks
        /// ReferenceChangeAccess and any other id checks ObjectChangeAccess, and the info from the
        /// out parameter is returned instead of the boolean.
        /// </summary>
        private AllowedObjectInfo GetChangeAccessAllowedObjectInfo(int referenceId, int objectId)
        {
            if (referenceId == 0)
                return new AllowedObjectInfo(Session.Access.IsAdministrator);

            var command = objectId == 0 ? AccessCommandId.ReferenceChangeAccess : AccessCommandId.ObjectChangeAccess;
            IsCommandAllowed(command, referenceId, objectId, out AllowedObjectInfo allowedObjectInfo);
            return allowedObjectInfo;
        }


        /// <summary>
        /// With catalogue id 0, every slot holds the same AllowedObjectInfo instance, built from
        /// the administrator flag. Otherwise all ids are checked at once with ObjectChangeAccess.
        /// </summary>
        private IReadOnlyList<AllowedObjectInfo> GetChangeAccessAllowedObjectInfo(int referenceId, IReadOnlyList<int> objectIds)
        {
            if (referenceId == 0)
            {
                var objectInfos = new AllowedObjectInfo[objectIds.Count];
                var objectInfo = new AllowedObjectInfo(Session.Access.IsAdministrator);
                for (int i = 0; i < objectIds.Count; i++)
                    objectInfos[i] = objectInfo;
                return objectInfos;
            }

#pragma warning disable CS0612, CS0618
            // Only the CS0612 and CS0618 obsolete-member warnings are suppressed around the list
            // overload of IsCommandAllowed.
            IsCommandAllowed(AccessCommandId.ObjectChangeAccess, referenceId, objectIds, out List<AllowedObjectInfo> allowedMaps);
#pragma warning restore CS0612, CS0618
            return allowedMaps;
        }
        #endregion

        /// <summary>
        /// Reads the access filters of a catalogue inside a session. Whether the query may use the
        /// user's groups depends on the catalogue-level change-access check, which is passed to the
        /// builder with the session's group ids and the currentUser flag.
        /// </summary>
        public List<AccessFilter> GetAccessFilters(int referenceId, bool currentUser)
        {
            using (this.Database.CreateSession())
            {
                bool allowUseUsersGroups = IsCommandAllowed(AccessCommandId.ReferenceChangeAccess, referenceId, 0, out AllowedObjectInfo allowedObjectInfo);

                var query = AccessGatewayQueries.BuildGetAccessFiltersQuery(
                    this.Database,
                    referenceId,
                    Session.Access.UserGroupIDs,
                    currentUser,
                    allowUseUsersGroups);

                return query.ExecuteTypedList<AccessFilter>(AccessFilter.FieldNames, false);
            }
        }

        /// <summary>
        /// The change-access check comes first: a denial is logged and a fault thrown before any
        /// write. Each filter with a null FilterXml deletes that user's row for the catalogue; any
        /// other filter is stored by update or insert.
        /// </summary>
        public void SaveAccessFilters(int referenceId, List<AccessFilter> filters)
        {
            if (!IsCommandAllowed(AccessCommandId.ReferenceChangeAccess, referenceId, 0, out AllowedObjectInfo allowedObjectInfo))
            {
                LogChangeAccessDenied(Session.UserId, Session.HostId, referenceId, 0);
                throw Fault.Build(FaultType.ChangeAccessDeniedError);
            }

            using (DatabaseSession session = new DatabaseSession(Database, nameof(SaveAccessFilters)))
            {
                foreach (var filter in filters)
                {
                    if (filter.FilterXml == null)
                    {
                        DeleteQueryBuilder deleteQueryBuilder = DeleteQueryBuilder.Create(SystemTables.AccessFilters, Database);

                        deleteQueryBuilder.WithTerm(Fields.AccessFilters.ReferenceID, OperationType.Equal, referenceId)
                                          .WithTerm(Fields.AccessFilters.UserID, OperationType.Equal, filter.UserId);

                        deleteQueryBuilder.ExecuteNonQuery();
                    }
                    else
                    {
                        UpdateQueryBuilder updateQueryBuilder = UpdateQueryBuilder.Create(SystemTables.AccessFilters, Database);

                        updateQueryBuilder.SetFieldValue(Fields.AccessFilters.Filter, updateQueryBuilder.Escape(filter.FilterXml))
                                          .WithTerm(Fields.AccessFilters.ReferenceID, OperationType.Equal, referenceId)
                                          .WithTerm(Fields.AccessFilters.UserID, OperationType.Equal, filter.UserId);

                        // Zero updated rows means no filter is stored yet for this catalogue and
                        // user, so one is inserted with the same escaped XML.
                        if (updateQueryBuilder.ExecuteNonQuery() == 0)
                        {
                            InsertQueryBuilder insertQueryBuilder = InsertQueryBuilder.Create(SystemTables.AccessFilters, Database);

                            insertQueryBuilder.SetFieldValue(Fields.AccessFilters.ReferenceID, referenceId)
                                              .SetFieldValue(Fields.AccessFilters.UserID, filter.UserId)
                                              .SetFieldValue(Fields.AccessFilters.Filter, insertQueryBuilder.Escape(filter.FilterXml));

                            insertQueryBuilder.ExecuteNonQuery();
                        }
                    }
                }

                // Commit runs only after every filter is processed; an exception earlier leaves
                // this commit unreached.
                session.Commit();
            }
        }
    }
}
