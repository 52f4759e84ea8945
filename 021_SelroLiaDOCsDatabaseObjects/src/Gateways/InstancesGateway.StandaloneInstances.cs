/*
 * Builds instance records for a standalone object and collects instance ids to delete when such an
 * object is disabled or its checkout is undone. In the structure-type path, one query returns a
 * row per structure type. Each row carries the object's existing top-level instance, a flag for
 * hierarchy children of that type and the parent structure type. The rows are assembled into a
 * tree of creation items, and existing instances are loaded into that tree.
 * CreateStandaloneInstancesRecursive then creates the missing instances and relinks the existing
 * ones, and every relinked record is saved in one batch at the end. The other path creates
 * instances only when no top-level instance of the object exists yet.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	#region Using Directives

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
	using SelroLia.DOCs.Database.Select.Fields;
	using SelroLia.DOCs.Database.Terms;
	using SelroLia.DOCs.DatabaseObjects.Import;

	#endregion

	public partial class InstancesGateway : Gateway
	{
		#region Methods

		/// <summary>
		/// Returns null when the query yields no structure types. Otherwise it returns the records
		/// produced by CreateStandaloneInstancesRecursive, after saving the existing instances that
		/// recursion queued for update.
		/// </summary>
		private ReferenceDataObjectCollection CreateStandaloneObjectInstancesForStructureTypes(
			int standaloneObjectId,
			ImportContext importContext = null)
		{
			var instanceGroupAlias = Alias(InstanceGroup);
			var linkToObjectGroupAlias = Alias(LinkToObjectGroup);
			var structureTypesGroup = ParameterGroupsGateway.GetParameterGroup(
					SystemParameterGroups.StructureTypes,
					true)
				?? throw new InvalidOperationException("structureTypesGroup");

			var structureTypesGroupAlias = Alias(structureTypesGroup);
			// Second alias of the structure types group, used for a self-join that turns a parent
			// structure reference into that parent's ObjectId.
			var structureTypesGroupAliasInner = $"{_innerAliasPart}{structureTypesGroup}";
			var hierarchyGroupAlias = Alias(HierarchyGroup);

			// The parent-structure reference field is required for the self-join below, so its
			// absence stops the method with an exception.
			var structureTypesParentStructureParameter = structureTypesGroup.Parameters.FirstOrDefault(x => x.Key.Guid == SystemStructureTypesReferenceFields.ParentStructureGuid)
				?? throw new InvalidOperationException(nameof(CreateStandaloneObjectInstancesForStructureTypes));

			// Depth-first search over the creation tree that returns the first item in pre-order
			// whose StructureTypeId matches. It returns null for a null or empty list.
			StandaloneInstanceObjectCreationData TryFindParentStructureRecursive(int structureId, List<StandaloneInstanceObjectCreationData> structuresData)
			{
				if (structuresData.IsNullOrEmpty())
				{
					return null;
				}

				foreach (var creationData in structuresData)
				{
					if (creationData.StructureTypeId == structureId)
					{
						return creationData;
					}

					var result = TryFindParentStructureRecursive(structureId, creationData.ChildStructuresData);

					if (result != null)
					{
						return result;
					}
				}

				return null;
			}

			var query = SelectQueryBuilder.Create(structureTypesGroup, structureTypesGroupAlias, Database)
				.AddField(structureTypesGroupAlias, SystemFields.ObjectId);

			// Subquery of top-level instances (ParentItemId = 0) with their structure type,
			// restricted below to instances linked to the standalone object.
			var instancesQuery = SelectQueryBuilder.Create(InstanceGroup, instanceGroupAlias, Database)
				.AddField(instanceGroupAlias, SystemFields.ObjectId, _objectIdAlias)
				.AddField(instanceGroupAlias, SystemFields.StructureTypeId, _structureTypeIdAlias)
				.WithTerm(instanceGroupAlias, SystemFields.ParentItemId, OperationType.Equal, 0);

			var (_, linkToObjectField, linkToObjectJoin) = AddJoinToInstanceLink(
				LinkToObjectGroup,
				linkToObjectGroupAlias,
				InstanceGroup,
				instancesQuery,
				instanceGroupAlias);

			linkToObjectJoin.On.AddTerm(
				linkToObjectGroupAlias,
				linkToObjectField,
				OperationType.Equal,
				standaloneObjectId);

			// A left outer join keeps structure types that have no instance yet; their instance id
			// column comes back null and is read as 0.
			query.AddJoinQuery(instancesQuery, "InstancesJoin", JoinType.LeftOuter).On.AddTerm(
				"InstancesJoin",
				_structureTypeIdAlias,
				OperationType.Equal,
				structureTypesGroupAlias,
				SystemFields.ObjectId);

			// EXISTS subquery that is true when the hierarchy holds an item of this structure type
			// directly under the standalone object; the case field below turns it into an int 1 or
			// 0.
			var hasChildrenQuery = SelectQueryBuilder.Create(HierarchyGroup, hierarchyGroupAlias, Database)
				.AddValueField(1, string.Empty, true)
				.WithTerm(
					hierarchyGroupAlias,
					SystemFields.StructureTypeId,
					OperationType.Equal,
					structureTypesGroupAlias,
					SystemFields.ObjectId)
				.WithTerm(
					hierarchyGroupAlias,
					SystemFields.ParentItemId,
					OperationType.Equal,
					standaloneObjectId);

			var hasChildrenField = CaseFieldBuilder.BuildBoolCaseTemplate(
				query,
				_hasChildrenAlias,
				BoolCaseFieldUsedType.Int,
				"termCase_");

			hasChildrenField.Terms.AddOneOfExistsTerm(hasChildrenQuery);
			query.AddCaseField(hasChildrenField);

			// Matches the inner alias's ObjectGuid against the outer row's parent-structure value,
			// so a type without a parent gets a null parent id, which is read as 0.
			query.AddJoin(
					structureTypesGroup,
					structureTypesGroupAliasInner,
					JoinType.LeftOuter)
				.On.AddTerm(
					Field(structureTypesGroupAliasInner, SystemFields.ObjectGuid),
					OperationType.Equal,
					Field(
						structureTypesGroupAlias,
						structureTypesParentStructureParameter));

			query.AddField("InstancesJoin", _objectIdAlias)
				.AddField(structureTypesGroupAliasInner, SystemFields.ObjectId, _objectIdAlias);

			// Roots of the creation tree, that is, items whose parent id is 0, plus any orphans
			// promoted at the end.
			var creationData = new List<StandaloneInstanceObjectCreationData>();
			// Structure type ids already read; a repeat, for example from two top-level instances
			// of one type, aborts the method.
			var stractureTypesIds = new List<int>();
			// Items whose parent structure type has not been read yet, keyed by that parent's id,
			// waiting to be adopted.
			var instancesById = new Dictionary<int, List<StandaloneInstanceObjectCreationData>>();
			// Existing instance id mapped to its creation item. Dictionary.Add throws if one
			// instance id appears twice.
			var instancesMappingDictionary = new Dictionary<int, StandaloneInstanceObjectCreationData>();

			using (Database.CreateSession())
			using (var reader = query.ExecuteReader())
			{
				while (reader.Read())
				{
					// Column indexes follow the order in which fields were added: type id,
					// has-children flag, instance id, then parent type id.
					var index = 0;
					var structureTypeId = reader.GetInt32(index++);

					if (!stractureTypesIds.Contains(structureTypeId))
					{
						stractureTypesIds.Add(structureTypeId);
					}
					else
					{
						throw new InvalidOperationException(nameof(CreateStandaloneObjectInstancesForStructureTypes));
					}

					var creationDataItem = new StandaloneInstanceObjectCreationData
					{
						StructureTypeId = structureTypeId,
						HasChildren = reader.GetInt32(index++) > 0
					};
					var objectId = reader.GetInt32NullableAsZero(index++);
					var parentId = reader.GetInt32NullableAsZero(index++);

					// Adopts children that arrived before this parent. For example, child C with
					// parent P is read first and parked as instancesById[P] = [C]. When P arrives,
					// C moves under P and the entry is removed.
					if (instancesById.TryGetValue(structureTypeId, out var creationDataList))
					{
						creationDataItem.ChildStructuresData.AddRange(creationDataList);
						instancesById.Remove(structureTypeId);
					}

					if (objectId > 0)
					{
						instancesMappingDictionary.Add(objectId, creationDataItem);
					}

					if (parentId == 0)
					{
						creationData.Add(creationDataItem);
					}
					else
					{
						// The parent may already sit in the tree or inside a parked list; if it is
						// in neither, the item is parked under its parent id.
						var parentStructureFoundInCreationData = TryFindParentStructureRecursive(parentId, creationData)
							?? instancesById.Values
								.Select(x => TryFindParentStructureRecursive(parentId, x))
								.FirstOrDefault(x => x != null);

						if (parentStructureFoundInCreationData != null)
						{
							parentStructureFoundInCreationData.ChildStructuresData.Add(creationDataItem);
						}
						else
						{
							var children = instancesById.GetOrAdd(
								parentId,
								() => new List<StandaloneInstanceObjectCreationData>());

							children.Add(creationDataItem);
						}
					}
				}

				if (!instancesById.IsNullOrEmpty())
				{
					// Parents that never appeared in the result leave their children parked, and
					// those children become roots.
					creationData.AddRange(instancesById.SelectMany(x => x.Value));
				}
			}

			if (creationData.IsNullOrEmpty())
			{
				return null;
			}

			if (!instancesMappingDictionary.IsNullOrEmpty())
			{
				if (LinkToInstancesMapping == null)
				{
					throw new InvalidOperationException(nameof(LinkToInstancesMapping));
				}

				// Loads only the mapping link group, so each ExistingObject carries the links that
				// the recursive method edits.
				var dataLoadSettings = new DataLoadSettings(InstanceGroup)
				{
					Links = new List<LoadParameters>(1)
					{
						new LoadParameters { GroupId = LinkToInstancesMapping.Key.Id }
					}
				};

				var linkedIdsValue = instancesMappingDictionary.Keys;
				var instanceReferenceObjectCollection = InstanceReferenceGateway.GetRecords(linkedIdsValue, dataLoadSettings, false, SelroLia.DOCs.DatabaseObjects.AccessRightsMode.None);

				foreach (var instanceReferenceObject in instanceReferenceObjectCollection?.GetObjects())
				{
					var linkedId = instanceReferenceObject.Key.Id;
					instancesMappingDictionary[linkedId].ExistingObject = instanceReferenceObject;
				}
			}

			// SingleOrDefault throws if more than one record comes back. A null result makes the
			// recursive call throw, because creationData is known to be non-empty here.
			var existingObject = LoadSourceObjectsData(
					new[] { standaloneObjectId },
					new LoadSourceObjectDataContext
					{
						LoadHasChildren = false,
						LoadIsAddedState = SourceGroup.SupportsDesktop,
						ImportContext = importContext
					})
				.SingleOrDefault();

			var existingInstancesToUpdate = new ReferenceDataObjectCollection();
			var result = CreateStandaloneInstancesRecursive(creationData, existingObject, existingInstancesToUpdate);
			// Runs after the whole recursion, so every relinked instance is saved in a single
			// call.
			InstanceReferenceGateway.UpdateRecords(existingInstancesToUpdate, true);
			return result;
		}

		/// <summary>
		/// Walks one level of the creation tree. parentStructureObjectId is 0 for the top level;
		/// otherwise it is the instance id that new or existing children must map to. The list
		/// passed in is filled with existing instances whose links changed, and the return value
		/// collects the newly created records.
		/// </summary>
		private ReferenceDataObjectCollection CreateStandaloneInstancesRecursive(
			List<StandaloneInstanceObjectCreationData> creationData, 
			SourceObjectData loadedObjectData,
			ReferenceDataObjectCollection existingInstancesToUpdate,
			int parentStructureObjectId = 0)
		{
			var result = new ReferenceDataObjectCollection();

			if (creationData.IsNullOrEmpty())
			{
				return result;
			}

			if (LinkToInstancesMapping == null)
			{
				throw new InvalidOperationException(nameof(LinkToInstancesMapping));
			}

			if (loadedObjectData == null)
			{
				throw new InvalidOperationException(nameof(loadedObjectData));
			}

			var mappingGroupId = LinkToInstancesMapping.Key.Id;
			var isRootItem = parentStructureObjectId == 0;

			foreach (var data in creationData)
			{
				// Items with a positive ObjectId are treated as already existing. Top-level ones
				// are left unchanged and only their children are processed.
				if (data.ObjectId > 0)
				{
					if (!isRootItem)
					{
						var instanceReferenceDataObject = data.ExistingObject;
						var mappingLinks = instanceReferenceDataObject.Links?.SingleOrDefault(x => x.GroupId == mappingGroupId);
						var removeMappingToOldParentElement = false;

						// Leaves the mapping pointing only at the current parent. With links {5,
						// 9} and parent 5, link 9 is marked deleted and nothing is added. With
						// links {9} and parent 5, link 9 is deleted and 5 is added.
						if (mappingLinks != null && !mappingLinks.Objects.IsNullOrEmpty())
						{
							removeMappingToOldParentElement = mappingLinks.Objects.Any(x => x == parentStructureObjectId);
							mappingLinks.Objects.Remove(parentStructureObjectId);
							instanceReferenceDataObject.AddDeletedLink(mappingGroupId, new HashSet<int>(mappingLinks.Objects));
						}

						if (!removeMappingToOldParentElement)
						{
							instanceReferenceDataObject.AddLink(mappingGroupId, parentStructureObjectId, true);
						}

						instanceReferenceDataObject.InstanceMappingType = (int)InstancesMappingType.Decomposition;
						existingInstancesToUpdate.Add(instanceReferenceDataObject);
					}

					result.AddRange(
						CreateStandaloneInstancesRecursive(
							data.ChildStructuresData,
							loadedObjectData,
							existingInstancesToUpdate,
							data.ObjectId));
				}
				else
				{
					// Each new instance starts from a copy of the loaded object, retyped to this
					// structure type.
					var structureTypeObjectSourceData = new SourceObjectData(loadedObjectData)
					{
						StructureTypeId = data.StructureTypeId,
					};

					if (data.HasChildren)
					{
						ReadSourceObjectChildrenTree(
							structureTypeObjectSourceData,
							null);
					}

					// Top-level instances map directly with no source ids; nested ones use
					// decomposition mapping to their parent instance.
					var instanceCreationData = new InstanceCreationData(structureTypeObjectSourceData, 0)
					{
						InstanceMappingType = isRootItem 
							? InstancesMappingType.Direct 
							: InstancesMappingType.Decomposition,
						SourceStructureInstancesIds = isRootItem 
							? null 
							: new HashSet<int> { parentStructureObjectId }
					};

					// A leaf structure type has its instance and source children created by
					// CreateInstancesParentObjects.
					if (data.ChildStructuresData.IsNullOrEmpty())
					{
						result.AddRange(CreateInstancesParentObjects(instanceCreationData));
					}
					else
					{
						// A structure type with child structures is added first so its id exists.
						// Its source children are then created under that id, and the id becomes
						// the parent for the nested structure types.
						var referenceObject = CreateReferenceObjectDataForInstance(instanceCreationData);
						var instanceObjectId = InstanceReferenceGateway.AddRecord(referenceObject)
							.Id;

						if (!instanceCreationData.SourceObjectData.ChildrenData.IsNullOrEmpty())
						{
							foreach (var childData in instanceCreationData.SourceObjectData.ChildrenData)
							{
								result.AddRange(
									CreateInstancesParentObjects(
										new InstanceCreationData(childData, instanceObjectId)));
							}
						}

						result.AddRange(
							CreateStandaloneInstancesRecursive(
								data.ChildStructuresData,
								loadedObjectData,
								existingInstancesToUpdate,
								instanceObjectId));
					}
				}
			}
			
			return result;
		}

		/// <summary>
		/// Returns null when the object already has a top-level instance; otherwise it loads the
		/// object with its children tree and creates instances from it.
		/// </summary>
		private ReferenceDataObjectCollection CreateStandaloneObjectInstancesWithoutStructureTypes(
			int standaloneObjectId,
			ImportContext importContext = null)
		{
			var instanceGroupAlias = Alias(InstanceGroup);
			var linkToObjectGroupAlias = Alias(LinkToObjectGroup);

			var query = SelectQueryBuilder.Create(InstanceGroup, instanceGroupAlias, Database)
				.AddField(instanceGroupAlias, SystemFields.ObjectId);

			var linkToObjectGroupToSelect = AddJoinToInstanceLink(
				LinkToObjectGroup,
				linkToObjectGroupAlias,
				InstanceGroup,
				query,
				instanceGroupAlias)
				.Item2;

			// Counts only top-level instances (ParentItemId = 0) linked to the standalone object.
			query.WithTerm(linkToObjectGroupAlias, linkToObjectGroupToSelect, OperationType.Equal, standaloneObjectId)
				.WithTerm(instanceGroupAlias, SystemFields.ParentItemId, OperationType.Equal, 0);

			var instancesCount = query.ExecuteInt(true);

			// Образец уже добавлен - ничего не нужно делать
			if (instancesCount > 0)
			{
				return null;
			}

			var loadedObject = LoadSourceObjectsData(
					new[] { standaloneObjectId },
					new LoadSourceObjectDataContext
					{
						LoadIsAddedState = SourceGroup.SupportsDesktop,
						ImportContext = importContext
					})
				.FirstOrDefault();

			if (loadedObject.HasChildren)
			{
				ReadSourceObjectChildrenTree(loadedObject, null);
			}

			return CreateInstancesParentObjects(loadedObject);
		}

		/// <summary>
		/// Отключает стандартное изделие
		/// </summary>
		/// <param name="updatedObjectsIds">checkout объекты</param>
		internal void ProcessDisableStandaloneProduct(HashSet<int> updatedObjectsIds)
		{
			// Nothing is deleted when no linked instances are found.
			var instancesIdsToDelete = GetStandaloneLinkedInstancesIdsToDelete(updatedObjectsIds);

			if (instancesIdsToDelete.IsNullOrEmpty())
			{
				return;
			}

			InstanceReferenceGateway.DeleteRecords(instancesIdsToDelete, true);
		}

		/// <summary>
		/// Keeps only the objects that have both a row with IsActual = 1 and ObjectStatus = 0,
		/// visible to the gateway's client view, and a row with the same ObjectId that has
		/// ObjectStatus = 1 and IsActual = 0. It returns the instances linked to those objects.
		/// </summary>
		internal HashSet<int> GetInstancesToDeleteForUndoStandaloneObjectCheckout(
			HashSet<int> updatedObjectsIds,
			DesktopUndoCheckOutGateway gateway)
		{
			var clientViewIdSelectQuery = gateway.GetAvailableClientViewIdWithAccessCheck();
			// When the client view subquery has no WHERE clause, rows are filtered by a null
			// ClientViewId; otherwise ClientViewId must appear in the subquery.
			var clientViewIdSelectQueryNotExistsWhere = clientViewIdSelectQuery.Where.IsEmpty;
			var result = new HashSet<int>();

			// Ids are queried in chunks no larger than the database's IN-list limit, and the
			// results are merged into one set.
			foreach (var updatedObjectsIdsPackage in updatedObjectsIds.SplitBySegments(Database.Features.MaxInListItemsCount))
			{
				var query = SelectQueryBuilder.Create(SourceGroup, "CurrentVersion", Database)
					.AddField("CurrentVersion", SystemFields.ObjectId)
					.WithTerm("CurrentVersion", SystemFields.IsActual, OperationType.Equal, 1)
					.WithOneOfTerm("CurrentVersion", SystemFields.ObjectId, updatedObjectsIdsPackage)
					.WithTerm("CurrentVersion", SystemFields.ObjectStatus, OperationType.Equal, 0)
					.WithTermIf(clientViewIdSelectQueryNotExistsWhere, "CurrentVersion", SystemFields.ClientViewId, OperationType.Is, Database.ValuesManager.NullValueString)
					.WithOneOfTermIf(!clientViewIdSelectQueryNotExistsWhere, "CurrentVersion", SystemFields.ClientViewId, clientViewIdSelectQuery)
					.WithTerm("ActualVersion", SystemFields.ObjectStatus, OperationType.Equal, 1)
					.WithTerm("ActualVersion", SystemFields.IsActual, OperationType.Equal, 0);

				query.AddJoin(SourceGroup, "ActualVersion", JoinType.Inner)
					.On.AddTerm("ActualVersion", SystemFields.ObjectId, OperationType.Equal, "CurrentVersion", SystemFields.ObjectId);

				var updatedObjectIds = query.Get<HashSet<int>>(true);

				if (!updatedObjectIds.IsNullOrEmpty())
				{
					result.AddRange(updatedObjectIds);
				}
			}

			// With no matching objects, an empty set is returned without looking up linked
			// instances.
			if (result.IsNullOrEmpty())
			{
				return new HashSet<int>();
			}

			return GetStandaloneLinkedInstancesIdsToDelete(result);
		}

		#endregion
	}
}
