/*
 * Labels object versions and purges old ones by building SQL through query builders and running
 * them in batches inside a database session. AddLabel queues one changelist insert, then one
 * insert-select into ChangelistObjects per group segment, all tied to the new changelist's
 * identity. While it queues them, it reads the matching object IDs at once, and it returns them
 * only if the batch changes rows. The public PurgeObjectVersions overloads funnel into one
 * protected method. For each group segment, that method deletes unwanted versions the caller may
 * edit and then removes changelist entries whose version row is gone.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SelroLia.DOCs.Common;
    using SelroLia.DOCs.Common.Extensions;
    using SelroLia.DOCs.Data;
    using SelroLia.DOCs.Data.Search;
    using SelroLia.DOCs.Database;
    using SelroLia.DOCs.Database.ChangingData;
    using SelroLia.DOCs.Database.Select;

    public partial class DesktopGateway : DesktopBaseGateway
    {
        /// <summary>
        /// Returns the objects that were labelled, grouped by parameter group, or an empty list
        /// when nothing was written.
        /// </summary>
        public List<GroupObjects<ReferenceDataObject>> AddLabel(PacketOperationInfo info, string label, string comment)
        {
            var parameterGroupsGateway = new ParameterGroupsGateway(this);
            var resultList = new List<GroupObjects<ReferenceDataObject>>();
            var parameterGroupsInfo = new ParameterGroupsWithIdentifiers<int>();

            // An empty or null label stops before any session is opened or any query is queued.
            if (string.IsNullOrEmpty(label))
            {
                return resultList;
            }

            using (new DatabaseSession(Database))
            {
                // One batch holds every query of the label operation, so the changelist row and
                // all of its object rows are executed together by the single Execute call below.
                var batch = new Batch(Database);

                // Add Query
                var addChangelistQuery = batch.AddQuery(BuildAddChangelistQuery(comment, parameterGroupsGateway, label));

                foreach (int groupId in info.GetParameterGroups())
                {
                    // Object IDs are taken in segments sized by MaxRowsPerInsert, so each IN list
                    // and insert-select stays within the database's row limit per insert.
                    foreach (var objectIds in info.GetGroupObjects(groupId, true).SplitBySegments(Database.Features.MaxRowsPerInsert))
                    {
                        var group = parameterGroupsGateway.GetParameterGroup(groupId, true);
                        // Groups that are missing or are not backed by a table are skipped, so
                        // they contribute no changelist rows and no returned objects.
                        if ((group == null) || !group.IsTable)
                        {
                            continue;
                        }

                        var versions = new List<int>();
                        foreach (int objectId in objectIds)
                        {
                            versions.Add(objectId);
                        }

                        // An empty segment would produce an empty IN list, so it is skipped.
                        if (versions.Count == 0)
                        {
                            continue;
                        }

                        // Insert to ChangelistObjects
                        var addChangelistObjectsQuery = InsertSelectQueryBuilder.Create(Table(SystemTables.ChangelistObjects), Table(group), Database);
                        // The group ID is written as a constant, while ObjectID, ObjectVersion,
                        // SourceVersion and Deleted are copied column by column from each matching
                        // row of the group table; both version columns start out equal.
                        addChangelistObjectsQuery.SetFieldValue(Fields.ChangelistObjects.GroupID, groupId.ToString());
                        addChangelistObjectsQuery.SetFieldValue(Fields.ChangelistObjects.ObjectID, SystemFields.ID);
                        addChangelistObjectsQuery.SetFieldValue(Fields.ChangelistObjects.ObjectVersion, SystemFields.Version);
                        addChangelistObjectsQuery.SetFieldValue(Fields.ChangelistObjects.SourceVersion, SystemFields.Version);
                        addChangelistObjectsQuery.SetFieldValue(Fields.ChangelistObjects.Deleted, SystemFields.Deleted);
                        // Only rows whose ID is in this segment, whose ActualRef is 0 and whose
                        // State is one of the normal states are labelled.
                        addChangelistObjectsQuery.Select.WithOneOfTerm(SystemFields.ID, versions);
                        addChangelistObjectsQuery.Select.WithTerm(SystemFields.ActualRef, OperationType.Is, 0);
                        addChangelistObjectsQuery.Select.WithOneOfTerm(SystemFields.State, ReferenceDataObject.NormalStates);
                        // ChangelistID is not known yet; it is filled from the identity produced
                        // by the changelist insert when the batch runs, which is why this query is
                        // attached to that query instead of being added to the batch directly.
                        addChangelistQuery.AddIdentityDependentQuery(addChangelistObjectsQuery, Fields.ChangelistObjects.ChangelistID);

                        // Add records to DataForObtainIds
                        var selectDataForObtainIdsQuery = SelectQueryBuilder.Create(group, Database);
                        selectDataForObtainIdsQuery.AddField(SystemFields.ObjectID);
                        selectDataForObtainIdsQuery.WithOneOfTerm(SystemFields.ID, versions);
                        selectDataForObtainIdsQuery.WithTerm(SystemFields.ActualRef, OperationType.Is, 0);
                        selectDataForObtainIdsQuery.WithOneOfTerm(SystemFields.State, ReferenceDataObject.NormalStates);
                        var foundVersions = selectDataForObtainIdsQuery.Get<List<int>>();

                        parameterGroupsInfo.AddObjects(groupId, foundVersions);
                    }
                }

                // The collected IDs are turned into the result only when the batch reports
                // affected rows; otherwise the empty list is returned.
                var rowCount = batch.Execute("ADD_LABEL");
                if (rowCount > 0)
                {
                    resultList = MakeObjectsList(parameterGroupsInfo);
                }
            }

            return resultList;
        }

        /// <summary>
        /// Keeps the given version and purges the others; an editDateTime of null disables the time
        /// filter.
        /// </summary>
        public bool PurgeObjectVersions(PacketOperationInfo info, int version, bool withLabel)
        {
            return PurgeObjectVersions(info, version, null, withLabel);
        }

        /// <summary>
        /// Keeps versions with the given edit time; version 0 disables the version filter.
        /// </summary>
        public bool PurgeObjectVersions(PacketOperationInfo info, DateTime editDateTime, bool withLabel)
        {
            return PurgeObjectVersions(info, 0, editDateTime, withLabel);
        }

        /// <summary>
        /// With version 0 and no edit time, every version that passes the state, reference,
        /// deletion and label checks is purged.
        /// </summary>
        public bool PurgeObjectVersions(PacketOperationInfo info, bool withLabel)
        {
            return PurgeObjectVersions(info, 0, null, withLabel);
        }

        /// <summary>
        /// Returns true when any batch affected at least one row, counting both deleted versions
        /// and deleted changelist entries.
        /// </summary>
        protected bool PurgeObjectVersions(PacketOperationInfo info, int version, DateTime? editDateTime, bool withLabel)
        {
            var parameterGroupsGateway = new ParameterGroupsGateway(this);
            var accessGateway = new AccessGateway(this);
            var result = 0;
            using (new DatabaseSession(Database))
            {
                foreach (int groupId in info.GetParameterGroups())
                {
                    foreach (var objectIds in info.GetGroupObjects(groupId, true).SplitBySegments(Database.Features.MaxRowsPerInsert))
                    {
                        var group = parameterGroupsGateway.GetParameterGroup(groupId, true);
                        // Unlike AddLabel, groups whose activity status is not Normal are skipped
                        // as well.
                        if ((group == null) || !group.IsTable || (group.ActivityStatus != GroupActivityStatus.Normal))
                        {
                            continue;
                        }

                        // Only objects the current access rules allow for ObjectEdit are purged; a
                        // segment with none allowed runs no queries.
                        var allowedObjects = accessGateway.GetAllowedObjects(AccessCommandId.ObjectEdit, group, objectIds, 0, AccessTypeID.Object, false);
                        if (allowedObjects.Count == 0)
                        {
                            continue;
                        }

                        // This lazy projection of allowed object IDs is enumerated by both delete
                        // queries below.
                        var objects = from allowedObject in allowedObjects select allowedObject.ObjectId;

                        // Each segment gets its own batch, so segments are executed and counted
                        // one at a time.
                        var batch = new Batch(Database);

                        var deleteVersionQuery = DeleteQueryBuilder.Create(group, Database);
                        deleteVersionQuery.WithTerm(Table(group), SystemFields.StateRef, OperationType.Equal, 0);
                        deleteVersionQuery.WithTerm(Table(group), SystemFields.ActualRef, OperationType.Equal, 0);
                        deleteVersionQuery.WithTerm(Table(group), SystemFields.Deleted, OperationType.Equal, 0);
                        deleteVersionQuery.WithOneOfTerm(Table(group), SystemFields.ID, objects);
                        // For example, version 5 adds "Version <> 5", so rows with version 5
                        // survive and other matching rows are deleted; 0 adds no term.
                        if (version > 0)
                        {
                            deleteVersionQuery.WithTerm(Table(group), SystemFields.Version, OperationType.NotEqual, version);
                        }

                        // The timestamp is escaped into the SQL text, and rows with exactly that
                        // EditTime are kept.
                        if (editDateTime != null)
                        {
                            deleteVersionQuery.WithTerm(Table(group), SystemFields.EditTime, OperationType.NotEqual, deleteVersionQuery.Escape(editDateTime.Value));
                        }

                        // When withLabel is true, labelled versions are purged like any other;
                        // when false, the subquery below protects them.
                        if (!withLabel)
                        {
                            var labelIsNotSetSelectQuery = SelectQueryBuilder.Create(SystemTables.Changelists, "CL", Database);

                            var joinTable = labelIsNotSetSelectQuery.AddJoin(SystemTables.ChangelistObjects, "CLO");
                            joinTable.On.AddTerm("CL", Fields.Changelists.PK, OperationType.Equal, "CLO", Fields.ChangelistObjects.ChangelistID);

                            labelIsNotSetSelectQuery.WithTerm("CLO", Fields.ChangelistObjects.GroupID, OperationType.Equal, groupId);
                            labelIsNotSetSelectQuery.WithTerm("CLO", Fields.ChangelistObjects.ObjectID, OperationType.Equal, Table(group), SystemFields.ID);

                            labelIsNotSetSelectQuery.WithTerm("CLO", Fields.ChangelistObjects.ObjectVersion, OperationType.Equal, Table(group), SystemFields.Version);

                            // label is set
                            labelIsNotSetSelectQuery.WithTerm("CL", Fields.Changelists.Label, OperationType.NotEqual, Database.ValuesManager.EmptyStringValue);

                            labelIsNotSetSelectQuery.AddField(SysFunc.Count("*"));

                            // Correlated subquery: "0 IN (SELECT COUNT(*) ...)" keeps a version
                            // deletable only when no changelist entry with a non-empty label points
                            // at this object ID and version in this group.
                            deleteVersionQuery.WithOneOfTerm("0", labelIsNotSetSelectQuery);
                        }

                        // The version delete is queued first so that the changelist cleanup that
                        // follows sees the rows it removed.
                        batch.AddQuery(deleteVersionQuery);

                        // delete notExist changelistObjects 
                        var existObjectsSelectQuery = SelectQueryBuilder.Create(group, Database);
                        existObjectsSelectQuery.AddField(SysFunc.Count("*"));
                        existObjectsSelectQuery.WithTerm(Table(group), SystemFields.ID, OperationType.Equal, SystemTables.ChangelistObjects.ToString(), Fields.ChangelistObjects.ObjectID);
                        existObjectsSelectQuery.WithTerm(Table(group), SystemFields.Version, OperationType.Equal, SystemTables.ChangelistObjects.ToString(), Fields.ChangelistObjects.ObjectVersion);

                        var deleteNotExistObjectsFromChangelistObjectsQuery = DeleteQueryBuilder.Create(SystemTables.ChangelistObjects, Database);
                        deleteNotExistObjectsFromChangelistObjectsQuery.WithTerm(SystemTables.ChangelistObjects.ToString(), Fields.ChangelistObjects.GroupID, OperationType.Equal, groupId);
                        deleteNotExistObjectsFromChangelistObjectsQuery.WithOneOfTerm(SystemTables.ChangelistObjects.ToString(), Fields.ChangelistObjects.ObjectID, objects);
                        // A count of 0 means the referenced version no longer exists, so only
                        // changelist entries of this group and segment that point at missing rows
                        // are deleted.
                        deleteNotExistObjectsFromChangelistObjectsQuery.WithOneOfTerm("0", existObjectsSelectQuery);
                        batch.AddQuery(deleteNotExistObjectsFromChangelistObjectsQuery);

                        result += batch.Execute("PURGE");
                    }
                }
            }

            // A false result means no rows were deleted at all, including when every group was
            // skipped or no object was allowed.
            return (result > 0);
        }
    }
}
