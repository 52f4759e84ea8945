/*
 * Reads a source object's descendant tree from the database into SourceObjectData nodes, and turns
 * such trees into instance reference records. Both tree readers use ReadSourceChildObject, which
 * attaches each row to its parent through an id map and holds back rows whose parent has not
 * arrived yet. The variant with instances check also collects the ids of instances already linked
 * to tree objects. CheckRootObjects deletes given instances whose source object is not standalone,
 * and RemoveInstanceData deletes link-bound instances, then reloads the affected objects and
 * writes fresh root instances.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;
using SelroLia.DOCs.DatabaseObjects.Import;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	public partial class InstancesGateway : Gateway
	{
		/// <summary>
		/// Deletes, from the instances reference group, each given instance that is not deleted and
		/// whose linked source object has IsStandalone equal to 0.
		/// </summary>
		private void CheckRootObjects(IEnumerable<int> instanceIdsToCheck)
		{
			// Null or empty input means there is nothing to query, so no database call is made.
			if (instanceIdsToCheck.IsNullOrEmpty())
				return;

			string instancesAlias = Alias(InstanceGroup);
			string linkToObjectAlias = Alias(LinkToObjectGroup);
			string sourceGroupAlias = Alias(SourceGroup);

			SelectQueryBuilder query = SelectQueryBuilder.Create(InstanceGroup, instancesAlias, Database)
				.AddField(instancesAlias, SystemFields.Id)
				.WithOneOfTerm(instancesAlias, SystemFields.Id, instanceIdsToCheck)
				.WithTerm(instancesAlias, SystemFields.IsDeleted, OperationType.Equal, 0);

			// The returned link field is the side of the link row that holds the source object id,
			// which the next join uses to reach the source object.
			LinkSystemFields linkOfObject = AddJoinToInstanceLink(LinkToObjectGroup, linkToObjectAlias, InstanceGroup, query, instancesAlias, JoinType.LeftOuter).Item2;

			query.AddJoin(SourceGroup, sourceGroupAlias, JoinType.LeftOuter)
				.On.AddTerm(sourceGroupAlias, SystemFields.Id, OperationType.Equal, linkToObjectAlias, linkOfObject);
			// This term on the outer-joined source row keeps only instances whose source object
			// has IsStandalone equal to 0.
			query.WithTerm(sourceGroupAlias, SystemFields.IsStandalone, OperationType.Equal, 0);

			List<int> resultList = query.ExecuteList<int>();

			if (resultList.IsNullOrEmpty())
				return;

			ReferenceObjectsWriter.DeleteObjects(Database, ParameterGroupsGateway.Session, resultList.Select(id => new ObjectKey(SourceGroup.ObjectsInstancesData!.InstancesReferenceID, id)), false);
		}

		/// <summary>
		/// Reads the tree like ReadSourceObjectChildrenTree and also returns the ids of non-deleted
		/// instances linked to the rows' objects. These are limited to the root's structure type
		/// when the instance group supports structure types.
		/// </summary>
		private HashSet<int> ReadSourceObjectChildrenTreeWithInstancesCheck(SourceObjectData sourceObject, ImportContext importContext)
		{
			var instancesIdsToCheck = new HashSet<int>();
			SelectQueryBuilder query = CreateReadTreeQuery(sourceObject, importContext);

			string linkToInstancesAlias = AliasBuilder.BuildForGroup(LinkToObjectGroup);
			string instancesAlias = AliasBuilder.BuildForGroup(InstanceGroup);

			LinkSystemFields objectIdLinkFieldInCurrentGroup;
			LinkSystemFields instancesIdLinkField;

			// Both branches set a matching pair, so the subquery below filters on the object side
			// of the link and returns the instance side.
			if (LinkToObjectGroup.MasterGroupId == ((PrimaryKey)SourceGroup.Key).Id)
			{
				// Нормальное поведение (у связи указан мастер на объект)
				objectIdLinkFieldInCurrentGroup = LinkSystemFields.MasterID;
				instancesIdLinkField = LinkSystemFields.SlaveID;
			}
			else
			{
				// Устаревшее поведение при котором у старых объектов InstanceId в связи хранился в мастере, а не в слейве
				objectIdLinkFieldInCurrentGroup = LinkSystemFields.SlaveID;
				instancesIdLinkField = LinkSystemFields.MasterID;
			}

			// Correlated subquery: for each tree row it matches the link's object side to the
			// row's object id column. SetTop(1) keeps the column scalar even when an object has
			// several links.
			SelectQueryBuilder findParentInstanceQuery = SelectQueryBuilder
				.Create(LinkToObjectGroup, linkToInstancesAlias, Database)
				.SetTop(1)
				.AddField(linkToInstancesAlias, instancesIdLinkField)
				.WithTerm(linkToInstancesAlias, objectIdLinkFieldInCurrentGroup, OperationType.Equal, _resultTableAlias, _objectIdAlias);

			Join linkToInstanceJoin =
				findParentInstanceQuery
					.AddJoin(InstanceGroup, instancesAlias, JoinType.LeftOuter);

			linkToInstanceJoin.On.AddTerm(linkToInstancesAlias, instancesIdLinkField, OperationType.Equal, instancesAlias, SystemFields.Id);
			if (InstanceGroup.SupportsStructureTypes)
				findParentInstanceQuery.WithTerm(instancesAlias, SystemFields.StructureTypeId, OperationType.Equal, sourceObject.StructureTypeId);
			findParentInstanceQuery.WithTerm(instancesAlias, SystemFields.IsDeleted, OperationType.Equal, 0);

			// The subquery column is added after the tree query's fields, so it follows the
			// columns ReadSourceChildObject consumes. That is why i continues from where that
			// method stops.
			query.AddFieldQuery(findParentInstanceQuery, _selectSingleParentInstanceQueryAlias);

			using (Database.CreateSession(null, true))
			using (DbDataReader reader = query.ExecuteReader())
			{
				// The root is put in the map first so that rows whose parent is the root attach to
				// it directly.
				var parentIdToChildrenMap = new Dictionary<int, List<SourceObjectData>> { { sourceObject.ObjectID, new List<SourceObjectData>(1) { sourceObject } } };
				var notDistributedChildrenMap = new Dictionary<int, List<SourceObjectData>>();

				while (reader.Read())
				{
					int i = 0;
					ReadSourceChildObject(reader, parentIdToChildrenMap, notDistributedChildrenMap, ref i);

					// A missing instance reads as 0 and only positive ids are collected. The set
					// drops duplicates when several objects link to one instance.
					var linkedInstanceId = reader.GetInt32NullableAsZero(i++);

					if (linkedInstanceId > 0)
					{
						instancesIdsToCheck.Add(linkedInstanceId);
					}
				}

				// Any entry left here is a row whose parent id never appeared in the result. The
				// method then fails instead of returning a partial tree.
				if (!notDistributedChildrenMap.IsNullOrEmpty())
				{
					throw new ArithmeticException(nameof(ReadSourceObjectChildrenTreeWithInstancesCheck));
				}

				return instancesIdsToCheck;
			}
		}

		private void ReadSourceObjectChildrenTree(SourceObjectData sourceObject, ImportContext importContext)
		{
			SelectQueryBuilder selectQuery = CreateReadTreeQuery(sourceObject, importContext);

			using (Database.CreateSession(null, true))
			using (DbDataReader reader = selectQuery.ExecuteReader())
			{
				var parentIdToChildrenMap = new Dictionary<int, List<SourceObjectData>> { { sourceObject.ObjectID, new List<SourceObjectData>(1) { sourceObject } } };
				var notDistributedChildrenMap = new Dictionary<int, List<SourceObjectData>>();

				while (reader.Read())
				{
					int i = 0;
					ReadSourceChildObject(reader, parentIdToChildrenMap, notDistributedChildrenMap, ref i);
				}

				if (!notDistributedChildrenMap.IsNullOrEmpty())
				{
					throw new ArithmeticException(nameof(ReadSourceObjectChildrenTree));
				}
			}
		}

		/// <summary>
		/// Reads one row from column i and advances i past the columns it used: object id, name,
		/// hierarchy link id, parent id, then structure type when the source group supports it. The
		/// map holds a list per object id, and a child is added to every node registered under its
		/// parent id. Example with root 1 and rows (5, parent 1), (7, parent 6), (6, parent 1): 5
		/// joins the root and 7 is held under key 6. When 6 arrives, it joins the root and takes 7,
		/// leaving the held map empty.
		/// </summary>
		private void ReadSourceChildObject(DbDataReader reader, Dictionary<int, List<SourceObjectData>> objectsMap,
			Dictionary<int, List<SourceObjectData>> notDistributedChildrenMap, ref int i)
		{
			var sourceObject = new SourceObjectData()
			{
				ObjectID = reader.GetInt32(i++),
				Name = reader.GetString(i++),
				HierarchyLinkID = reader.GetInt32(i++),
				ChildrenData = new List<SourceObjectData>(),
				ParentId = reader.GetInt32(i++),
			};

			if (objectsMap.TryGetValue(sourceObject.ParentId, out List<SourceObjectData>? potentialParents))
			{
				foreach (SourceObjectData parent in potentialParents)
				{
					// ChildrenData may be null on the seeded root, so it is created before adding.
					parent.ChildrenData ??= new List<SourceObjectData>();
					parent.ChildrenData.Add(sourceObject);
				}
			}
			else
			{
				notDistributedChildrenMap.GetOrAdd(sourceObject.ParentId, () => new List<SourceObjectData>()).Add(sourceObject);
			}

			// StructureTypeId is read after ParentId, so this order must match the field order of
			// the tree query.
			if (SourceGroup.SupportsStructureTypes)
				sourceObject.StructureTypeId = reader.GetInt32(i++);

			objectsMap.GetOrAdd(sourceObject.ObjectID, () => new List<SourceObjectData>()).Add(sourceObject);

			// Held children go only to the node registered in this row. The key is removed so that
			// a later row with the same object id does not adopt them again.
			if (notDistributedChildrenMap.TryGetValue(sourceObject.ObjectID, out List<SourceObjectData>? undistributedChildren))
			{
				sourceObject.ChildrenData!.AddRange(undistributedChildren);
				notDistributedChildrenMap.Remove(sourceObject.ObjectID);
			}
		}

		private ReferenceDataObjectCollection CreateInstancesParentObjects(SourceObjectData sourceObjectData)
		{
			return CreateInstancesParentObjects(new InstanceCreationData(sourceObjectData, 0));
		}

		/// <summary>
		/// A node with children is saved at once through AddRecord, because its generated id
		/// becomes ParentInstanceId for its children. A leaf's record is not saved here but
		/// returned. The result thus holds only leaf records for the caller to save, and all their
		/// ancestors are already stored.
		/// </summary>
		private ReferenceDataObjectCollection CreateInstancesParentObjects(InstanceCreationData childInstanceInfo)
		{
			var referenceObjectsData = new ReferenceDataObjectCollection();
			SourceObjectData sourceObjectData = childInstanceInfo.SourceObjectData;

			ReferenceDataObject instancesRecord = CreateReferenceObjectDataForInstance(childInstanceInfo);

			if (!sourceObjectData.ChildrenData.IsNullOrEmpty())
			{
				GuidKey instanceId = InstanceReferenceGateway.AddRecord(instancesRecord);

				foreach (SourceObjectData childrenInstanceData in sourceObjectData.ChildrenData)
				{
					referenceObjectsData.AddRange(CreateInstancesParentObjects(new InstanceCreationData(childrenInstanceData, instanceId.Id)));
				}
			}
			else
			{
				referenceObjectsData.Add(instancesRecord);
			}

			return referenceObjectsData;
		}

		/// <summary>
		/// Builds one unsaved instance record with a new random GuidKey and the source name as its
		/// default parameter. It always links to the source object, and to the hierarchy link only
		/// when that id is positive.
		/// </summary>
		private ReferenceDataObject CreateReferenceObjectDataForInstance(InstanceCreationData childInstanceInfo)
		{
			SourceObjectData sourceObjectData = childInstanceInfo.SourceObjectData;

			var instancesRecord = new ReferenceDataObject
			{
				ParentId = childInstanceInfo.ParentInstanceId,
				Parameters = new List<Parameter>(1) { new Parameter(InstanceGroup.DefaultParameterId, sourceObjectData.Name) },
				ClassId = InstanceMainClassId,
				GroupId = SourceGroup.ObjectsInstancesData!.InstancesReferenceID,
				StructureTypeId = sourceObjectData.StructureTypeId,
				Key = new GuidKey(Guid.NewGuid()),
				InstanceMappingType = (int)childInstanceInfo.InstanceMappingType,
			};

			instancesRecord.AddLink(SourceGroup.ObjectsInstancesData.LinkToObjectID, sourceObjectData.ObjectID);

			if (sourceObjectData.HierarchyLinkID > 0)
				instancesRecord.AddLink(SourceGroup.ObjectsInstancesData.LinkToHierarchyID, sourceObjectData.HierarchyLinkID);

			if (InstanceGroup.SupportsStructureTypes)
			{
				// Sequence numbers come from a cache looked up by the parent instance id.
				instancesRecord.InstanceSequenceNumbers = InstancesSequenceNumberCache.GetMaxInstancesSequenceNumber(InstanceGroup, Database, childInstanceInfo.ParentInstanceId);

				HashSet<int>? sourceInstancesIds = childInstanceInfo.SourceStructureInstancesIds;

				if (!sourceInstancesIds.IsNullOrEmpty())
				{
					// Устанавливая связи с сопоставленными DataObject'ами мы пользуемся тем,
					// что при отсутствии включенных структур ссылки будут корректными,
					// т.к. в этом случае идентификаторы элементов получились из идентификаторов
					// порождающих их элементов дерева объекта.
					foreach (int id in sourceInstancesIds)
					{
						instancesRecord.AddLink(SourceGroup.ObjectsInstancesData.LinkToInstancesMappingID, id);
					}
				}
			}

			// When the source group uses alternative representations, every record carries the
			// group guid. If that parameter definition is not loaded, the build fails before any
			// record is returned.
			if (SupportsAltReps(SourceGroup))
			{
				if (InstancesAltRepGroupGuidParameter == null)
					throw new InvalidOperationException("InstancesAltRepGroupGuidParameter");

				instancesRecord.Parameters.Add(new Parameter(((PrimaryKey)InstancesAltRepGroupGuidParameter.Key).Id, childInstanceInfo.InstanceAltRepGroupGuid));
			}

			return instancesRecord;
		}

		/// <summary>
		/// Duplicate links for one object collapse into a single root id here, but each link still
		/// selects its own linked instances below.
		/// </summary>
		public void RemoveInstanceData(List<HierarchyLinkData> links)
		{
			var instanceRootObjectIds = links.Select(x => x.ObjectId).ToHashSet();
			List<SourceObjectData> sourceObjectDatas = LoadSourceObjectsData(instanceRootObjectIds,
				new LoadSourceObjectDataContext()
				{
					LoadHasChildren = false,
					LoadMainParameter = false,
					LoadLinkedInstances = true,
					LoadLinkedInstancesContext = new LoadLinkedInstancesContext() { LoadInstanceLinkedHierarchy = true },
				},
				0);

			var linkedInstanceObjects = new HashSet<int>();
			foreach (HierarchyLinkData link in links)
			{
				SourceObjectData? sourceObjectData = sourceObjectDatas.Find(x => x.ObjectID == link.ObjectId);
				if (sourceObjectData != null)
				{
					// LinkedInstancesDatas is expected to be non-null because the load asked for
					// linked instances. Only instances with the link's structure type and
					// hierarchy link id are collected.
					linkedInstanceObjects.AddRange(sourceObjectData.LinkedInstancesDatas!
						.Where(x => x.StructureTypeId == link.StructureTypeId && x.HierarchyLinkId == link.Id)
						.Select(x => x.ObjectId));
				}
			}

			// Get runs here and returns the id set. Only the mapping of ids to keys in the
			// instances reference group is deferred until DeleteObjects enumerates it.
			IEnumerable<ObjectKey> objectsToDelete = BuildGetInstancesToDeleteByChildrenQuery(linkedInstanceObjects)
			.Get<HashSet<int>>(true).Select(resultId => new ObjectKey(SourceGroup.ObjectsInstancesData!.InstancesReferenceID, resultId));

			ReferenceObjectsWriter.DeleteObjects(Database, ParameterGroupsGateway.Session, objectsToDelete, false);

			// Чистка данных структур
			if (SourceGroup.SupportsStructureTypes)
			{
				// The list is emptied and refilled per structure type, because objects are
				// reloaded with children and standalone flags for each type separately.
				sourceObjectDatas.Clear();
				var structuresToRemove = new Dictionary<int, HashSet<int>>();
				foreach (HierarchyLinkData link in links)
				{
					if (instanceRootObjectIds.Any(x => x == link.ObjectId))
					{
						// Набор структурных объектов хранится в HashSet без повторений.
						// Это делает разделение данных элементов по структурным типам избыточным,
						// однако такое поведение может быть изменено в будущем.
						structuresToRemove.GetOrAdd(link.StructureTypeId, () => new HashSet<int>()).Add(link.ObjectId);
					}
				}

				// An object linked under two structure types is loaded once for each, giving one
				// source entry per type.
				foreach (KeyValuePair<int, HashSet<int>> structureToRemove in structuresToRemove)
				{
					int structureTypeIds = structureToRemove.Key;
					HashSet<int> structuredObjectsIds = structureToRemove.Value;

					List<SourceObjectData> sourceObjDatas = LoadSourceObjectsData(structuredObjectsIds,
						new LoadSourceObjectDataContext()
						{
							LoadHasChildren = true,
							LoadLinkedInstances = true,
							LoadIsStandaloneField = true,
						},
						structureTypeIds);

					// Linked instances of other structure types are dropped, so each entry carries
					// only instances of the type it was loaded for.
					sourceObjDatas.ForEach(x =>
						x.LinkedInstancesDatas?.RemoveAll(y => y.StructureTypeId != structureTypeIds));

					sourceObjectDatas.AddRange(sourceObjDatas);
				}
			}
			else
			{
				// Without structure types, all root objects load in one call with structure type
				// 0.
				sourceObjectDatas = LoadSourceObjectsData(instanceRootObjectIds,
					new LoadSourceObjectDataContext()
					{
						LoadHasChildren = true,
						LoadLinkedInstances = true,
						LoadIsStandaloneField = true,
					},
					0);
			}

			// Root instance records built from the reloaded objects are written in one batch after
			// the deletions above.
			ReferenceDataObjectCollection instanceObjects = CreateParentRootInstances(sourceObjectDatas);
			InstanceReferenceGateway.AddRecords(instanceObjects);
		}
	}
}
