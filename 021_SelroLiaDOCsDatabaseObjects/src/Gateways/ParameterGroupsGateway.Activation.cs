/*
 * Activates or deactivates a reference group and the tree of groups beneath it. Each group's
 * table, link table and system columns are brought into line with the group's settings, and
 * access-rights state is refreshed afterwards. The public SetReferenceActivityStatus overloads
 * open a database session, check access and route to ActivateReference or DeactivateReference. For
 * groups with object instances they also apply the same status to the paired reference.
 * ActivateReference runs ActivateReferenceGroup for each group in the tree and collects deferred
 * batches in a shared list. It then recomputes CheckAccess flags through RefreshCheckAccess, runs
 * the deferred batches, and refreshes rights, views, notifications and events. Table, column and
 * parameter-group caches are read during this and invalidated per group.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Profiler;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Sequences;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways.AccessRights;
using SelroLia.DOCs.DatabaseObjects.Gateways.ParameterGroups;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers.FullTextSearching.Events;
using SelroLia.DOCs.DatabaseObjects.Import;
using NLogger = NLog.Logger;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    public partial class ParameterGroupsGateway :
        Gateway,
        IParameterGroupsGateway
    {
        /// <summary>
        /// Builds one UNION query that collects the ids of the tree. The recursive CTE tmp_Groups
        /// is seeded with referenceId and grows by each group whose MasterGroupID is already in the
        /// set. Unless the mode is None, link groups whose slave is in the set are added too.
        /// Example: reference 10 has children 11 and 12, and 12 has child 15, so the CTE holds
        /// {10,11,12,15}. A non-library link 20 whose slave is 12 adds 20, and GetParameterGroups
        /// receives [10,11,12,15,20].
        /// </summary>
        internal ParameterGroupCollection GetParameterGroupTreeCore(int referenceId, LoadChildParameterGroupsMode includeSlaveLinks, bool parameters)
        {
            // All = false makes this a plain UNION, so an id reached both through the CTE branch
            // and the link branch comes back once.
            var unionSelect = new Union(Database)
            {
                All = false
            };

            var slavesQuery = unionSelect
                .AddSelect(Table("tmp_Groups", true))
                .AddField(Field("ID"));

            slavesQuery.Distinct = true;

            // The CTE has two columns, ID and tmp_Groups. Both the anchor and the recursive member
            // fill tmp_Groups with the literal 0, which the term on the master alias below
            // compares against.
            slavesQuery.RecursiveQuery = new CTEQueryBuilder(Table("tmp_Groups", true), slavesQuery)
                .AddField(Field("ID"))
                .AddField(Field("tmp_Groups"));

            // Anchor member: the row of referenceId itself. If no group has that id, the CTE is
            // empty, and with mode None the result is an empty collection.
            slavesQuery
                .RecursiveQuery
                .RecursiveUnion
                .AddSelect(SystemTables.ParameterGroups)
                .AddField(Fields.ParameterGroups.PK)
                .AddField("0")
                .Where.AddTerm(Fields.ParameterGroups.PK, OperationType.Equal, referenceId);

            // Recursive member: each "slave" group whose MasterGroupID equals an ID already in
            // tmp_Groups. This walks every level of nesting below the reference.
            var slavesRecursiveComplexQuery = slavesQuery
                .RecursiveQuery
                .RecursiveUnion
                .AddSelect(SystemTables.ParameterGroups, "slave");

            slavesRecursiveComplexQuery
                .AddField("slave", Fields.ParameterGroups.PK)
                .AddField("0")
                .Where
                .AddTerm(Field("master", "tmp_Groups"), OperationType.Equal, 0);

            // Both branches express the same master.ID = slave.MasterGroupID condition. SQL Server
            // gets the CTE as an extra FROM table with the condition in WHERE; other servers get
            // an explicit inner join on the temporary table.
            if (DatabaseServer == DatabaseServerType.SqlServer)
            {
                slavesRecursiveComplexQuery
                    .AddTable("tmp_Groups", "master", true)
                    .Where
                    .AddTerm("master", "ID", OperationType.Equal, "slave", Fields.ParameterGroups.MasterGroupID);
            }
            else
            {
                slavesRecursiveComplexQuery
                    .AddTemporaryTableJoin("tmp_Groups", "master", JoinType.Inner)
                    .On
                    .AddTerm("master", "ID", OperationType.Equal, "slave", Fields.ParameterGroups.MasterGroupID);
            }

            List<int> groups;

            if (includeSlaveLinks != LoadChildParameterGroupsMode.None)
            {
                // Links that are not library links whose slave is in the set (joined through SlaveGroupID).
                var withInvalidLinksQuery = unionSelect.AddSelect(SystemTables.ParameterGroups, "link");

                withInvalidLinksQuery.AddField("link", Fields.ParameterGroups.PK)
                    .Where.AddTerm("link", Fields.ParameterGroups.LinkType, OperationType.NotEqual, (int)LinkType.AnyReference);

                withInvalidLinksQuery.Distinct = true;

                // The inner join on the CTE keeps only links whose SlaveGroupID points into the
                // collected tree.
                withInvalidLinksQuery.AddTemporaryTableJoin("tmp_Groups", "slave", JoinType.Inner)
                    .On.AddTerm("slave", "ID", OperationType.Equal, "link", Fields.ParameterGroups.SlaveGroupID);

                // In ReferencesOnly mode, the link's master must be a Reference-type group.
                // Because the filter is in WHERE on the left-joined table, links without a
                // matching master row drop out as well.
                if (includeSlaveLinks == LoadChildParameterGroupsMode.ReferencesOnly)
                {
                    withInvalidLinksQuery.AddJoin(SystemTables.ParameterGroups, "masterTable", JoinType.LeftOuter, false)
                        .On.AddTerm("masterTable", Fields.ParameterGroups.PK, OperationType.Equal, "link", Fields.ParameterGroups.MasterGroupID);
                    withInvalidLinksQuery.Where.AddOneOfTerm(Field<Fields.ParameterGroups>("masterTable", Fields.ParameterGroups.Type), new[]
                    {
                        (int)ParameterGroupType.Reference,
                        (int)ParameterGroupType.Reference
                    });
                }
            }

            // Column 0 is read into a hash set, which removes any remaining duplicates. The ids
            // are then sorted ascending before the groups are loaded.
            groups = new List<int>(unionSelect.ExecuteHashSet<int>(0, true));
            groups.Sort();

            var result = GetParameterGroups(groups, parameters);

            if (includeSlaveLinks != LoadChildParameterGroupsMode.None)
            {
                result.SortGroupTree();
            }

            return result;
        }
        /// <summary>
        /// Collects the group of every parameter that data refers to, then lets data add further
        /// groups through FillGroups. The HashSet removes repeats: parameters in groups 5, 5 and 7
        /// yield {5, 7} plus whatever FillGroups adds.
        /// </summary>
        public HashSet<int> GetParameterGroupIds(ReferenceDataObject data)
        {
            var parameters = ParametersGateway.GetParameters(data.GetParameterIds());

            HashSet<int> groupIds = new();

            foreach (var parameter in parameters)
            {
                groupIds.Add(parameter.GroupId);
            }

            data.FillGroups(groupIds);

            return groupIds;
        }

        /// <summary>
        /// Access rights are refreshed only outside import, when importContext is null. A missing
        /// group raises InvalidOperationException. When the group supports object instances or is
        /// an instance implementation, the paired reference gets the same status. That pair is
        /// InstancesReferenceID for the owner side and MasterReferenceID for the implementation
        /// side.
        /// </summary>
        public void SetReferenceActivityStatus(int groupId, bool activate, ImportContext importContext = null)
        {
            var refreshAccessRights = importContext == null;

            using (new DatabaseSession(Database))
            {
                var group = GetParameterGroup(groupId, true) ?? throw new InvalidOperationException("GetParameterGroup");

                SetReferenceActivityStatus(group, importContext, activate, refreshAccessRights);

                if (group.SupportsObjectsInstances || group.IsObjectsInstancesImpl)
                {
                    LoadObjectsInstancesData(group);

                    // Missing instance data during import ends the method after only this group
                    // has been updated. Outside import it is raised as an internal server fault.
                    if (group.ObjectsInstancesData == null)
                    {
                        if (importContext != null)
                        {
                            // Во время импорта, если данные экземпляров не заполнены, обновляем только эту группу
                            return;
                        }

                        throw Fault.Build(FaultType.InternalServerError);
                    }

                    var referenceId = group.SupportsObjectsInstances ? group.ObjectsInstancesData.InstancesReferenceID : group.ObjectsInstancesData.MasterReferenceID;

                    // impl may be null here; the overload below returns without doing anything for
                    // null or unsaved groups.
                    var impl = GetParameterGroup(referenceId, true);
                    SetReferenceActivityStatus(impl, importContext, activate, refreshAccessRights);
                }
            }
        }

        /// <summary>
        /// Ignores a null reference or one with id 0. The ReferenceChangeExtendedParameters access
        /// check runs before activation or deactivation. The structure log entry is written for
        /// either direction once the change has run.
        /// </summary>
        public void SetReferenceActivityStatus(ParameterGroup reference, ImportContext importContext, bool activate, bool refreshAccessRights = true)
        {
            if (reference == null || reference.Key.Id == 0)
            {
                return;
            }

            using (new DatabaseSession(Database))
            {
                CheckSaveParameterGroupAccess(reference, AccessCommandId.ReferenceChangeExtendedParameters);

                if (activate)
                {
                    ActivateReference(reference.Key.Id, importContext, refreshAccessRights);
                }
                else
                {
                    DeactivateReference(reference.Key.Id);
                }

                WriteStructureLogEventSetReferenceActivity(reference, activate);
            }
        }

        /// <summary>
        /// Refreshes each reference's rights one by one, then reloads the reference-with-links data
        /// once for the whole set instead of once per id.
        /// </summary>
        public void RefreshAccessRights(IEnumerable<int> references)
        {
            references.ForEach(RefreshReferenceAccessRights);
            ReloadReferencesWithLinks(Database);
        }

        /// <summary>
        /// Recomputes the CheckAccess flags of groupId from its tree. Linked-access bits of every
        /// non-table group are ORed together, with direction bits swapped for groups where groupId
        /// is the slave rather than the master. Link rights of disabled links, the flag update and
        /// the purge of invalid links all go into a single batch.
        /// </summary>
        public virtual void RefreshCheckAccess(int groupId, ParameterGroupCollection groups = null)
        {
            // ActivateReference passes in the tree it already loaded, so the tree is only fetched
            // here when the caller gives none.
            groups = groups ?? GetParameterGroupTree(new GuidKey(groupId, Guid.Empty),
                LoadChildParameterGroupsMode.All, true);

            var accessRightsOwn = 0;
            var checkAccessOwner = 0;

            var batch = new Batch(Database);

            foreach (ParameterGroup group in groups)
            {
                // Table groups contribute 0, so only links add linked-access bits to
                // accessRightsOwn.
                var checkAccessChildValue = group.IsTable ? 0 : AccessRightsHelper.GetAnyLinkedAccess(group.CheckAccess);

                if (!group.IsTable && group.MasterGroupId != groupId && group.SlaveGroupId == groupId)
                {
                    checkAccessChildValue = AccessRightsHelper.SwapAnyLinkedAccess(checkAccessChildValue);
                }

                accessRightsOwn |= checkAccessChildValue;

                // The owner's current flags come from the Reference-type group in the tree. If
                // there is none, checkAccessOwner stays 0 and linked bits are never added.
                if (group.GroupType == ParameterGroupType.Reference)
                {
                    checkAccessOwner = group.CheckAccess;
                }

                if (group.IsLink && group.IsAccessDisabled())
                {
                    var queryBuilder = AccessGatewayQueries.BuildGetDeleteLinkAccessRightsQuery(Database, groupId, group.Key.Id);
                    batch.AddQuery(queryBuilder);
                }
            }

            int newCheckAccess;

            // Example: the owner passes CheckAccess and the links contribute bits. The owner's old
            // linked bits are stripped and replaced by the freshly collected ones. Otherwise the
            // old linked bits are stripped and nothing is added.
            if (accessRightsOwn != 0 && AccessRightsHelper.CheckAccess(checkAccessOwner))
            {
                newCheckAccess = AccessRightsHelper.RemoveAnyLinkedAccess(checkAccessOwner) | accessRightsOwn;
            }
            else
            {
                newCheckAccess = AccessRightsHelper.RemoveAnyLinkedAccess(checkAccessOwner);
            }

            // The update is queued only when the value actually changes, so a second run with the
            // same tree writes nothing here.
            if (newCheckAccess != checkAccessOwner)
            {
                batch.AddQuery(GetUpdateGroupCheckAccessQuery(groupId, newCheckAccess));
            }

            // A null return adds no purge step to the batch.
            var purgeInvalidLinksQuery = LinkInheritedAccessHelper.PreparePurgeInvalidLinksQuery(Database);

            if (purgeInvalidLinksQuery != null)
            {
                batch.AddQuery(purgeInvalidLinksQuery);
            }

            batch.Execute("RefreshCheckAccess");
        }

        /// <summary>
        /// Delegates to AutoViewsGateway. The view-recreation queries are appended to batches, not
        /// executed here.
        /// </summary>
        internal void BuildRecreateAutoViewsBatches(ParameterGroup group, List<Batch> batches, ExtendedParameterInfo parameterInfo = null, int? deletedParameterId = null)
        {
            AutoViewsGateway.BuildRecreateAutoViewsBatches(group, batches, parameterInfo, deletedParameterId);
        }

        /// <summary>
        /// Each group's own structure batch runs inside ActivateReferenceGroup. Normalization, link
        /// optimization indexes and auto-view rebuilds are appended to batches and run only after
        /// RefreshCheckAccess has updated the flags. Access rights, credential views, the catalog
        /// notification and the ReferenceActivatedEventArgs event follow in that order.
        /// </summary>
        private void ActivateReference(
            int groupId,
            ImportContext importContext = null,
            bool refreshAccessRights = true)
        {
            var batches = new List<Batch>();

            var groups = GetParameterGroupTree(new GuidKey(groupId, Guid.Empty), LoadChildParameterGroupsMode.All, true);
            var needRecreateCredentialView = false;

            // Groups are processed in ascending MasterGroupId order. OrderBy is stable, so groups
            // with equal master ids keep the tree's order.
            foreach (var innerGroup in groups.OrderBy(g => g.MasterGroupId))
            {
                ActivateReferenceGroup(importContext, innerGroup, groups, batches);
                BuildRecreateAutoViewsBatches(innerGroup, batches);

                if (innerGroup.Key.Guid == SystemParameterGroups.Credentials)
                {
                    needRecreateCredentialView = true;
                }
            }

            RefreshCheckAccess(groupId, groups);

            using (new DatabaseMethodSession(Database, ClientViewId, "ActivateReference.BatchExtensions"))
            {
                batches.Execute(false);
            }

            // Import passes false here, so rights refresh and the reload of references with links
            // are skipped during import.
            if (refreshAccessRights)
            {
                RefreshReferenceAccessRights(groupId);
                ReloadReferencesWithLinks(Database);
            }

            // ActivateReferenceGroup drops the credential views before altering that table and
            // leaves templates in place. Here the full views are rebuilt after all batches have
            // run.
            if (needRecreateCredentialView)
            {
                try
                {
                    // "Перестроение представлений учетных записей"
                    CredentialAccessRightsGateway.CreateCredentialViews();
                }
                catch
                {
                    // Any exception from building the full views is swallowed, and template views
                    // are created instead, so activation does not fail at this step.
                    CredentialAccessRightsGateway.CreateCredentialViewsTemplates();
                }
            }

            NotificationManager.Notify(NotificationType.ReferenceCatalog, groupId, ChangeType.Changed, ClientViewId);            

            GatewayEventBus.Publish(new ReferenceActivatedEventArgs(groups), new GatewayEventContext(this));
        }

        /// <summary>
        /// Loads the tree in ReferencesOnly mode and looks for the table group whose id is groupId.
        /// Only when it is found are the link-inherited accesses updated and the whole access cache
        /// cleared. The ObjectRead rights cache of the reference is then rebuilt.
        /// </summary>
        private void RefreshReferenceAccessRights(int groupId)
        {
            var group = GetParameterGroupTree(new GuidKey(groupId), LoadChildParameterGroupsMode.ReferencesOnly, true)
                .Find(x => x.IsTable && x.Key?.Id == groupId);

            if (group != null && group.Key.Id != 0)
            {
                LinkInheritedAccessHelper.UpdateLinkInheritedAccesses(Database, group.Key.Id);

                AccessCache.Instance.ClearAccessRights();
                AccessRightsCacheGateway.RefreshReference(Database,
                    AccessCommandId.ObjectRead, group.Key.Id, Array.Empty<int>(), false, true);
            }
        }

        /// <summary>
        /// Works out from the table and column caches which system columns must be added or
        /// removed. These changes go into a local batch together with setting ActivityStatus to
        /// Normal, and the batch runs at once. After that it fills the new columns with data and
        /// appends a normalization batch to batches. Finally it evicts the group from
        /// ParameterGroupCache.
        /// </summary>
        private void ActivateReferenceGroup(ImportContext importContext, ParameterGroup group, ParameterGroupCollection groups, List<Batch> batches)
        {
            // Tables already marked Activated are skipped, so repeated activation does not change
            // their structure; links are always processed. A saved group is marked Normal before
            // its table exists, so a missing table is still made.
            if (group.IsTable && (group.ActivityStatus == GroupActivityStatus.Normal) && _tablesCache.CheckTableExists(Database, group.TableName))
            {
                return;
            }

            var tableName = group.TableName;

            var tableExists = _tablesCache.CheckTableExists(Database, tableName);
            // The sequence reset is planned only for tables that already exist on servers with
            // sequence reset support. Newly created tables are left alone.
            var oracleResetSequenceTriggers = tableExists && Database.Features.IsSupported_SequencesReset;

            // Called once here and again after the sequence reset near the end of this method.
            TryFixOracleSequenceTriggers(group, tableExists);

            var needAddEksemplyarField = false;
            var needAddVidNdsField = false;
            var needRemoveVidNdsField = false;
            var needAddVersionNumberField = false;
            var needAddOwnerIDField = false;
            var needAddStage1IDField = false;
            var needAddRevisionTypeField = false;
            var needRemoveRevisionTypeField = false;
            var needAddObjectInstanceTypeIdField = false;
            var needRemoveObjectInstanceTypeIdField = false;
            var needAddObjectMasterReferenceIdField = false;
            var needRemoveObjectMasterReferenceIdField = false;
            var needAddSequenceNumberField = false;
            var needRemoveSequenceNumberField = false;

            var batch = new Batch(Database);

            if (group.Key.Guid == SystemParameterGroups.Credentials)
            {
                // "Удаление представлений учетных записей"
                CredentialAccessRightsGateway.DropCredentialViews();
            }

            // Only Reference groups reach this block. The revision, owner and stage flags do not
            // look at column existence; they only trigger the data initialization steps after the
            // batch has run.
            if (group.GroupType == ParameterGroupType.Reference)
            {
                needAddVersionNumberField = tableExists && group.SupportsRevisions;
                needAddOwnerIDField = tableExists && group.SupportsOwner;
                needAddStage1IDField =  tableExists && group.SupportsStages;
                // The RevisionType column follows SupportsObjectsInstances. An existing table that
                // supports instances but lacks the column gets it. A table without instance
                // support that still has the column loses it.
                var foundRevisionTypeField = _columnsCache.CheckColumnExists(Database, group.TableName, SystemFields.RevisionType);
                needAddRevisionTypeField = tableExists && group.SupportsObjectsInstances && !foundRevisionTypeField;
                needRemoveRevisionTypeField = tableExists && !group.SupportsObjectsInstances && foundRevisionTypeField;
            }

            // StructType is kept in step with SupportsStructureTypes for references and for any
            // group with a hierarchy.
            if (group.GroupType == ParameterGroupType.Reference || group.HierarchyType != ParameterGroupHierarchyType.None)
            {
                needAddVidNdsField = tableExists && group.SupportsStructureTypes && !_columnsCache.CheckColumnExists(Database, group.TableName, SystemFields.StructType);
                needRemoveVidNdsField = tableExists && !group.SupportsStructureTypes && _columnsCache.CheckColumnExists(Database, group.TableName, SystemFields.StructType);
            }

            // On instance implementation tables, ObjectInstanceTypeId, ObjectMasterReferenceId and
            // SequenceNumber each exist exactly when SupportsStructureTypes is set. Each flag pair
            // is computed so that at most one of add or remove is true per column.
            if (group.IsObjectsInstancesImpl && tableExists)
            {
                var supportsStructureTypes = group.SupportsStructureTypes;
                var foundObjectInstanceTypeIdField = _columnsCache.CheckColumnExists(Database, group.TableName, SystemFields.ObjectInstanceTypeId);
                var foundObjectMasterReferenceIdField = _columnsCache.CheckColumnExists(Database, group.TableName, SystemFields.ObjectMasterReferenceId);
                var foundSequenceNumber = _columnsCache.CheckColumnExists(Database, group.TableName, SystemFields.SequenceNumber);
                needAddObjectInstanceTypeIdField = supportsStructureTypes && !foundObjectInstanceTypeIdField;
                needRemoveObjectInstanceTypeIdField = !supportsStructureTypes && foundObjectInstanceTypeIdField;
                needAddObjectMasterReferenceIdField = supportsStructureTypes && !foundObjectMasterReferenceIdField;
                needRemoveObjectMasterReferenceIdField = !supportsStructureTypes && foundObjectMasterReferenceIdField;
                needAddSequenceNumberField = supportsStructureTypes && !foundSequenceNumber;
                needRemoveSequenceNumberField = !supportsStructureTypes && foundSequenceNumber;
            }

            if (group.IsTable)
            {
                ActivateReferenceGroupStandardTable(importContext, group, groups, batch, tableExists, batches);
            }
            else if (group.IsLink)
            {
                switch (group.LinkType)
                {
                    // SearchQuery and AnyReference links get no table work. They still receive the
                    // ActivityStatus update below.
                    case LinkType.SearchQuery:
                    case LinkType.AnyReference:
                        break;
                    default:
                        // AddedClientViewID is added to existing link tables when desktop is
                        // supported and the column is missing. Direction is added for asymmetric
                        // links.
                        needAddEksemplyarField = tableExists && group.SupportsDesktop && !_columnsCache.CheckColumnExists(Database, group.TableName, LinkSystemFields.AddedClientViewID);
                        var needAddIsDeleted = tableExists && group.IsAsymmetricLink && !_columnsCache.CheckColumnExists(Database, group.TableName, LinkSystemFields.Direction);
                        ActivateReferenceGroupStandardLinksTable(group, batch, tableExists, needAddEksemplyarField, needAddIsDeleted);

                        // A newly created link table gets its system indexes in this batch. Its
                        // optimization indexes go into the deferred batches that run after all
                        // groups.
                        if (!tableExists)
                        {
                            ParameterGroupIndexesBuilder.BuildLinkSystemIndexes(Database, group, batch);
                            ParameterGroupIndexesBuilder.BuildLinkOptimizationIndexes(Database, group, batches);
                        }

                        // The clustered index is rebuilt whenever one of the two link columns was
                        // added.
                        if (needAddEksemplyarField || needAddIsDeleted)
                        {
                            ParameterGroupIndexesBuilder.BuildLinkClusteredIndex(Database, group, batch);
                        }

                        break;
                }
            }

            // The status change to Normal is queued in the same batch as the structure changes, so
            // both are sent in the same batch execution.
            var query = UpdateQueryBuilder.Create<SystemTables>(SystemTables.ParameterGroups, Database);
            query.QueryName = "ActivateReferenceGroup_Update_ParameterGroup.ActivityStatus";

            query.SetFieldValue(Fields.ParameterGroups.ActivityStatus, (int)GroupActivityStatus.Normal);
            query.Where.AddTerm(Fields.ParameterGroups.PK, OperationType.Equal, group.Key.Id);

            batch.AddQuery(query);

            if (needAddVidNdsField)
            {
                AddStructureTypeField(group, batch);
            }

            if (needRemoveVidNdsField)
            {
                RemoveSystemField(group, SystemFields.StructType, batch);
            }

            if (needAddObjectInstanceTypeIdField)
            {
                AppendCreateSystemFieldQueriesToBatch(SystemFields.ObjectInstanceTypeId, ParameterTypeId.Int, ("'" + ParameterTypeInfo.GetDefaultValue(ParameterTypeId.Int) + "'"), false, true, group, batch);
            }

            if (needRemoveObjectInstanceTypeIdField)
            {
                RemoveSystemField(group, SystemFields.ObjectInstanceTypeId, batch);
            }

            if (needAddObjectMasterReferenceIdField)
            {
                AppendCreateSystemFieldQueriesToBatch(SystemFields.ObjectMasterReferenceId, ParameterTypeId.Guid, ("'" + ParameterTypeInfo.GetDefaultValue(ParameterTypeId.Guid) + "'"), false, false, group, batch);
            }

            if (needRemoveObjectMasterReferenceIdField)
            {
                RemoveSystemField(group, SystemFields.ObjectMasterReferenceId, batch);
            }

            if (needAddSequenceNumberField)
            {
                // SequenceNumber is an NVarChar column of length 255 whose default is the server's
                // empty-string value.
                AppendCreateSystemFieldQueriesToBatch(SystemFields.SequenceNumber, ParameterTypeId.NVarChar, Database.ValuesManager.EmptyStringValue, false, false, group, batch, 255);
            }

            if (needRemoveSequenceNumberField)
            {
                RemoveSystemField(group, SystemFields.SequenceNumber, batch);
            }

            if (needAddRevisionTypeField)
            {
                AppendCreateSystemIntNotIndexedFieldQueriesToBatch(SystemFields.RevisionType, group, batch, "0");
            }

            if (needRemoveRevisionTypeField)
            {
                RemoveSystemField(group, SystemFields.RevisionType, batch);
            }

            // The structure batch must run first: every step below reads or writes columns that
            // only exist once it has run.
            batch.Execute(group.TableName + "Activation");

            // The new ObjectInstanceTypeId column is copied from ClassId. The update has no WHERE
            // term, so it applies to every row of the group's table.
            if (needAddObjectInstanceTypeIdField)
            {
                UpdateQueryBuilder.Create(group, batch.Database)
                    .SetFieldValue(SystemFields.ObjectInstanceTypeId, Field(SystemFields.ClassId))
                    .ExecuteNonQuery();
            }

            // Normalization is deferred to the shared list and runs after every group in the tree
            // has been activated.
            var valueNormalizer = new NormalizedParametersGateway(this);
            batches.Add(valueNormalizer.BuildNormalizeGroupParametersBatch(group));

            // The credential views were dropped before the table was altered. Templates are
            // restored here, and ActivateReference later tries to build the full views.
            if (group.Key.Guid == SystemParameterGroups.Credentials)
            {
                // "Перестроение представлений учетных записей"
                CredentialAccessRightsGateway.CreateCredentialViewsTemplates();
            }

            if (needAddVersionNumberField)
            {
                InitializeEmptyRevisionsFields(group);
            }

            if (needAddEksemplyarField)
            {
                BuildActualizeVersionsQuery(group).ExecuteNonQuery();
            }

            if (needAddOwnerIDField)
            {
                InitializeEmptyOwnerFields(group);
            }

            // Stage history is backfilled only when the stage tables exist. Indexes are disabled
            // only when NeedDisableStagesHistoryIndexes says so.
            if (needAddStage1IDField && ObjectStagesGateway.CheckRequiredTablesExists(Database))
            {
                var needDisableIndexes = NeedDisableStagesHistoryIndexes(group, out var objectsCountToAdd);

                // On servers other than Oracle the count stays Int32.MinValue, which is not 0, so
                // the backfill still runs. On Oracle a count of 0 skips it.
                if (objectsCountToAdd != 0)
                {
                    if (needDisableIndexes)
                    {
                        DisableTableIndexesQueryBuilder.Create<SystemTables>(SystemTables.StagesHistory, true, Database).ExecuteNonQuery(true);
                    }

                    // An exception from the insert does not propagate. Indexes are re-enabled in a
                    // cloned session, and the finally block re-enables them on the main session
                    // every time, including when they were never disabled.
                    try
                    {
                        // добавление записей в этапы для нового добавленного атрибута "Этап" в регламенте
                        new ObjectStagesGateway(this).BuildRegenerateInitialStagesHistoryInsertQuery(group).ExecuteNonQuery();
                    }
                    catch
                    {
                        // При ошибке восстанавливаем индексы таблицы StagesHistory в отдельной сессии
                        var anotherSession = Database.Clone();
                        DisableTableIndexesQueryBuilder.Create<SystemTables>(SystemTables.StagesHistory, false, anotherSession).ExecuteNonQuery(true);
                    }
                    finally
                    {
                        // Восстановление оключенных индексов таблицы StagesHistory          
                        DisableTableIndexesQueryBuilder.Create<SystemTables>(SystemTables.StagesHistory, false, Database).ExecuteNonQuery(true);
                    }
                }
            }

            // The condition is also true when importContext is null, so the reset runs outside
            // import. It is skipped only for a Setup import.
            if (oracleResetSequenceTriggers && importContext?.Mode is not ImportMode.Setup)
            {
                SequencesManager.ResetTableSequence(Database, group.TableName, true);

                // После сброса последовательностей может потеряться закомментированность параметров триггера => пытаемся починить
                TryFixOracleSequenceTriggers(group, tableExists);
            }

            // Sequence numbers are generated only after the column exists and any sequence reset
            // has run.
            if (needAddSequenceNumberField)
            {
                InstancesGateway.GenerateInstanceSequenceNumberQuery(Database, group).ExecuteNonQuery(true);
            }

            // The cache entry is removed last, so the next read loads the Normal status and the
            // new columns.
            ParameterGroupCache.Remove(group.Key.Id);
        }

        /// <summary>
        /// Counts the rows of the group's table that have no StagesHistory row for this reference,
        /// using a left join with an IS NULL test on the history key. Example: 2,500,000 missing
        /// rows returns true. 10 missing rows returns false, but the count is 10, so the backfill
        /// runs with indexes enabled.
        /// </summary>
        private bool NeedDisableStagesHistoryIndexes(ParameterGroup group, out int objectsCountToAdd)
        {
            // Int32.MinValue marks "not counted"; on non-Oracle servers it is returned unchanged,
            // and the caller's objectsCountToAdd != 0 check runs the backfill there uncounted.
            objectsCountToAdd = Int32.MinValue;

            // На данный момент, проблемы при добавлении большого количества записей есть только для СУБД Oracle
            if (DatabaseServer != DatabaseServerType.Oracle)
            {
                return false;
            }

            var groupAlias = AliasBuilder.BuildForGroup(group);
            var stagesHistoryAlias = SystemTables.StagesHistory.EnumToString();

            var objectsCountSelect = SelectQueryBuilder
                .Create(group, groupAlias, Database)
                .AddValueField(SysFunc.Count(Field(SystemFields.ObjectId)))
                .WithTerm(
                    Field<Fields.StagesHistory>(stagesHistoryAlias, Fields.StagesHistory.PK)
                    , OperationType.Is
                    , Database.ValuesManager.NullValueString
                   );

            var joinCondition = objectsCountSelect
                .AddJoin(SystemTables.StagesHistory, string.Empty, JoinType.LeftOuter)
                .On;

            // The reference id sits in the ON clause rather than in WHERE. An object whose only
            // history rows belong to other references therefore still counts as missing.
            joinCondition.AddTermEquals(groupAlias, SystemFields.ObjectId, stagesHistoryAlias, Fields.StagesHistory.ObjectId);
            joinCondition.AddTermEquals(stagesHistoryAlias, Fields.StagesHistory.ReferenceId, group.Key.Id);

            objectsCountToAdd = objectsCountSelect.ExecuteScalar(true).GetInt32Value();

            // The 2,000,000 threshold is inclusive: exactly 2,000,000 missing rows already
            // disables the indexes.
            return objectsCountToAdd >= 2000000;
        }
    }
}
