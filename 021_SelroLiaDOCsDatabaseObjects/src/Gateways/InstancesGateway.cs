/*
 * Resolves the groups tied to a source group's objects-instances configuration and writes that
 * configuration to the ObjectsInstances system table. Each related group (instance, hierarchy,
 * link, alt-rep) is loaded on first access and cached in a field. Most lookups first call
 * ReadInstancesData, which loads the source group's ObjectsInstancesData and supplies the IDs used
 * for the lookup. ChangeSourceGroup clears those caches so they are rebuilt for the new source.
 * The static AddInstancesData and UpdateInstancesData write ObjectsInstancesData rows in batches
 * sized by the database's MaxRowsPerInsert.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Import;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    public partial class InstancesGateway : Gateway
    {
        /// <summary>
        /// Besides being a query alias, _mainTableAlias is the parameter name given to
        /// ArgumentNullException in the constructors and the message of one
        /// InvalidOperationException in GenerateObjectsInstancesData.
        /// </summary>
        private const string _mainTableAlias = "sourceGroup";
        private const string _parentHierarchyTableAlias = "ParentHierarchy";

        private const string _objectIdAlias = "ObjectID";
        private const string _objectNameAlias = "ObjectName";
        private const string _hierarchyLinkIdAlias = "HierarchyLinkId";
        private const string _parentIdAlias = "ParentID";
        private const string _structureTypeIdAlias = "StructureTypeID";
        private const string _hasChildrenAlias = "HasChildren";
        private const string _hasChildrenQueryAlias = "HasChildrenQuery";
        private const string _linkInstancesToHierarchyAlias = "LinkInstancesToHierarchy";
        private const string _resultTableAlias = "ResultTable";

        private const string _selectSingleParentInstanceQueryAlias = "InstanceId";

        private const string _innerAliasPart = "inner_";
        private const string _newSequenceFieldName = "NewSequenceField";

        private const string _recursiveCTEName = "RecursiveQuery";
        private const string _recursiveMainPartQueryAlias = "RecursiveMainPart";

        /// <summary>
        /// The source (master reference) group. It may hold a group whose Parameters are still
        /// null; SourceGroup then reloads it in full and stores the result back here.
        /// </summary>
        private ParameterGroup _sourceGroup;

        /// <summary>
        /// Helper gateways are built on first use with this gateway as their base, so they share
        /// its database and session. ChangeSourceGroup keeps them, since they do not depend on the
        /// source group.
        /// </summary>
        private ParameterGroupsGateway _parameterGroupsGateway = null;
        private ClassesGateway _classesGateway = null;

        /// <summary>
        /// Cached values derived from the source group; ChangeSourceGroup resets every one of them
        /// to null.
        /// </summary>
        private ParameterGroup _instanceParameterGroup = null;
        private ReferenceGateway _instanceReferenceGateway = null;

        private ParameterGroup _hierarchyGroup = null;
        private ParameterGroup _linkToObjectGroup = null;
        private ParameterGroup _linkToHierarchyGroup = null;
        private ParameterGroup _linkToInstancesMapping = null;
        private ParameterGroup _linkToAltRep = null;

        private const string _altRepGroupGuidParameterName = "AltRepGroupGuid";

        private ParameterInfo _instancesAltRepGroupGuidParameter = null;
        private ParameterInfo _nomenclatureAltRepGroupGuidParameter = null;

        private const int _maxSavedInstancesSize =100000;

        /// <summary>
        /// Reuses another gateway's database and session; a null sourceGroup throws at once rather
        /// than on first use.
        /// </summary>
        public InstancesGateway(ParameterGroup sourceGroup, Gateway gateway)
            : base(gateway)
        {
            _sourceGroup = sourceGroup ?? throw new ArgumentNullException(_mainTableAlias);
        }

        public InstancesGateway(ParameterGroup sourceGroup, Database.DatabaseGateway database, ClientSessionData session) : base(database, session)
        {
            _sourceGroup = sourceGroup ?? throw new ArgumentNullException(_mainTableAlias);
        }

        /// <summary>
        /// Uses the reference gateway's own Group as the source group.
        /// </summary>
        public InstancesGateway(ReferenceGateway gateway)
            : this(gateway.Group, gateway)
        { }

        /// <summary>
        /// Starts from the instance group instead of the source group. The instance group's
        /// ObjectsInstancesData gives MasterReferenceID, which is loaded as the source group. The
        /// instance group is cached directly, so InstanceGroup will not look it up again. An ID
        /// that resolves to no group throws ArgumentNullException.
        /// </summary>
        public InstancesGateway(int instanceGroupId, Database.DatabaseGateway database, ClientSessionData session) : base(database, session)
        {
            var instanceGroup = ParameterGroupsGateway.GetParameterGroup(instanceGroupId, false);
            if (instanceGroup is null)
            {
                throw new ArgumentNullException(nameof(instanceGroup));
            }

            ParameterGroupsGateway.LoadObjectsInstancesData(instanceGroup);
            _sourceGroup = ParameterGroupsGateway.GetParameterGroup(instanceGroup.ObjectsInstancesData.MasterReferenceID, true);
            _instanceParameterGroup = instanceGroup;
        }

        /// <summary>
        /// A null Parameters collection marks a group that is only partly loaded. Such a group is
        /// fetched again by its key ID and stored back, so the reload happens at most once per
        /// group. A failed reload throws ArgumentNullException.
        /// </summary>
        private ParameterGroup SourceGroup
        {
            get
            {
                if (_sourceGroup.Parameters != null)
                    return _sourceGroup;
                else
                    return _sourceGroup = ParameterGroupsGateway.GetParameterGroup(_sourceGroup.Key.Id, true, true, true) ?? throw new ArgumentNullException(nameof(_sourceGroup)) ;
            }
        }

        private ParameterGroupsGateway ParameterGroupsGateway
        {
            get
            {
                return _parameterGroupsGateway ?? (_parameterGroupsGateway = new ParameterGroupsGateway(this));
            }
        }

        public ClassesGateway ClassesGateway
        {
            get
            {
                return _classesGateway ?? (_classesGateway = new ClassesGateway(this));
            }
        }

        /// <summary>
        /// Resolved through the source group's InstancesReferenceID. ReadInstancesData goes through
        /// SourceGroup, so by the time _sourceGroup is read here it has been reloaded if needed and
        /// its ObjectsInstancesData loaded. The private setter lets GenerateObjectsInstancesData
        /// swap in freshly fetched copies.
        /// </summary>
        public ParameterGroup InstanceGroup
        {
            get
            {
                if (_instanceParameterGroup != null)
                    return _instanceParameterGroup;

                ReadInstancesData();

                return _instanceParameterGroup = ParameterGroupsGateway.GetParameterGroup(_sourceGroup.ObjectsInstancesData.InstancesReferenceID, true, true, true) ?? throw new ArgumentNullException(nameof(_instanceParameterGroup));
            }
            private set
            {
                _instanceParameterGroup = value;
            }
        }

        /// <summary>
        /// Built against InstanceGroup on first access, which triggers loading of that group as
        /// well.
        /// </summary>
        public ReferenceGateway InstanceReferenceGateway
        {
            get
            {
                return _instanceReferenceGateway ?? (_instanceReferenceGateway = new ReferenceGateway(this, InstanceGroup));
            }
        }

        /// <summary>
        /// Looked up by the source group's key ID alone, so unlike the other link properties it
        /// does not need ObjectsInstancesData.
        /// </summary>
        public ParameterGroup HierarchyGroup
        {
            get
            {
                if (_hierarchyGroup != null)
                    return _hierarchyGroup;

                return _hierarchyGroup = ParameterGroupsGateway.GetHierarchyGroup(SourceGroup.Key.Id, false) ?? throw new ArgumentNullException(nameof(_hierarchyGroup));
            }
        }

        public ParameterGroup LinkToObjectGroup
        {
            get
            {
                if (_linkToObjectGroup != null)
                    return _linkToObjectGroup;

                ReadInstancesData();

                return _linkToObjectGroup = ParameterGroupsGateway.GetParameterGroup(_sourceGroup.ObjectsInstancesData.LinkToObjectID, true) ?? throw new ArgumentNullException(nameof(_linkToObjectGroup));
            }
        }

        public ParameterGroup LinkToHierarchyGroup
        {
            get
            {
                if (_linkToHierarchyGroup != null)
                    return _linkToHierarchyGroup;

                ReadInstancesData();

                return _linkToHierarchyGroup = ParameterGroupsGateway.GetParameterGroup(_sourceGroup.ObjectsInstancesData.LinkToHierarchyID, true) ?? throw new ArgumentNullException(nameof(_linkToHierarchyGroup));
            }
        }

        /// <summary>
        /// A LinkToInstancesMappingID of 0 means no mapping is configured. In that case null is
        /// returned and nothing is cached, so each access repeats the check; ReadInstancesData
        /// returns at once when the data is already loaded.
        /// </summary>
        public ParameterGroup LinkToInstancesMapping
        {
            get
            {
                if (_linkToInstancesMapping != null)
                    return _linkToInstancesMapping;

                ReadInstancesData();

                if (_sourceGroup.ObjectsInstancesData.LinkToInstancesMappingID == 0)
                    return null;

                return _linkToInstancesMapping = ParameterGroupsGateway.GetParameterGroup(_sourceGroup.ObjectsInstancesData.LinkToInstancesMappingID, true) ?? throw new ArgumentNullException(nameof(_linkToInstancesMapping));
            }
        }

        /// <summary>
        /// Same rule as LinkToInstancesMapping: an ID of 0 gives null and is not cached.
        /// </summary>
        public ParameterGroup LinkToAltRep
        {
            get
            {
                if (_linkToAltRep != null)
                    return _linkToAltRep;

                ReadInstancesData();

                if (_sourceGroup.ObjectsInstancesData.LinkToAltRepID == 0)
                    return null;

                return _linkToAltRep = ParameterGroupsGateway.GetParameterGroup(_sourceGroup.ObjectsInstancesData.LinkToAltRepID, true) ?? throw new ArgumentNullException(nameof(_linkToAltRep));
            }
        }

        /// <summary>
        /// Not cached; read from the loaded ObjectsInstancesData on every access.
        /// </summary>
        public int InstanceMainClassId
        {
            get
            {
                ReadInstancesData();

                return SourceGroup.ObjectsInstancesData.InstanceMainClassID;
            }
        }

        /// <summary>
        /// Returns null when the source group does not support alt-reps. Otherwise exactly one
        /// instance-group parameter must carry the expected Guid. SingleOrDefault throws on
        /// duplicates, and a missing parameter throws InvalidOperationException. A null result is
        /// not cached.
        /// </summary>
        public ParameterInfo InstancesAltRepGroupGuidParameter
        {
            get
            {
                if (_instancesAltRepGroupGuidParameter is not null)
                    return _instancesAltRepGroupGuidParameter;

                if (!SupportsAltReps(SourceGroup))
                    return null;

                return _instancesAltRepGroupGuidParameter = InstanceGroup.Parameters.SingleOrDefault(x => x.Key.Guid == InstancesAltRepGroupGuidParameterGuid) ?? throw new InvalidOperationException(nameof(InstancesAltRepGroupGuidParameter));
            }
        }

        /// <summary>
        /// Same rules as InstancesAltRepGroupGuidParameter, but the parameter is searched in the
        /// source group rather than the instance group.
        /// </summary>
        public ParameterInfo NomenclatureAltRepGroupGuidParameter
        {
            get
            {
                if (_nomenclatureAltRepGroupGuidParameter is not null)
                    return _nomenclatureAltRepGroupGuidParameter;

                if (!SupportsAltReps(SourceGroup))
                    return null;

                return _nomenclatureAltRepGroupGuidParameter = SourceGroup.Parameters.SingleOrDefault(x => x.Key.Guid == NomenclatureAltRepGroupGuidParameterGuid) ?? throw new InvalidOperationException(nameof(NomenclatureAltRepGroupGuidParameter));
            }
        }

        /// <summary>
        /// Every field derived from the old source is cleared, so the next access to any property
        /// recomputes it against the new group.
        /// </summary>
        public void ChangeSourceGroup(ParameterGroup sourceGroup)
        {
            _sourceGroup = sourceGroup;
            _instanceParameterGroup = null;
            _instanceReferenceGateway = null;
            _hierarchyGroup = null;
            _linkToObjectGroup = null;
            _linkToHierarchyGroup = null;
            _linkToInstancesMapping = null;
            _linkToAltRep = null;
            _nomenclatureAltRepGroupGuidParameter = null;
            _instancesAltRepGroupGuidParameter = null;
        }

        private void ReadInstancesData()
        {
            ReadInstancesDataCore(ParameterGroupsGateway, SourceGroup);
        }

        /// <summary>
        /// Static, so it takes its gateway explicitly. It does nothing once ObjectsInstancesData is
        /// set. A group that does not support objects-instances throws InvalidOperationException
        /// before anything is loaded. It also throws if the load still leaves the data null, so
        /// callers may read ObjectsInstancesData straight after it returns.
        /// </summary>
        private static void ReadInstancesDataCore(ParameterGroupsGateway groupsGateway, ParameterGroup sourceGroup)
        {
            if (sourceGroup.ObjectsInstancesData != null)
            {
                return;
            }

            if (!sourceGroup.SupportsObjectsInstances)
            {
                throw new System.InvalidOperationException(nameof(ReadInstancesData));
            }

            groupsGateway.LoadObjectsInstancesData(sourceGroup);

            if (sourceGroup.ObjectsInstancesData == null)
            {
                throw new ArgumentNullException(nameof(sourceGroup.ObjectsInstancesData));
            }
        }

        /// <summary>
        /// The order matters. CreateObjectsInstancesRequiredData runs first and must leave
        /// SourceGroup.ObjectsInstancesData set, because the next line inserts that record. Freshly
        /// fetched copies of the instance and source groups then receive the instance group's
        /// ObjectsInstancesData.
        /// </summary>
        public void GenerateObjectsInstancesData(int catalogFolderId)
        {
            CreateObjectsInstancesRequiredData(catalogFolderId);

            AddInstancesData(new List<ObjectsInstancesData> { SourceGroup.ObjectsInstancesData }, Database);

            var updatedInstanceGroup = ParameterGroupsGateway.GetParameterGroup(InstanceGroup.Key.Id, true);
            if (updatedInstanceGroup is null)
                throw new InvalidOperationException(nameof(updatedInstanceGroup));

            updatedInstanceGroup.ObjectsInstancesData = InstanceGroup.ObjectsInstancesData;

            var updatedSourceGroup = ParameterGroupsGateway.GetParameterGroup(SourceGroup.Key.Id, true);
            if (updatedSourceGroup is null)
                throw new InvalidOperationException(_mainTableAlias);

            updatedSourceGroup.ObjectsInstancesData = InstanceGroup.ObjectsInstancesData;

            // The tree is built only when the source group's table already exists.
            // CreateInstancesObjectsTree runs between two SetReferenceActivityStatus calls with
            // true and then false. InstanceGroup is fetched again after each call, so later code
            // works with the group as stored after that change.
            if (SelroLia.DOCs.Database.Caches.TableExistCache.Instance.CheckTableExists(Database, SourceGroup.TableName))
            {
                ParameterGroupsGateway.SetReferenceActivityStatus(InstanceGroup, null, true, true);

                InstanceGroup = ParameterGroupsGateway.GetParameterGroup(InstanceGroup.Key.Id, true);

                CreateInstancesObjectsTree();

                ParameterGroupsGateway.SetReferenceActivityStatus(InstanceGroup, null, false, true);

                InstanceGroup = ParameterGroupsGateway.GetParameterGroup(InstanceGroup.Key.Id, true);
            }
        }

        /// <summary>
        /// A null or empty input does nothing. Otherwise SplitBySegments with MaxRowsPerInsert
        /// divides the input, and each segment becomes one multi-row insert. Each of the seven
        /// columns is filled with one value per record, in the segment's order, so the values at a
        /// given position form one row.
        /// </summary>
        internal static void AddInstancesData(IEnumerable<ObjectsInstancesData> instancesData, Database.DatabaseGateway database)
        {
            if (instancesData.IsNullOrEmpty())
            {
                return;
            }

            foreach (var instances in instancesData.SplitBySegments(database.Features.MaxRowsPerInsert))
            {
                var queryBuilder = SelroLia.DOCs.Database.ChangingData.InsertQueryBuilder.Create<SystemTables>(SystemTables.ObjectsInstances, database);

                // The row count passed here is the segment size, matching the number of values
                // supplied for each column below.
                queryBuilder.UseMultipleOptions(instances.Count);

                queryBuilder
                    .SetFieldValues<Fields.ObjectsInstances>(Fields.ObjectsInstances.MasterReferenceID, instances.Select(x => (object)x.MasterReferenceID));
                queryBuilder
                    .SetFieldValues<Fields.ObjectsInstances>(Fields.ObjectsInstances.InstancesReferenceID, instances.Select(x => (object)x.InstancesReferenceID));
                queryBuilder
                    .SetFieldValues<Fields.ObjectsInstances>(Fields.ObjectsInstances.LinkToObjectID, instances.Select(x => (object)x.LinkToObjectID));
                queryBuilder
                    .SetFieldValues<Fields.ObjectsInstances>(Fields.ObjectsInstances.LinkToHierarchyID, instances.Select(x => (object)x.LinkToHierarchyID));
                queryBuilder
                    .SetFieldValues<Fields.ObjectsInstances>(Fields.ObjectsInstances.InstanceMainClassID, instances.Select(x => (object)x.InstanceMainClassID));
                queryBuilder
                    .SetFieldValues<Fields.ObjectsInstances>(Fields.ObjectsInstances.LinkToInstancesMappingID, instances.Select(x => (object)x.LinkToInstancesMappingID));
                queryBuilder
                    .SetFieldValues<Fields.ObjectsInstances>(Fields.ObjectsInstances.LinkToAltRepID, instances.Select(x => (object)x.LinkToAltRepID));

                queryBuilder.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Upserts keyed by MasterReferenceID. One select collects which of the input's
        /// MasterReferenceIDs already exist in ObjectsInstances. Known IDs are updated and the rest
        /// are inserted through AddInstancesData. For example, with inputs for IDs 5 and 7 and only
        /// 5 stored, 7 is inserted and 5 is updated. Two new items with the same ID would both go
        /// to the insert list.
        /// </summary>
        internal static void UpdateInstancesData(IEnumerable<ObjectsInstancesData> instancesData, Database.DatabaseGateway database)
        {
            if (instancesData.IsNullOrEmpty())
            {
                return;
            }

            var existedReferences = SelroLia.DOCs.Database.QueryReadExtensions.Get<HashSet<int>>(
                FluentApiWithOneOfTerm.WithOneOfTerm(SelectQueryBuilder.Create<SystemTables>(SystemTables.ObjectsInstances, database).AddField(Fields.ObjectsInstances.MasterReferenceID), Fields.ObjectsInstances.MasterReferenceID, instancesData.Select(x => x.MasterReferenceID), LogicalOperatorType.And),
                true
                );

            var instancesToInsert = new List<ObjectsInstancesData>();
            var instancesToUpdate = new List<ObjectsInstancesData>();
            foreach (var instancesDataItem in instancesData)
            {
                if (existedReferences.Contains(instancesDataItem.MasterReferenceID))
                {
                    instancesToUpdate.Add(instancesDataItem);
                }
                else
                {
                    instancesToInsert.Add(instancesDataItem);
                }
            }

            // Inserts run before any updates, and still run when there is nothing to update.
            AddInstancesData(instancesToInsert, database);

            // The target table gets a database-specific alias from Naming, while the multi-row
            // data source is aliased "u_objectInstances".
            const string dataTableAlias = "objectInstances";
            const string updateFromTableAlias = "u_" + dataTableAlias;

            if (instancesToUpdate.Count == 0)
            {
                return;
            }

            foreach (var instances in instancesToUpdate.SplitBySegments(database.Features.MaxRowsPerInsert))
            {
                var queryBuilder = SelroLia.DOCs.Database.ChangingData.UpdateQueryBuilder.Create<SystemTables>(SystemTables.ObjectsInstances, database);

                queryBuilder.UseMultipleOptions(instances.Count);

                queryBuilder.TableAlias = database.Naming.GetAlias(dataTableAlias);
                queryBuilder.MultipleOptions.DataTableAlias = updateFromTableAlias;

                // MasterReferenceID is the join key between the data rows and the table. It is
                // also set as a value column below so that every data row carries its own key.
                queryBuilder.MultipleOptions.AddUpdateOnField<Fields.ObjectsInstances>(Fields.ObjectsInstances.MasterReferenceID);

                queryBuilder
                    .SetFieldValues<Fields.ObjectsInstances>(Fields.ObjectsInstances.MasterReferenceID, instances.Select(x => (object)x.MasterReferenceID));
                queryBuilder
                    .SetFieldValues<Fields.ObjectsInstances>(Fields.ObjectsInstances.InstancesReferenceID, instances.Select(x => (object)x.InstancesReferenceID));
                queryBuilder
                    .SetFieldValues<Fields.ObjectsInstances>(Fields.ObjectsInstances.LinkToObjectID, instances.Select(x => (object)x.LinkToObjectID));
                queryBuilder
                    .SetFieldValues<Fields.ObjectsInstances>(Fields.ObjectsInstances.LinkToHierarchyID, instances.Select(x => (object)x.LinkToHierarchyID));
                queryBuilder
                    .SetFieldValues<Fields.ObjectsInstances>(Fields.ObjectsInstances.InstanceMainClassID, instances.Select(x => (object)x.InstanceMainClassID));
                queryBuilder
                    .SetFieldValues<Fields.ObjectsInstances>(Fields.ObjectsInstances.LinkToInstancesMappingID, instances.Select(x => (object)x.LinkToInstancesMappingID));
                queryBuilder
                    .SetFieldValues<Fields.ObjectsInstances>(Fields.ObjectsInstances.LinkToAltRepID, instances.Select(x => (object)x.LinkToAltRepID));

                queryBuilder.ExecuteNonQuery();
            }
        }
    }
}
