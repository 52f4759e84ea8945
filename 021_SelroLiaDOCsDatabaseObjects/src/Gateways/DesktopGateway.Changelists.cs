/*
 * Reads changelists and the object versions they touch, and adds link-restore filters for emptying
 * the recycle bin. GetObjectChangelists lists one object's changelist history.
 * GetChangelistObjects lists the objects in one changelist, filling object details from each
 * reference group's table through a single UNION. Both rely on the private CreateChangelistObject
 * reading a changelist-object row from the column layout their queries build.
 * AddRestoreRecycledLinkTerms adds an OR block to a caller's query that picks deleted links by the
 * changelist that removed each linked object.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Converters;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.RPC;
using SelroLia.DOCs.ServerResources.Strings;
using static SelroLia.DOCs.ServerResources.Strings.Texts;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    public partial class DesktopGateway : DesktopBaseGateway
    {
        /// <summary>
        /// Builds one query joining changelists to their object rows, the host and the group's
        /// object table, then maps each row to an ObjectChangelist whose Object describes the
        /// matching object version.
        /// </summary>
        public List<ObjectChangelist> GetObjectChangelists(int groupId, int objectId, ChangelistLoadType loadType)
        {
            List<ObjectChangelist> result = new List<ObjectChangelist>();

            using (new DatabaseSession(Database))
            {
                // Non-positive ids return the empty list before any query runs.
                if (groupId <= 0 || objectId <= 0)
                    return result;

                SelectQueryBuilder query = SelectQueryBuilder.Create(SystemTables.Changelists, "cl", Database);

                query.AddJoin(SystemTables.ChangelistObjects, "clo", JoinType.LeftOuter).
                    On.AddTerm("cl", Fields.Changelists.PK, OperationType.Equal, "clo", Fields.ChangelistObjects.ChangelistID);

                query.AddJoin(SystemTables.Hosts, "h", JoinType.LeftOuter).
                    On.AddTerm("cl", Fields.Changelists.HostID, OperationType.Equal, "h", Fields.Hosts.HostID);

                // The first 7 changelist fields and the first 8 changelist-object fields are
                // selected by enum index, so reader columns 0–6 and 7–14 follow enum order, and
                // CreateChangelistObject is called with offset 7.
                int changeslistFirstField = 7;
                for (int i = 0; i < changeslistFirstField; i++)
                    query.AddField("cl", (Fields.Changelists)i);

                int changelistObjectFirstField = 8;
                for (int i = 0; i < changelistObjectFirstField; i++)
                    query.AddField("clo", (Fields.ChangelistObjects)i);

                query.AddField("h", Fields.Hosts.HostName);

                // ChangelistLoadType.All keeps only changelists whose label is not empty, and
                // WithoutLabel keeps only those whose label is empty; any other value adds no
                // label filter.
                switch (loadType)
                {
                    case ChangelistLoadType.All:
                        query.WithTerm("cl", Fields.Changelists.Label, OperationType.NotEqual, query.Escape(String.Empty)); // Параметр [Пометка] <> ''
                        break;
                    case ChangelistLoadType.WithoutLabel:
                        query.WithTerm("cl", Fields.Changelists.Label, OperationType.Equal, query.Escape(String.Empty)); // Параметр [Пометка] = ''
                        break;
                }

                ParameterGroupsGateway gateway = new ParameterGroupsGateway(this);
                ParameterGroup group = gateway.GetParameterGroup(groupId);

                // The object table is joined on both key and version, so the extra columns
                // describe the exact version stored in the changelist and are NULL when that
                // version row is absent.
                Join join = query.AddJoin(group, "obj", JoinType.LeftOuter);
                join.On.AddTerm("obj", SystemFields.Key, OperationType.Equal, "clo", Fields.ChangelistObjects.ObjectID);
                join.On.AddTerm("obj", SystemFields.Version, OperationType.Equal, "clo", Fields.ChangelistObjects.ObjectVersion);

                query.AddField("obj", SystemFields.Guid);

                // The group's default parameter supplies the object name column; when there is
                // none, no column is added and the reader indexes below shift down by one.
                ParameterInfo parameter = group.Parameters.Find(group.DefaultParameterId);

                if (parameter != null)
                    query.AddField(Field("obj", parameter));

                query.AddField("obj", SystemFields.Modified);
                // Groups without classes get a literal 0 so the class column still exists and
                // later indexes stay fixed.
                if (group.SupportsClasses)
                    query.AddField("obj", SystemFields.Class);
                else
                    query.AddField("0");
                query.AddField("obj", SystemFields.Prototype);

                AccessGateway accessGateway = new AccessGateway(this);

                // Without the EditObjectHistory right on this object, only changelists owned by
                // the current user are returned.
                if (!accessGateway.IsCommandAllowed(AccessCommandId.EditObjectHistory, group, objectId, out _))
                {
                    query.WithTerm("cl", Fields.Changelists.UserID, OperationType.Equal, UserId);
                }

                // Newest changelists come first, and within one date the higher object version
                // comes first.
                query.AddOrder("cl", Fields.Changelists.Date, SortOrder.Descending);
                query.AddOrder("clo", Fields.ChangelistObjects.ObjectVersion, SortOrder.Descending);
                query.WithTerm("clo", Fields.ChangelistObjects.GroupID, OperationType.Equal, groupId);
                query.WithTerm("clo", Fields.ChangelistObjects.ObjectID, OperationType.Equal, objectId);

                using (DbDataReader reader = query.ExecuteReader())
                    while (reader.Read())
                    {
                        // Column 3 is selected but not read here.
                        ObjectChangelist changelist = new ObjectChangelist(reader.GetInt32(0))
                        {
                            UserId = reader.GetInt32(1),
                            UserName = reader.GetString(2),
                            Date = reader.GetDateTime(4),
                            Comment = reader.GetString(5),
                            Label = reader.GetString(6),
                            Object = CreateChangelistObject(reader, changeslistFirstField),
                        };

                        // The group id is overwritten with the requested group, which also matches
                        // the GroupID filter on the query.
                        changelist.Object.GroupId = groupId;

                        // After the 7 + 8 fixed columns, index 15 is the host name and 16 the
                        // object Guid. With a default parameter, the name is at 17 and modified,
                        // class and prototype are at 18–20; without one they are at 17–19.
                        int i = changeslistFirstField + changelistObjectFirstField;

                        // The post-increment moves i past the host column whether or not it is
                        // NULL, so the Guid is always read at 16.
                        if (!reader.IsDBNull(i++))
                        {
                            changelist.HostName = reader.GetString(i - 1);
                        }

                        // A NULL Guid means the joined object version was not found; the object
                        // details are then left at their defaults.
                        if (!reader.IsDBNull(i))
                        {
                            changelist.Object.Key.Guid = reader.GetGuid(i++);

                            if (parameter != null)
                                changelist.Object.Name = Convert.ToString(reader.GetValue(i++));

                            changelist.Object.Deleted = reader.GetInt32(i++) != 0;
                            changelist.Object.ClassId = reader.GetInt32(i++);
                            // Only a prototype value of exactly 2 marks the object as a prototype.
                            changelist.Object.IsPrototype = reader.GetInt32(i++) == 2;
                        }

                        result.Add(changelist);
                    }
            }

            return result;
        }

        /// <summary>
        /// Returns the objects of one changelist with details from their groups' tables, or an
        /// empty list when the changelist has no positive owner or the caller is neither an
        /// administrator nor its owner.
        /// </summary>
        public List<ChangelistObject> GetChangelistObjects(int changelistId)
        {
            using (new DatabaseSession(Database))
            {
                SelectQueryBuilder selectQuery = SelectQueryBuilder.Create(SystemTables.Changelists, Database);
                selectQuery.AddField(Fields.Changelists.UserID);
                selectQuery.WithTerm(Fields.Changelists.PK, OperationType.Equal, changelistId);

                // The owner id is read first so the access check happens before any object rows
                // are loaded.
                int userId = selectQuery.ExecuteInt(false);

                if (userId <= 0 || !Session.Access.IsAdministrator && userId != UserId)
                {
                    return new List<ChangelistObject>();
                }

                SelectQueryBuilder query = SelectQueryBuilder.Create(SystemTables.ChangelistObjects, "co", Database);

                // All 8 changelist-object fields are selected in enum order, matching
                // CreateChangelistObject with no offset.
                for (int i = 0; i < 8; i++)
                    query.AddField("co", (Fields.ChangelistObjects)i);

                query.WithTerm("co", Fields.ChangelistObjects.ChangelistID, OperationType.Equal, changelistId);
                query.AddOrder("co", Fields.ChangelistObjects.GroupID);

                // Rows are grouped by group id so that group definitions can be loaded once for
                // all groups and union rows can be matched back by group and object id.
                Dictionary<int, List<ChangelistObject>> chObjectsDictionary = new Dictionary<int, List<ChangelistObject>>();

                using (DbDataReader reader = query.ExecuteReader())
                    while (reader.Read())
                    {
                        ChangelistObject changelistObject = CreateChangelistObject(reader);

                        if (!chObjectsDictionary.TryGetValue(changelistObject.GroupId, out List<ChangelistObject> objectList))
                            chObjectsDictionary.Add(changelistObject.GroupId, objectList = new List<ChangelistObject>());

                        objectList.Add(changelistObject);
                    }

                // Capacity equals the total number of loaded rows, the upper bound for the result.
                List<ChangelistObject> objects = new List<ChangelistObject>(chObjectsDictionary.Sum(go => go.Value.Count));

                if (chObjectsDictionary.Count > 0)
                {
                    ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(this);
                    // Every group id found in the changelist is loaded in one call.
                    ParameterGroupCollection groups = parameterGroupsGateway.GetParameterGroups(chObjectsDictionary.Keys, true, true, true, false);

                    Union union = new Union(Database);

                    foreach (ParameterGroup group in groups)
                    {
                        // Only reference groups get a branch in the union, so objects of other
                        // group types do not appear in the returned list.
                        if (group.GroupType == ParameterGroupType.Reference)
                        {
                            query = union.AddSelect(SystemTables.ChangelistObjects, "co").WithNoLock();

                            query.AddField("co", Fields.ChangelistObjects.ObjectID);
                            // The group id is selected as a literal so each union row tells which
                            // group it came from.
                            query.AddField(group.Key.Id.ToString());
                            query.AddField(Alias(group), SystemFields.Guid);

                            ParameterInfo parameter = group.Parameters.Find(group.DefaultParameterId);
                            // The name is cast to string, or NULL is selected, so every union
                            // branch yields the same column type and count.
                            if (parameter is null)
                                query.AddField(Database.ValuesManager.NullValueString);
                            else
                                query.AddField(SysFunc.CastToString(Field(group, parameter)));

                            query.AddField(group, SystemFields.Modified);

                            // A literal 0 replaces the class column for groups without classes,
                            // keeping all branches at seven columns.
                            if (group.SupportsClasses)
                                query.AddField(group, SystemFields.Class);
                            else
                                query.AddField("0");

                            query.AddField(group, SystemFields.Prototype);

                            // Joining on key and version ties each row to the exact object version
                            // recorded in the changelist.
                            Join join = query.AddJoin(group, JoinType.LeftOuter);
                            join.On.AddTerm("co", Fields.ChangelistObjects.ObjectID, OperationType.Equal, group, SystemFields.Key);
                            join.On.AddTerm("co", Fields.ChangelistObjects.ObjectVersion, OperationType.Equal, group, SystemFields.Version);

                            query.WithTerm("co", Fields.ChangelistObjects.GroupID, OperationType.Equal, group.Key.Id);
                            query.WithTerm("co", Fields.ChangelistObjects.ChangelistID, OperationType.Equal, changelistId);
                        }
                    }

                    // With no reference groups the union is empty, and the method returns an empty
                    // list.
                    if (!union.IsEmpty)
                    {
                        using (DbDataReader reader = union.ExecuteReader())
                            while (reader.Read())
                            {
                                int objectId = reader.GetInt32(0);
                                int groupId = reader.GetInt32(1);

                                // The matching object is looked up among the rows loaded earlier
                                // for that group, by object id.
                                ChangelistObject changelistObject = chObjectsDictionary[groupId].First(co => co.Key.Id == objectId);

                                // An empty Guid means the version row was not found, and the
                                // object keeps only the fields read from the changelist row.
                                Guid guid = reader.GetGuidNullableAsEmpty(2);

                                if (guid != Guid.Empty)
                                {
                                    changelistObject.Key.Guid = guid;

                                    if (!reader.IsDBNull(3))
                                        changelistObject.Name = Convert.ToString(reader.GetValue(3));

                                    changelistObject.Deleted = reader.GetInt32(4) != 0;
                                    changelistObject.ClassId = reader.GetInt32(5);
                                    changelistObject.IsPrototype = reader.GetInt32(6) == 2;
                                }

                                // Objects are added in the order the union returns them, not the
                                // earlier group order.
                                objects.Add(changelistObject);
                            }
                    }
                }

                return objects;
            }
        }

        /// <summary>
        /// Returns the id of the changelist that recorded the given version of an object, read with
        /// ExecuteInt.
        /// </summary>
        public int FindChangelistId(int groupId, int objectId, int version)
        {
            using (new DatabaseSession(Database))
            {
                SelectQueryBuilder selectQuery = SelectQueryBuilder.Create(SystemTables.ChangelistObjects, Database);
                selectQuery.AddField(Fields.ChangelistObjects.ChangelistID);

                selectQuery.
                    WithTerm(Fields.ChangelistObjects.GroupID, OperationType.Equal, groupId).
                    WithTerm(Fields.ChangelistObjects.ObjectID, OperationType.Equal, objectId).
                    WithTerm(Fields.ChangelistObjects.ObjectVersion, OperationType.Equal, version);

                return selectQuery.ExecuteInt(false);
            }
        }

        /// <summary>
        /// Maps changelist-object columns starting at firstField: +2 group id, +3 object id, +4
        /// version, +5 source version, +6 delete/restore flag, +7 version-deleted flag. Columns +0
        /// and +1 are not read.
        /// </summary>
        private static ChangelistObject CreateChangelistObject(DbDataReader reader, int firstField = 0)
        {
            ChangelistObject o = new ChangelistObject(reader.GetInt32(firstField + 3))
            {
                GroupId = reader.GetInt32(firstField + 2),
                Version = reader.GetInt32(firstField + 4),
                SourceVersion = reader.GetInt32(firstField + 5),
            };

            // The sign of this value decides the state: positive sets WasDeleted, negative sets
            // WasRestored, and zero sets neither.
            int notDefined = reader.GetInt32(firstField + 6);
            o.WasDeleted = notDefined > 0;
            o.WasRestored = notDefined < 0;

            o.VersionDeleted = reader.GetInt32(firstField + 7) != 0;

            return o;
        }

        /// <summary>
        /// Delegates to the overload that takes a comment, passing the standard recycle-bin restore
        /// text.
        /// </summary>
        public List<GroupObjects<ReferenceDataObject>> RestoreRecycleBin(PacketOperationInfo info, bool skipLinks, RestoreDuplicatesMode restoreDuplicatesMode = RestoreDuplicatesMode.Prompt)
        {
            return RestoreRecycleBin(info, skipLinks, Texts.RestoreRecycleBinComment, restoreDuplicatesMode);
        }

        /// <summary>
        /// Adds to the query's WHERE an OR of one AND block per changelist, each selecting links of
        /// the linked objects deleted in that changelist or later.
        /// </summary>
        internal void AddRestoreRecycledLinkTerms(QueryBuilder query, ParameterGroup linkGroup, int index, IList<int> linkedObjectIds, Dictionary<int, int> changelistIds)
        {
            // With no linked objects or no changelist map, the query is left unchanged.
            if (linkedObjectIds.IsNullOrEmpty() || changelistIds.IsNullOrEmpty())
                return;

            DatabaseGateway database = query.Database ?? Database;

            LinkSystemFields linkedObjectIdField, linkIdField;
            // Index 0 treats the linked objects as the master side and the link's other end as the
            // slave side; index 1 swaps them.
            if (index == 0)
            {
                linkedObjectIdField = LinkSystemFields.MasterID;
                linkIdField = LinkSystemFields.SlaveID;
            }
            else
            {
                linkedObjectIdField = LinkSystemFields.SlaveID;
                linkIdField = LinkSystemFields.MasterID;
            }

            // Tree handling applies to one-to-one links always, to many-to-one when index is 0,
            // and to one-to-many when index is 1.
            bool useTreeLinkType =
                linkGroup.LinkType == LinkType.OneToOne ||
                index == 0 && linkGroup.LinkType == LinkType.ManyToOne ||
                index == 1 && linkGroup.LinkType == LinkType.OneToMany;

            TermBlock block = query.Where.AddBlock(LogicalOperatorType.Or);
            Dictionary<int, List<int>> objectIdsByChangelistId = new Dictionary<int, List<int>>();   // Ключ - номер пометки, значение - список номеров объектов, добавленных в эту пометку.
            foreach (int linkedObjectId in linkedObjectIds)
            {
                // Objects missing from the changelist map are skipped, so they add no terms.
                if (changelistIds.TryGetValue(linkedObjectId, out int changelistId))
                {
                    if (!objectIdsByChangelistId.TryGetValue(changelistId, out List<int> ids))
                    {
                        // Capacity is the whole id count, the most any one changelist can hold.
                        ids = new List<int>(linkedObjectIds.Count);
                        objectIdsByChangelistId[changelistId] = ids;
                    }

                    ids.Add(linkedObjectId);
                }
            }

            foreach (KeyValuePair<int, List<int>> pair in objectIdsByChangelistId)
            {
                List<int> objectIds = pair.Value;
                // For ids [5, 6, 7] mapped to changelists {5: 10, 6: 10, 7: 12} with index 0, this
                // yields (MasterID in (5, 6) and DeletedChangelistID >= 10) OR (MasterID in (7)
                // and DeletedChangelistID >= 12).
                TermBlock subquery = block.AddBlock(LogicalOperatorType.And);
                subquery.AddOneOfTerm(linkedObjectIdField, objectIds);
                subquery.
                    AddTerm(LinkSystemFields.DeletedChangelistID, OperationType.GreaterThanOrEqual, pair.Key);

                if (useTreeLinkType)
                {
                    // The first select collects other-side ids of undeleted links with IsTree not
                    // 0 and ParentObjectId 0 whose linked side is one of these objects.
                    SelectQueryBuilder selectLinkedObjectsWithOldLink = FluentApiWithOneOfTerm.WithOneOfTerm(
                        SelectQueryBuilder.Create(linkGroup, database).
                            AddField(linkIdField).
                            WithTerm(LinkSystemFields.IsTree, OperationType.NotEqual, 0).
                            WithTerm(LinkSystemFields.ParentObjectId, OperationType.Equal, 0).
                            WithTerm(LinkSystemFields.DeletedChangelistID, OperationType.Equal, 0).
                            WithTerm(LinkSystemFields.DeletedChangelistID, OperationType.Equal, 0),
                        linkedObjectIdField,
                        objectIds);

                    selectLinkedObjectsWithOldLink.Distinct = true;

                    // The second select collects other-side ids of undeleted links to objects
                    // outside this list that match either the red pattern (IsTree not 0, parent 0)
                    // or the black one (IsTree 0, parent not 0).
                    SelectQueryBuilder selectLinkedObjectsWithNewLink = SelectQueryBuilder.Create(linkGroup, database).
                        AddField(linkIdField);

                    TermBlock valueBlock = selectLinkedObjectsWithNewLink.Where.AddBlock(LogicalOperatorType.Or);
                    TermBlock red = valueBlock.AddBlock(LogicalOperatorType.And);
                    red.
                        AddTerm(LinkSystemFields.IsTree, OperationType.NotEqual, 0).
                        AddTerm(LinkSystemFields.ParentObjectId, OperationType.Equal, 0);

                    TermBlock black = valueBlock.AddBlock(LogicalOperatorType.And);
                    black.
                        AddTerm(LinkSystemFields.IsTree, OperationType.Equal, 0).
                        AddTerm(LinkSystemFields.ParentObjectId, OperationType.NotEqual, 0);

                    FluentApiWithNotOneOfTerm.WithNotOneOfTerm(
                        selectLinkedObjectsWithNewLink.
                            WithTerm(LinkSystemFields.DeletedChangelistID, OperationType.Equal, 0).
                            WithTerm(LinkSystemFields.DeletedChangelistID, OperationType.Equal, 0),
                        linkedObjectIdField,
                        objectIds);

                    selectLinkedObjectsWithNewLink.Distinct = true;

                    // Both selects are joined with UNION ALL, so duplicates across them are kept.
                    Union union = selectLinkedObjectsWithOldLink.AddUnion();
                    union.AddSelectQuery(selectLinkedObjectsWithNewLink);
                    union.All = true;

                    // A link is excluded when its other-side id appears in either select.
                    subquery.AddOneOfTerm(linkIdField, selectLinkedObjectsWithOldLink).Not = true;
                }
            }
        }
    }
}
