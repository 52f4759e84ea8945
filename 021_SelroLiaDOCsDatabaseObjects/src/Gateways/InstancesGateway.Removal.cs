/*
 * Removes and rebuilds object instances when source objects are deleted, moved to the bin or
 * added. RemoveInstanceData gathers the instances linked to deleted objects and runs
 * BuildGetInstancesToDeleteByChildrenQuery to turn them into instance IDs. It deletes those
 * through ReferenceObjectsWriter, then calls CheckInstancesWithoutParent so the surviving children
 * of deleted objects get new parent root instance records. ProcessMoveObjectsToBin and
 * CheckAddedObjectsInstances both read object rows from a query and pass the resulting
 * SourceObjectData lists to CreateInstancesForRootObjects. CheckAddedObjectsInstances also deletes
 * the instances its query marks for deletion.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Select.Fields;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	public partial class InstancesGateway : Gateway
	{
		/// <summary>
		/// Builds a query returning one ID per candidate instance from a CTE of the given IDs, plus
		/// their alternate representations when supported. The returned ID is either the instance
		/// itself or its parent, as chosen by the CASE field at the end.
		/// </summary>
		private SelectQueryBuilder BuildGetInstancesToDeleteByChildrenQuery(HashSet<int> objectsToCheck, bool forObjects = false)
		{
			string instanceAlias = Alias(InstanceGroup);
			string innerInstanceAlias = _innerAliasPart + instanceAlias;
			string linkAlias = Alias(LinkToObjectGroup);
			string sourceAlias = Alias(SourceGroup);
			string allObjectsTable = Table("AllObjectsIds", true);
			// With forObjects the joins are left outer, so an instance with no parent row or no
			// link still reaches the result.
			JoinType joinType = forObjects ? JoinType.LeftOuter : JoinType.Inner;
			SelectQueryBuilder selectQueryBuilder = SelectQueryBuilder.Create(InstanceGroup, instanceAlias, Database);
			Union recursiveUnion = selectQueryBuilder.CreateRecursiveQuery(allObjectsTable).AddField(_objectIdAlias).RecursiveUnion;
			// Turning off ALL makes this a plain UNION, so an ID found by both the start query and
			// the alternate-representation query appears once.
			recursiveUnion.All = false;
			SelectQueryBuilder startQuery = SelectQueryBuilder.Create(InstanceGroup, Database)
				.AddField(SystemFields.ObjectID)
				.WithOneOfTerm(SystemFields.ObjectID, (IEnumerable<int>)objectsToCheck);
			recursiveUnion.AddSelectQuery(startQuery, true);
			if (SupportsAltReps(SourceGroup))
			{
				// Selects the non-empty alternate-representation group GUIDs of the checked
				// instances; with forObjects only instances whose group GUID equals their own GUID
				// count. The outer query then adds every instance in those groups.
				SelectQueryBuilder altRepGroupsQuery = SelectQueryBuilder.Create(InstanceGroup, innerInstanceAlias, Database)
					.AddField(innerInstanceAlias, InstancesAltRepGroupGuidParameter)
					.WithTerm(innerInstanceAlias, InstancesAltRepGroupGuidParameter, OperationType.NotEqual, Database.Escape(Guid.Empty))
					.WithTermIf(forObjects, Field(innerInstanceAlias, InstancesAltRepGroupGuidParameter), OperationType.Equal, Field(innerInstanceAlias, SystemFields.ObjectGuid))
					.WithOneOfTerm(innerInstanceAlias, SystemFields.ObjectID, (IEnumerable<int>)objectsToCheck);
				SelectQueryBuilder altRepsQuery = SelectQueryBuilder.Create(InstanceGroup, instanceAlias, Database)
					.AddField(instanceAlias, SystemFields.ObjectID)
					.WithOneOfTerm(Field(instanceAlias, InstancesAltRepGroupGuidParameter), altRepGroupsQuery);
				recursiveUnion.AddSelectQuery(altRepsQuery, true);
			}
			// The distinct ID set from the CTE is reused both as the main filter and inside the
			// NOT EXISTS below.
			SelectQueryBuilder queryFromRecursiveJoin = SelectQueryBuilder.Create(allObjectsTable, allObjectsTable, Database).Distinct(true).AddField(allObjectsTable, _objectIdAlias);
			selectQueryBuilder.WithOneOfTerm(instanceAlias, SystemFields.ObjectID, (Query)queryFromRecursiveJoin);
			selectQueryBuilder.AddJoin(InstanceGroup, innerInstanceAlias, joinType).On.AddTerm(innerInstanceAlias, SystemFields.ObjectID, OperationType.Equal, instanceAlias, SystemFields.ParentID);
			// The link join conditions go into this OR block; with forObjects an IS NULL term is
			// added so instances without a linked object also match.
			TermBlock linkTermBlock = ((QueryBuilder)selectQueryBuilder).Where.AddBlock(LogicalOperatorType.Or, string.Empty, string.Empty);
			LinkSystemFields linkField = AddJoinToInstanceLink(LinkToObjectGroup, linkAlias, InstanceGroup, selectQueryBuilder, innerInstanceAlias, joinType, true, linkTermBlock).Item2;
			if (forObjects)
			{
				linkTermBlock.AddTerm(linkAlias, linkField, OperationType.Is, Database.ValuesManager.NullValueString);
			}
			selectQueryBuilder.AddJoin(SourceGroup, sourceAlias, joinType).On.AddTerm(sourceAlias, SystemFields.ObjectID, OperationType.Equal, linkAlias, linkField);
			// Correlated to the parent instance: finds a child of that parent that is not itself
			// in the candidate set.
			SelectQueryBuilder notExistsChildrenQuery = SelectQueryBuilder.Create(InstanceGroup, "NotExistsChildrenQuery", Database)
				.AddValueField(1, string.Empty, true)
				.WithTerm(innerInstanceAlias, SystemFields.ObjectID, OperationType.Equal, "NotExistsChildrenQuery", SystemFields.ParentID);
			notExistsChildrenQuery.WithNotOneOfTerm("NotExistsChildrenQuery", SystemFields.ObjectID, (QueryBuilder)queryFromRecursiveJoin);
			// When the parent has ParentID 0, its source has ObjectClassTypeID 0 and no child
			// outside the set exists, the parent ID is returned instead of the instance ID.
			// Example: instances 10 and 11 are the only children of 5, which sits at ParentID 0,
			// so both rows yield 5.
			CaseField caseField = CaseFieldBuilder.BuildTemplate(selectQueryBuilder, string.Empty);
			((FieldCondition)caseField.WhenConditions(new TermBlock(selectQueryBuilder, LogicalOperatorType.And, string.Empty, string.Empty)
			{
				new Term(Field(innerInstanceAlias, SystemFields.ParentID), OperationType.Equal, 0),
				new Term(Field(sourceAlias, SystemFields.ObjectClassTypeID), OperationType.Equal, 0),
				new OneOfTerm(notExistsChildrenQuery)
				{
					Not = true,
					ExistsInSelect = true
				}
			})).Then(Field(instanceAlias, SystemFields.ParentID), escapeThenValue: false)
				.Else(Field(instanceAlias, SystemFields.ObjectID), escapeElseValue: false);
			selectQueryBuilder.AddCaseField(caseField);
			return selectQueryBuilder;
		}

		/// <summary>
		/// Reads the children of the given objects that have no other live parent outside this set
		/// and that report children, then passes them to CreateInstancesForRootObjects. It does
		/// nothing when the source group has no instances.
		/// </summary>
		public void ProcessMoveObjectsToBin(IReadOnlyList<int> sourceObjectsIds)
		{
			if (!SourceGroup.SupportsObjectsInstances)
			{
				return;
			}
			bool supportsStructureTypes = HierarchyGroup.SupportsStructureTypes;
			LoadSourceObjectDataContext loadSourceObjectDataContext = new LoadSourceObjectDataContext();
			SelectQueryBuilder selectQueryBuilder = CreateCommonLoadQuery(loadSourceObjectDataContext, true).AddFieldIf(supportsStructureTypes, _parentHierarchyTableAlias, SystemFields.StructureType, _structureTypeIdAlias);
			TermBlock termBlock = AddHasChildrenCaseField(selectQueryBuilder);
			// The inner join on ParentID in sourceObjectsIds limits the load to direct children of
			// the objects being moved.
			Join join = selectQueryBuilder.AddJoin(HierarchyGroup, _parentHierarchyTableAlias, JoinType.Inner);
			join.On.AddOneOfTerm(_parentHierarchyTableAlias, SystemFields.ParentID, (IEnumerable<int>)sourceObjectsIds);
			join.On.AddTerm(_parentHierarchyTableAlias, SystemFields.ObjectID, OperationType.Equal, _mainTableAlias, SystemFields.ObjectID);
			string alias = _innerAliasPart + AliasBuilder.BuildForGroup(HierarchyGroup);
			// A NOT EXISTS on a hierarchy row for the same object that is not deleted, has the
			// same structure type when supported, and has a parent outside the moved set. Objects
			// still reachable elsewhere are excluded.
			SelectQueryBuilder query = SelectQueryBuilder.Create(HierarchyGroup, alias, Database)
				.AddValueField(1, string.Empty, false)
				.WithTerm(_parentHierarchyTableAlias, SystemFields.ObjectID, OperationType.Equal, alias, SystemFields.ObjectID)
				.WithTerm(alias, SystemFields.Deleted, OperationType.Equal, 0)
				.WithTermIf(supportsStructureTypes, ((DatabaseEntityNameCreator)selectQueryBuilder).Field(_parentHierarchyTableAlias, SystemFields.StructureType), OperationType.Equal, ((DatabaseEntityNameCreator)selectQueryBuilder).Field(alias, SystemFields.StructureType))
				.WithNotOneOfTerm(alias, SystemFields.ParentID, (IEnumerable<int>)sourceObjectsIds);
			((QueryBuilder)selectQueryBuilder).Where.AddOneOfNotExistsTerm(query);
			if (supportsStructureTypes)
			{
				// With structure types, children are counted only within the same structure type
				// as the hierarchy row.
				termBlock.AddTerm(_hasChildrenQueryAlias, SystemFields.StructureType, OperationType.Equal, _parentHierarchyTableAlias, SystemFields.StructureType);
				selectQueryBuilder.AddField(_parentHierarchyTableAlias, SystemFields.StructureType);
			}
			// Wraps the load query so the computed has-children alias can be filtered on; only
			// rows equal to 1 are kept.
			SelectQueryBuilder resultQuery = SelectQueryBuilder.Create(selectQueryBuilder, _resultTableAlias, Database);
			resultQuery.AddField(_objectIdAlias).AddField(_objectNameAlias).AddFieldIf(supportsStructureTypes, _structureTypeIdAlias).AddField(_hasChildrenAlias).WithTerm(_hasChildrenAlias, OperationType.Equal, 1);
			List<SourceObjectData> rootObjects = new List<SourceObjectData>();
			using (Database.CreateSession())
			{
				using DbDataReader dbDataReader = resultQuery.ExecuteReader();
				while (dbDataReader.Read())
				{
					// Columns are read in the order added to resultQuery; the structure type
					// column exists only when supported, so the index shifts accordingly.
					int index = 0;
					SourceObjectData item = new SourceObjectData
					{
						ObjectID = dbDataReader.GetInt32(index++),
						Name = dbDataReader.GetString(index++),
						StructureTypeId = (supportsStructureTypes ? dbDataReader.GetInt32(index++) : 0),
						HasChildren = (dbDataReader.GetInt32NullableAsZero(index++) > 0),
						ChildrenData = new List<SourceObjectData>()
					};
					rootObjects.Add(item);
				}
			}
			CreateInstancesForRootObjects(rootObjects);
		}

		/// <summary>
		/// Does nothing for a null or empty list or when the source group has no instances.
		/// Otherwise it deletes the linked instances and then re-roots the children left behind.
		/// </summary>
		public void RemoveInstanceData(IReadOnlyList<int> sourceObjectsIds)
		{
			if (!SourceGroup.SupportsObjectsInstances || sourceObjectsIds.IsNullOrEmpty())
			{
				return;
			}
			// Flattens the per-object lists of linked instances into one set of instance IDs, so
			// an instance linked twice is checked once.
			HashSet<int> linkedInstancesIds = GetLinkedInstances(sourceObjectsIds, new LoadLinkedInstancesContext(), false).SelectMany((KeyValuePair<int, List<LinkedInstanceObjectData>> obj) => from instance in obj.Value
				select instance.ObjectId).ToHashSet();
			if (linkedInstancesIds.Count > 0)
			{
				// The result is read into a HashSet, so several instances mapping to the same
				// parent produce one deletion key.
				IEnumerable<ObjectKey> objectKeys = (from resultId in BuildGetInstancesToDeleteByChildrenQuery(linkedInstancesIds, forObjects: true).Get<HashSet<int>>(true)
					select new ObjectKey(SourceGroup.ObjectsInstancesData.InstancesReferenceID, resultId));
				ReferenceObjectsWriter.DeleteObjects(Database, ParameterGroupsGateway.Session, objectKeys);
			}
			// Runs even when no linked instances were found, since surviving children may still
			// need new root records.
			CheckInstancesWithoutParent(sourceObjectsIds);
		}

		/// <summary>
		/// Loads the children of each deleted object and creates parent root instance records for
		/// them, collecting everything into one AddRecords call.
		/// </summary>
		private void CheckInstancesWithoutParent(IEnumerable<int> deletedObjectsID)
		{
			ReferenceDataObjectCollection refData = new ReferenceDataObjectCollection();
			List<SourceObjectData> deletedChildrenData = new List<SourceObjectData>();
			foreach (int deletedObjectId in deletedObjectsID)
			{
				List<SourceObjectData> childrenData = LoadSourceObjectChildrenData(deletedObjectId, new LoadSourceObjectDataContext
				{
					LoadIsStandaloneField = true
				}, 0);
				// Children that are themselves in the deleted set are skipped. Example: deleting 3
				// and 4 where 4 is a child of 3 keeps only the other children of 3.
				deletedChildrenData.AddRange(childrenData.Where((SourceObjectData x) => !deletedObjectsID.Contains(x.ObjectID)));
			}
			if (SourceGroup.SupportsStructureTypes)
			{
				// Linked instances are queried per structure type, so each group uses its own
				// StructureTypeId in the context.
				foreach (IGrouping<int, SourceObjectData> structureTypeGroup in from x in deletedChildrenData
					group x by x.StructureTypeId)
				{
					int structureTypeId = structureTypeGroup.Key;
					List<int> instancesIds = new List<int>(from x in structureTypeGroup
						select x.ObjectID);
					Dictionary<int, List<LinkedInstanceObjectData>> linkedInstancesWithStructureTypes = GetLinkedInstancesWithStructureTypes(instancesIds, new LoadLinkedInstancesContext
					{
						StructureTypeId = structureTypeId
					});
					foreach (SourceObjectData sourceObjectData in structureTypeGroup)
					{
						// Only a child with no linked instance of this structure type gets a new
						// parent root instance.
						if (!linkedInstancesWithStructureTypes.TryGetValue(sourceObjectData.ObjectID, out var _))
						{
							refData.AddRange(CreateParentRootInstances(new[] { sourceObjectData }));
						}
					}
				}
			}
			else
			{
				// Keeps the first entry per ObjectID. The query is lazy, but each pass yields the
				// same object references from deletedChildrenData, so linked data attached below
				// survives into CreateParentRootInstances.
				IEnumerable<SourceObjectData> instancesData = from g in deletedChildrenData.GroupBy((SourceObjectData x) => x.ObjectID)
					select g.First();
				List<int> objectsIds = new List<int>(from x in instancesData
					select x.ObjectID);
				foreach (KeyValuePair<int, List<LinkedInstanceObjectData>> linkedInstances in GetLinkedInstances(objectsIds, new LoadLinkedInstancesContext()))
				{
					SourceObjectData instanceData = instancesData.FirstOrDefault((SourceObjectData x) => x.ObjectID == linkedInstances.Key);
					int? foundObjectId = instanceData?.ObjectID;
					int linkedObjectId = linkedInstances.Key;
					// Linked instances are attached only when the key matches a loaded child; keys
					// with no matching child are ignored.
					if (foundObjectId.GetValueOrDefault() == linkedObjectId && foundObjectId.HasValue)
					{
						if (instanceData.LinkedInstancesDatas == null)
						{
							instanceData.LinkedInstancesDatas = new List<LinkedInstanceObjectData>();
						}
						instanceData.LinkedInstancesDatas.AddRange(linkedInstances.Value);
					}
				}
				refData.AddRange(CreateParentRootInstances(instancesData));
			}
			InstanceReferenceGateway.AddRecords(refData);
		}

		/// <summary>
		/// Runs the check query for newly added objects and applies its rows: deletes the instances
		/// it marks and creates instances for the objects it marks to be added at root.
		/// </summary>
		public void CheckAddedObjectsInstances(IReadOnlyList<int> objectsIds)
		{
			if (objectsIds.IsNullOrEmpty())
			{
				return;
			}
			SelectQueryBuilder selectQueryBuilder = BuildCheckAddObjectsInstancesQuery(objectsIds);
			List<int> instancesToDelete = new List<int>();
			Dictionary<int, List<int>> objectsToAddInRoot = new Dictionary<int, List<int>>();
			using (Database.CreateSession())
			{
				using DbDataReader dbDataReader = selectQueryBuilder.ExecuteReader();
				while (dbDataReader.Read())
				{
					int index = 0;
					// Every row starts with the operation type; a value outside
					// CheckInResultOperationType throws rather than being skipped.
					int operationType = dbDataReader.GetInt32(index++);
					if (!Enum.IsDefined(typeof(CheckInResultOperationType), operationType))
					{
						throw new InvalidOperationException("CheckAddedObjectsInstances");
					}
					switch ((CheckInResultOperationType)operationType)
					{
					case CheckInResultOperationType.Delete:
						instancesToDelete.Add(dbDataReader.GetInt32(index++));
						break;
					case CheckInResultOperationType.AddInRoot:
						int objectId = dbDataReader.GetInt32(index++);
						if (InstanceGroup.SupportsStructureTypes)
						{
							// With structure types each row adds one structure type ID, so an
							// object can collect several, each of which later becomes its own
							// instance.
							objectsToAddInRoot.GetOrAdd(objectId, () => new List<int>()).Add(dbDataReader.GetInt32(index++));
						}
						else
						{
							// Without structure types only the key matters; a repeated object ID
							// is added once.
							objectsToAddInRoot.TryAdd(objectId, () => null);
						}
						break;
					default:
						throw new InvalidOperationException("CheckAddedObjectsInstances");
					}
				}
			}
			if (!instancesToDelete.IsNullOrEmpty())
			{
				IEnumerable<ObjectKey> instancesIds = from objectId in instancesToDelete
					select new ObjectKey(SourceGroup.ObjectsInstancesData.InstancesReferenceID, objectId);
				if (!instancesIds.IsNullOrEmpty())
				{
					ReferenceObjectsWriter.DeleteObjects(Database, ParameterGroupsGateway.Session, instancesIds);
				}
			}
			if (objectsToAddInRoot.IsNullOrEmpty())
			{
				return;
			}
			// Error-state objects are loaded too, so objects in an error state still get
			// instances.
			List<SourceObjectData> loadedObjectsData = LoadSourceObjectsData(objectsToAddInRoot.Keys, new LoadSourceObjectDataContext
			{
				LoadErrorStateObjects = true
			});
			List<SourceObjectData> sourceObjectsData = new List<SourceObjectData>();
			if (InstanceGroup.SupportsStructureTypes)
			{
				foreach (SourceObjectData item in loadedObjectsData)
				{
					// Every loaded object must have come from the check rows; an unexpected object
					// ID throws.
					if (!objectsToAddInRoot.TryGetValue(item.ObjectID, out var structureTypeIds))
					{
						throw new InvalidOperationException("CheckAddedObjectsInstances");
					}
					structureTypeIds.ForEach(delegate(int x)
					{
						// Copies the loaded object once per structure type. Example: structure
						// types 2 and 7 for object 15 give two entries that differ only in
						// StructureTypeId.
						sourceObjectsData.Add(new SourceObjectData(item)
						{
							StructureTypeId = x
						});
					});
				}
			}
			else
			{
				// Without structure types the loaded list is used as is.
				sourceObjectsData = loadedObjectsData;
			}
			CreateInstancesForRootObjects(sourceObjectsData);
		}
	}
}
