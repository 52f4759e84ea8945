/*
 * Builds database queries and holds private data types for the instances gateway.
 * GenerateInstanceSequenceNumberQuery assembles an UPDATE whose recursive CTE starts at the root
 * instances (ParentId 0), walks down the tree and writes a dotted sequence number into each row. A
 * SQL Server branch joins a derived row-number table and updates through a CTE link term, while
 * the other branch updates from the CTE with a WHERE term. Two helpers add a hierarchy-link join
 * to a linked-objects query and build a correlated hierarchy subquery. The nested classes are
 * plain data holders for source-object trees, linked instances, loading options and
 * standalone-creation data.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.DatabaseObjects.Import;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    public partial class InstancesGateway : Gateway
    {
        /// <summary>
        /// Holds the seven generated-GUID entity kinds in a fixed order: main group and main class
        /// first, then the default parameter, then the four link kinds.
        /// </summary>
        private static readonly List<InstancesGeneratedGuidEntityType> _generatedGuidEntitiesOrderList =
            new List<InstancesGeneratedGuidEntityType>()
            {
                InstancesGeneratedGuidEntityType.MainGroup,
                InstancesGeneratedGuidEntityType.MainClass,
                InstancesGeneratedGuidEntityType.DefaultParameter,
                InstancesGeneratedGuidEntityType.LinkToObject,
                InstancesGeneratedGuidEntityType.LinkToHierarchy,
                InstancesGeneratedGuidEntityType.LinkToInstancesMapping,
                InstancesGeneratedGuidEntityType.LinkToAltRep,
            };

        /// <summary>
        /// Guid cannot be const, so this fixed parameter identifier is a static readonly field.
        /// </summary>
        public static readonly Guid InstancesAltRepGroupGuidParameterGuid =
            new Guid("279F2400-D73D-4233-A79E-21234C00C9EC");

        /// <summary>
        /// Identifier of the nomenclature AltRepGroupGuid parameter, the counterpart of the
        /// instances identifier above.
        /// </summary>
        public static readonly Guid NomenclatureAltRepGroupGuidParameterGuid =
            new Guid("08ff204b-232a-463d-bdd0-32e189171e29");

        /// <summary>
        /// Returns an UPDATE builder whose RecursiveQuery is a CTE. The anchor numbers the root
        /// rows, and the recursive member appends each child's number to its parent's value. The
        /// update then copies the CTE value into SequenceNumber for the row with the matching
        /// ObjectId. Example: roots get "1" and "2", and a child of root "1" whose row number is 2
        /// gets "1." followed by 20, giving "1.20".
        /// </summary>
        internal static UpdateQueryBuilder GenerateInstanceSequenceNumberQuery(
            DatabaseGateway database,
            ParameterGroup instancesGroup)
        {
            var naming = database.Naming;
            var functions = database.SystemFunctions;
            // The same name serves as the CTE name and as its alias, so every CTE column is
            // qualified with it.
            var cteAlias = naming.GetTableName(_recursiveCTEName, true);
            var mainTableAlias = AliasBuilder.BuildForGroup(instancesGroup);
            var objectIdFieldName = naming.GetFieldName(mainTableAlias, SystemFields.ObjectId);
            // The CTE's sequence column: the recursive member reads it as the parent's value, and
            // the update writes it to SequenceNumber.
            var cteSequenceFieldName = naming.GetFieldName(cteAlias, _newSequenceFieldName);

            // Each child row number is multiplied by this constant before it is appended after the
            // dot.
            const int dataVersionCountInOneMinute = 10;

            SelectQueryBuilder mainQuery;
            string sequenceFieldExpression;
            // The parent's sequence followed by '.', a prefix shared by both server branches.
            var dotExpression = functions.Concat(cteSequenceFieldName, "'.'");
            // Anchor member: root rows only, each given a row number over ObjectId cast to string.
            // The field order ObjectId, ParentId, sequence must match the CTE column list declared
            // below.
            var sequenceFirstPart = SelectQueryBuilder.Create(instancesGroup, mainTableAlias, database)
                    .AddField(mainTableAlias, SystemFields.ObjectId)
                    .AddField(mainTableAlias, SystemFields.ParentId)
                    .AddValueField(functions
                        .CastToString(database.SystemFunctions.RowNumber(objectIdFieldName)),
                        _newSequenceFieldName)
                    .WithTerm(SystemFields.ParentId, OperationType.Equal, 0);

            // Recursive member; its sequence field is added after the branch because the
            // expression differs per server.
            var recursivePart = SelectQueryBuilder.Create(instancesGroup, mainTableAlias, database)
                    .AddField(mainTableAlias, SystemFields.ObjectId)
                    .AddField(mainTableAlias, SystemFields.ParentId);

            // Joins each row to its parent row already in the CTE. The literal "Ref_s_ObjectID"
            // must equal the CTE column name declared below.
            recursivePart.AddTemporaryTableJoin(cteAlias, cteAlias, JoinType.Inner).On
                .AddTerm(cteAlias, "Ref_s_ObjectID", OperationType.Equal, mainTableAlias, SystemFields.ParentId);

            var updateQuery = UpdateQueryBuilder.Create(instancesGroup, database);

            updateQuery.SetFieldValue(SystemFields.SequenceNumber, cteSequenceFieldName);

            // Matches CTE rows to the updated table's rows by ObjectId; it becomes the link term
            // on SQL Server and the WHERE term elsewhere.
            var baseTerm = new Term(
                naming.GetFieldName(cteAlias, "Ref_s_ObjectID"),
                OperationType.Equal,
                naming.GetFieldName(updateQuery.TableName, SystemFields.ObjectId));

            if (database.DatabaseServer == DatabaseServerType.SqlServer)
            {
                var innerAlias = _innerAliasPart + mainTableAlias;
                var linkToCteTermName = "LinkToCTE";

                // On SQL Server the anchor is wrapped as a derived table under
                // _recursiveMainPartQueryAlias, and its three columns are selected by name.
                mainQuery = SelectQueryBuilder.Create(sequenceFirstPart, _recursiveMainPartQueryAlias, database)
                    .AddField(_recursiveMainPartQueryAlias, SystemFields.ObjectId)
                    .AddField(_recursiveMainPartQueryAlias, SystemFields.ParentId)
                    .AddField(_recursiveMainPartQueryAlias, _newSequenceFieldName);

                // A derived table over the whole group that gives each ObjectId a row number
                // computed from ObjectId and ParentId. It is joined on ObjectId, so the recursive
                // member reads that number instead of calling RowNumber itself.
                var sequenceSecondPart = SelectQueryBuilder.Create(instancesGroup, innerAlias, database)
                    .AddField(innerAlias, SystemFields.ObjectId)
                    .AddValueField(functions
                            .RowNumber(naming.GetFieldName(innerAlias, SystemFields.ObjectId), naming.GetFieldName(innerAlias, SystemFields.ParentId)),
                        _newSequenceFieldName);

                recursivePart.AddJoinQuery(sequenceSecondPart, innerAlias, JoinType.Inner).On
                    .AddTerm(innerAlias, SystemFields.ObjectId, OperationType.Equal, mainTableAlias, SystemFields.ObjectId);

                // The parent prefix concatenated with the inner row-number expression multiplied
                // by the constant.
                sequenceFieldExpression = functions.Concat(
                    dotExpression,
                    $"{functions.CastToString(naming.GetFieldName(innerAlias, _newSequenceFieldName))} * {dataVersionCountInOneMinute}");

                // The update reads from the CTE through UpdateFromCte, and baseTerm is wrapped in
                // a TermBlock named LinkToCTE as the link condition.
                updateQuery.UpdateModel = UpdateQueryBuilderModels.UpdateFromCte;
                var linkTerm = new TermBlock(updateQuery, linkToCteTermName, "", null) {
                    baseTerm
                };

                updateQuery.LinkToCteTerm = linkTerm;
            }
            else
            {
                // On other servers the anchor is used directly. RowNumber over ObjectId and
                // ParentId is computed inside the recursive member, and the product is
                // parenthesised and cast to string before concatenation.
                mainQuery = sequenceFirstPart;
                sequenceFieldExpression = functions.CastToString(
                    functions.Concat(dotExpression,
                        "(" + functions.CastToString($"{dataVersionCountInOneMinute} * {functions.RowNumber(objectIdFieldName, naming.GetFieldName(mainTableAlias, SystemFields.ParentId))})")));

                // The CTE is named as the update's FROM table, and baseTerm filters the rows in
                // WHERE.
                updateQuery.FromTable = cteAlias;
                updateQuery.FromTableAlias = cteAlias;
                updateQuery.Where.Add(baseTerm);
            }

            // Added third, after ObjectId and ParentId, so the recursive member's columns line up
            // with the anchor's and with the CTE column list.
            recursivePart.AddValueField(sequenceFieldExpression, _newSequenceFieldName);

            var cteQueryDefinition = new CTEQueryBuilder(cteAlias, updateQuery);

            // The CTE column list maps by position onto each member's three fields.
            cteQueryDefinition
                .AddField("Ref_s_ObjectID")
                .AddField("Ref_s_ParentID")
                .AddField(_newSequenceFieldName);

            // The anchor is added before the recursive member, which reads the rows the anchor
            // produced.
            cteQueryDefinition.RecursiveUnion.AddSelectQuery(mainQuery, true);
            cteQueryDefinition.RecursiveUnion.AddSelectQuery(recursivePart, true);

            // The CTE is attached to the same updateQuery that was passed to the CTEQueryBuilder
            // constructor.
            updateQuery.RecursiveQuery = cteQueryDefinition;
            return updateQuery;
        }

        /// <summary>
        /// Adds a left outer join of LinkToHierarchyGroup, so linked objects without a hierarchy
        /// link stay in the result. The link-to-many side uses SlaveID when the main group is
        /// master and MasterID otherwise. The hierarchy side uses MasterID when the instances group
        /// is master and SlaveID otherwise. Example: with both flags true, the join is
        /// linkToMany.SlaveID = hierarchyLink.MasterID.
        /// </summary>
        private void AddHierarchyLinkIdTermsToGetInstancesDataQuery(
            bool instancesGroupIsMaster,
            string linkToManyQueryAlias,
            SelectQueryBuilder linkedObjectsQuery,
            bool mainGroupIsMaster)
        {
            linkedObjectsQuery
                .AddJoin(LinkToHierarchyGroup, _linkInstancesToHierarchyAlias, JoinType.LeftOuter)
                .On
                .AddTerm(linkToManyQueryAlias,
                    mainGroupIsMaster ? LinkSystemFields.SlaveID : LinkSystemFields.MasterID,
                    OperationType.Equal,
                    _linkInstancesToHierarchyAlias,
                    instancesGroupIsMaster ? LinkSystemFields.MasterID : LinkSystemFields.SlaveID);
        }

        /// <summary>
        /// Builds a subquery on HierarchyGroup that selects only the constant 1, so a caller can
        /// only test whether a matching row exists. Rows must not be marked for hierarchy-link
        /// deletion and must match the outer _mainTableAlias by ObjectId. The StructureTypeId
        /// filter is added only when recursiveHierarchyByProductsAndParts is true; otherwise
        /// structureTypeId is ignored.
        /// </summary>
        private SelectQueryBuilder BuildRecursiveQuery(
            bool recursiveHierarchyByProductsAndParts,
            int structureTypeId,
            string innerHierarchyAlias = null)
        {
            // With no alias given, the group's default alias from AliasBuilder is used; callers
            // can pass another one.
            if (innerHierarchyAlias == null)
                innerHierarchyAlias = AliasBuilder.BuildForGroup(HierarchyGroup);

            return SelectQueryBuilder
                .Create(HierarchyGroup, innerHierarchyAlias, Database)
                .AddValueField(1, string.Empty)
                .WithTerm(innerHierarchyAlias, SystemFields.MarkHierarchyLinkForDelete, OperationType.Equal, 0)
                .WithTerm(innerHierarchyAlias, SystemFields.ObjectId, OperationType.Equal, _mainTableAlias, SystemFields.ObjectId)
                .WithTermIf(recursiveHierarchyByProductsAndParts,
                    SystemFields.StructureTypeId,
                    OperationType.Equal,
                    structureTypeId);
        }

        #region GetInstancesData
        /// <summary>
        /// Input for creating one instance: the source object, its parent instance id (0 by
        /// default) and mapping details. SourceStructureInstancesIds stays null until assigned, and
        /// InstanceAltRepGroupGuid starts empty.
        /// </summary>
        private class InstanceCreationData
        {
            public Guid InstanceAltRepGroupGuid { get; set; } = Guid.Empty;

            public InstanceCreationData(SourceObjectData sourceObjectData, int parentInstanceId = 0)
            {
                SourceObjectData = sourceObjectData;
                ParentInstanceId = parentInstanceId;
            }

            public SourceObjectData SourceObjectData { get; set; }

            public int ParentInstanceId { get; set; }

            public HashSet<int> SourceStructureInstancesIds { get; set; }
            public InstancesMappingType InstanceMappingType { get; set; }
        }

        /// <summary>
        /// Node of a source-object tree, with child nodes in ChildrenData and linked instances in
        /// LinkedInstancesDatas.
        /// </summary>
        private class SourceObjectData
        {
            /// <summary>
            /// Leaves both lists null.
            /// </summary>
            public SourceObjectData()
            {
            }

            /// <summary>
            /// Starts ChildrenData as an empty list but leaves LinkedInstancesDatas null.
            /// </summary>
            public SourceObjectData(int objectId, string name, bool hasChildren, int structureTypeId)
            {
                ObjectID = objectId;
                Name = name;
                HasChildren = hasChildren;
                ChildrenData = new List<SourceObjectData>();
                StructureTypeId = structureTypeId;
            }

            /// <summary>
            /// Deep copy: every property is copied, and both lists are rebuilt item by item,
            /// children recursively. A list that is null or empty in the source stays null in the
            /// copy.
            /// </summary>
            public SourceObjectData(SourceObjectData other)
            {
                ObjectID = other.ObjectID;
                HierarchyLinkID = other.HierarchyLinkID;
                Name = other.Name;
                HasChildren = other.HasChildren;
                if (!other.LinkedInstancesDatas.IsNullOrEmpty())
                {
                    LinkedInstancesDatas = new List<LinkedInstanceObjectData>();
                    other.LinkedInstancesDatas.ForEach(x => LinkedInstancesDatas.Add(new LinkedInstanceObjectData(x)));
                }
                if (!other.ChildrenData.IsNullOrEmpty())
                {
                    ChildrenData = new List<SourceObjectData>();
                    other.ChildrenData.ForEach(x => ChildrenData.Add(new SourceObjectData(x)));
                }
                StructureTypeId = other.StructureTypeId;
                IsAdded = other.IsAdded;
                InstanceGroupGuid = other.InstanceGroupGuid;
                ParentId = other.ParentId;
                IsStandaloneProduct = other.IsStandaloneProduct;
                AltRepGroupGuid = other.AltRepGroupGuid;
            }

            public int ObjectID { get; set; }

            public int HierarchyLinkID { get; set; }

            public string Name { get; set; }

            public bool HasChildren { get; set; }

            public List<LinkedInstanceObjectData> LinkedInstancesDatas { get; set; }

            public List<SourceObjectData> ChildrenData { get; set; }

            public int StructureTypeId { get; set; }

            public bool IsAdded { get; set; }

            public Guid InstanceGroupGuid { get; set; }

            public int ParentId { get; set; }

            public bool IsStandaloneProduct { get; set; }

            public Guid AltRepGroupGuid { get; set; }
        }

        private class LinkedInstanceObjectData
        {
            /// <summary>
            /// Copies all five properties, including InstanceGroupGuid.
            /// </summary>
            public LinkedInstanceObjectData(LinkedInstanceObjectData other)
            {
                ObjectId = other.ObjectId;
                StructureTypeId = other.StructureTypeId;
                HierarchyLinkId = other.HierarchyLinkId;
                InstanceGroupGuid = other.InstanceGroupGuid;
                ParentID = other.ParentID;
            }

            /// <summary>
            /// InstanceGroupGuid is not set here and stays Guid.Empty; hierarchyLinkId and parentId
            /// default to 0.
            /// </summary>
            public LinkedInstanceObjectData(int objectId, int structureTypeId, int hierarchyLinkId = 0, int parentId = 0)
            {
                ObjectId = objectId;
                StructureTypeId = structureTypeId;
                HierarchyLinkId = hierarchyLinkId;
                ParentID = parentId;
            }

            public int ObjectId { get; set; }
            public int StructureTypeId { get; set; }
            public int HierarchyLinkId { get; set; }
            public Guid InstanceGroupGuid { get; set; }
            public int ParentID { get; set; }
        }

        /// <summary>
        /// Options for loading source objects: HasChildren, the main parameter and the
        /// structure-types column are on by default, and the other loads are off. ImportContext and
        /// LoadLinkedInstancesContext are null unless set.
        /// </summary>
        private class LoadSourceObjectDataContext
        {
            public bool LoadLinkedInstances { get; set; } = false;
            public bool LoadHasChildren { get; set; } = true;
            public bool LoadMainParameter { get; set; } = true;
            public bool LoadIsAddedState { get; set; } = false;
            public bool StructureTypesColumnExists { get; set; } = true;
            public bool LoadErrorStateObjects { get; set; } = false;
            public ImportContext ImportContext { get; set; } = null;
            public bool LoadIsStandaloneField { get; set; } = false;
            public LoadLinkedInstancesContext LoadLinkedInstancesContext { get; set; } = null;
        }

        /// <summary>
        /// Options for loading linked instances: StructureTypeId is 0 by default, and every extra
        /// field load is off.
        /// </summary>
        private class LoadLinkedInstancesContext
        {
            public int StructureTypeId { get; set; } = 0;
            public bool LoadInstanceLinkedHierarchy { get; set; } = false;
            public bool LoadInstancesGroupGuid { get; set; } = false;
            public bool LoadParentId { get; set; } = false;
        }

        #endregion

        #region StandaloneInstanceCreationData

        /// <summary>
        /// Node of a standalone-creation tree; ChildStructuresData starts as an empty list.
        /// </summary>
        private class StandaloneInstanceObjectCreationData
        {
            public int StructureTypeId { get; set; }

            public List<StandaloneInstanceObjectCreationData> ChildStructuresData { get; set; } = new List<StandaloneInstanceObjectCreationData>();

            public ReferenceDataObject ExistingObject { get; set; } = null;

            /// <summary>
            /// Falls back to 0 when ExistingObject is null.
            /// </summary>
            public int ObjectId => ExistingObject?.Key.Id ?? 0;

            public bool HasChildren { get; set; } = false;
        }

        /// <summary>
        /// The values start at 1, so default(CheckInResultOperationType) is 0 and matches neither
        /// member.
        /// </summary>
        private enum CheckInResultOperationType
        {
            Delete = 1,
            AddInRoot = 2
        }

        #endregion
    }
}
