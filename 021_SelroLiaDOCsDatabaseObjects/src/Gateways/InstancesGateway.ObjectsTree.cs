/*
 * Creates and maintains instance records that mirror the objects of a source reference.
 * CreateInstancesObjectsTree picks the structure types to use and walks the source objects from
 * their roots through CreateInstancesParentObjects. Each object that has children is saved at once
 * so its new id can become the parent id of its children's instances. Leaf instances are gathered
 * and flushed in batches through InstanceReferenceGateway.AddRecords. Import paths find objects
 * that have no instance yet for a structure type, using a NOT EXISTS subquery, and create
 * instances for them. Static helpers detach the instances-mapping link and force the instances
 * group's fixed settings from its main group.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;
using SelroLia.DOCs.DatabaseObjects.Import;

namespace SelroLia.DOCs.DatabaseObjects.Gateways;

public partial class InstancesGateway : Gateway
{
	/// <summary>
	/// Returns early when the group is not an objects-instances group or has no mapping link (id
	/// 0). Otherwise it deletes the link group, zeroes the link id in memory and in the
	/// ObjectsInstances row, then attaches the updated data to freshly fetched master and instances
	/// groups.
	/// </summary>
	internal static void RemoveInstancesMappingLink(ParameterGroupsGateway parameterGroupsGateway, ParameterGroup instanceGroup)
	{
		if (instanceGroup is not { IsObjectsInstancesImpl: true })
		{
			return;
		}

		// Instance data is loaded only when missing, so any data already on the group is reused as
		// it is.
		if (instanceGroup.ObjectsInstancesData == null)
		{
			parameterGroupsGateway.LoadObjectsInstancesData(instanceGroup);
		}

		ObjectsInstancesData objectsInstancesData = instanceGroup.ObjectsInstancesData;
		if (objectsInstancesData.LinkToInstancesMappingID == 0)
		{
			return;
		}

		parameterGroupsGateway.DeleteParameterGroup(objectsInstancesData.LinkToInstancesMappingID, true);
		objectsInstancesData.LinkToInstancesMappingID = 0;
		// The row is found by InstancesReferenceID, which is the instances group's own id, and not
		// by the master's id.
		UpdateQueryBuilder
			.Create(SystemTables.ObjectsInstances, parameterGroupsGateway.Database)
			.WithTerm(Fields.ObjectsInstances.InstancesReferenceID, OperationType.Equal, instanceGroup.Key.Id)
			.SetFieldValue(Fields.ObjectsInstances.LinkToInstancesMappingID, 0)
			.ExecuteNonQuery(false);

		// Both lookups throw if the group is gone, so after the delete a missing master or
		// instances group is reported instead of being ignored.
		ParameterGroup masterParameterGroup = parameterGroupsGateway.GetParameterGroup(objectsInstancesData.MasterReferenceID, false, false, false)
		                                      ?? throw new InvalidOperationException("sourceGroup");
		ParameterGroup instancesParameterGroup = parameterGroupsGateway.GetParameterGroup(instanceGroup.Key.Id, false, false, false)
		                                         ?? throw new InvalidOperationException("updatedInstanceGroup");

		// Both groups get the same data object, so each of them sees LinkToInstancesMappingID as
		// 0.
		instancesParameterGroup.ObjectsInstancesData = objectsInstancesData;
		masterParameterGroup.ObjectsInstancesData = objectsInstancesData;
	}

	/// <summary>
	/// Adds entries to the four caller-owned maps, each from an existing guid or id to the
	/// generated guid for that entity type. Dictionary.Add throws on a duplicate key, so calling
	/// this twice with the same maps fails. The generated-map indexer throws if an entity type is
	/// missing from it.
	/// </summary>
	internal void AddUpdatedInstancesGuidData(
		Dictionary<Guid, Guid> parameterGroupsGuidMap,
		Dictionary<Guid, Guid> classesGuidMap,
		Dictionary<int, int> classesIdMap,
		Dictionary<Guid, Guid> defaultParametersGuidMap)
	{
		Dictionary<InstancesGeneratedGuidEntityType, Guid> generatedGuidsMap = GetGeneratedGuidsMap(SourceGroup);

		parameterGroupsGuidMap.Add(InstanceGroup.Key.Guid, generatedGuidsMap[InstancesGeneratedGuidEntityType.MainGroup]);

		// Only the first class returned for the instance group is mapped. classesIdMap then maps
		// the instance group id to that class id.
		ClassObject mainClass = ClassesGateway.GetReferenceClasses(InstanceGroup.Key.Id).Classes[0];
		classesGuidMap.Add(mainClass.Key.Guid, generatedGuidsMap[InstancesGeneratedGuidEntityType.MainClass]);

		classesIdMap.Add(InstanceGroup.Key.Id, mainClass.Key.Id);

		// SingleOrDefault throws if more than one parameter matches the default id, and the null
		// check throws if none matches.
		ParameterInfo defaultParameter = InstanceGroup.Parameters.SingleOrDefault(x => x.Key.Id == InstanceGroup.DefaultParameterId)
		                                 ?? throw new InvalidOperationException("defaultParameter");
		defaultParametersGuidMap.Add(defaultParameter.Key.Guid, generatedGuidsMap[InstancesGeneratedGuidEntityType.DefaultParameter]);

		parameterGroupsGuidMap.Add(LinkToObjectGroup.Key.Guid, generatedGuidsMap[InstancesGeneratedGuidEntityType.LinkToObject]);
		parameterGroupsGuidMap.Add(LinkToHierarchyGroup.Key.Guid, generatedGuidsMap[InstancesGeneratedGuidEntityType.LinkToHierarchy]);

		// The mapping link is optional, so its guid is mapped only when the link group exists.
		if (LinkToInstancesMapping != null)
		{
			parameterGroupsGuidMap.Add(LinkToInstancesMapping.Key.Guid, generatedGuidsMap[InstancesGeneratedGuidEntityType.LinkToInstancesMapping]);
		}
	}

	// Вызывается при обработке структуры
	internal void CreateInstancesObjectsTree()
	{
		ReferenceDataObjectCollection rootObjects = new();

		// The column check runs only when the table exists, so hierarchyTypeColumnExists is false
		// whenever the table is absent.
		bool hierarchyTableExists = TableExistCache.Instance.CheckTableExists(Database, HierarchyGroup.TableName);
		bool hierarchyTypeColumnExists = hierarchyTableExists
		                                 && TableColumnsExistCache.Instance.CheckColumnExists(
			                                 Database,
			                                 HierarchyGroup.TableName,
			                                 SystemFields.StructureTypeId
		                                 );

		// There are three outcomes: walk each structure type, walk the plain hierarchy, or
		// neither. In the last case rootObjects stays empty and an empty collection is saved.
		if (SourceGroup.SupportsStructureTypes)
		{
			ParameterGroup structureTypesGroup = ParameterGroupsGateway.GetParameterGroup(
				SystemParameterGroups.StructureTypes,
				true,
				true,
				true,
				true
			);

			if (structureTypesGroup == null)
			{
				throw new InvalidOperationException("structureTypesGroup");
			}

			SelectQueryBuilder structureTypesQuery = SelectQueryBuilder
				.Create(Table(structureTypesGroup.TableName), Database)
				.AddField(SystemFields.Id);

			// Without a structure-type column only the default structure type can be used. The
			// query filters IsDefault = true and needs exactly one id; zero or two ids throw.
			if (!hierarchyTypeColumnExists)
			{
				ParameterInfo isDefaultParameter = structureTypesGroup.Parameters.SingleOrDefault(x => x.Key.Guid == SystemStructureTypesReferenceFields.IsDefault)
				                                   ?? throw new InvalidOperationException("CreateInstancesObjectsTree");

				structureTypesQuery.WithTerm(isDefaultParameter, OperationType.Equal, Database.Escape(true));

				List<int> structureTypeIds = structureTypesQuery.Get<List<int>>();

				if (structureTypeIds.IsNullOrEmpty() || structureTypeIds.Count != 1)
				{
					throw new InvalidOperationException();
				}

				// Passing structureTypeColumnExists: false tells the loaders not to rely on the
				// missing column.
				rootObjects.AddRange(CreateInstancesParentObjects(structureTypeIds.FirstOrDefault(), structureTypeColumnExists: false));
			}
			else
			{
				// With the column present, every structure type id gets its own tree. The HashSet
				// drops repeated ids, so each type is walked once.
				HashSet<int> structureTypesIds = structureTypesQuery.Get<HashSet<int>>();
				foreach (int structureTypeId in structureTypesIds)
				{
					rootObjects.AddRange(CreateInstancesParentObjects(structureTypeId));
				}
			}
		}
		else if (hierarchyTableExists)
		{
			rootObjects = CreateInstancesParentObjects();
		}

		// Saves the leaf instances that the recursion returned and did not flush itself.
		InstanceReferenceGateway.AddRecords(rootObjects);
	}

	/// <summary>
	/// Recursive walk. sourceParentObjectId 0 means start from the root objects; otherwise the
	/// children of that source object are loaded. Example: root A has leaf children B and C. A is
	/// saved at once and gets id 10. The recursion returns B and C with ParentInstanceId 10, and
	/// they are added to objects unsaved. The caller must save the returned collection.
	/// </summary>
	private ReferenceDataObjectCollection CreateInstancesParentObjects(int structureTypeId = 0, int sourceParentObjectId = 0, int instanceParentObjectId = 0,
		bool structureTypeColumnExists = true)
	{
		ReferenceDataObjectCollection objects = new();

		var parentObjectsData = sourceParentObjectId == 0
			? LoadSourceRootObjectsData(structureTypeId, true, structureTypeColumnExists)
			: LoadSourceObjectChildrenData(sourceParentObjectId, new LoadSourceObjectDataContext { StructureTypesColumnExists = structureTypeColumnExists }, structureTypeId);

		foreach (SourceObjectData parentObjectData in parentObjectsData)
		{
			InstanceCreationData instanceCreationData = new InstanceCreationData(parentObjectData) { ParentInstanceId = instanceParentObjectId };
			ReferenceDataObject instanceObject = CreateReferenceObjectDataForInstance(instanceCreationData);
			// A parent must exist before its children can point to it, so it is saved immediately
			// instead of being batched.
			if (parentObjectData.HasChildren)
			{
				GuidKey instanceId = InstanceReferenceGateway.AddRecord(instanceObject, null, null, null, true, false);
				objects.AddRange(CreateInstancesParentObjects(structureTypeId, parentObjectData.ObjectID, instanceId.Id, structureTypeColumnExists));
			}
			else
			{
				objects.Add(instanceObject);
			}

			// The count is checked once per object at this level, after any recursive results are
			// added. One subtree can therefore push the batch well past _maxSavedInstancesSize
			// before it is flushed. After a flush only later objects are returned.
			if (objects.Count > _maxSavedInstancesSize)
			{
				// Добавление записей в базу
				InstanceReferenceGateway.AddRecords(objects);

				// Очищаем список, чтобы уменьшить количество потребляемой памяти
				objects.Clear();
			}
		}

		return objects;
	}

	/// <summary>
	/// Forces the instances group's fixed settings and copies three settings from its main group.
	/// The method only assigns properties and does not write them to the database itself. During
	/// import the main group id may be remapped to an imported group.
	/// </summary>
	internal static void ResetInstancesGroupNotEditableProperties(ParameterGroupsGateway gateway, ParameterGroup instancesGroup, ImportContext importContext = null)
	{
		if (instancesGroup is not { IsObjectsInstancesImpl: true })
		{
			return;
		}

		// Unlike RemoveInstancesMappingLink, this loads the instance data every time, even if some
		// is already present.
		gateway.LoadObjectsInstancesData(instancesGroup);

		ObjectsInstancesData objectsInstancesData = instancesGroup.ObjectsInstancesData;

		if (objectsInstancesData is null)
		{
			return;
		}

		int mainGroupId = objectsInstancesData.MasterReferenceID;

		ParameterGroup mainGroup;
		if (importContext is null)
		{
			mainGroup = gateway.GetParameterGroup(mainGroupId)
			            ?? throw new ArgumentNullException("sourceGroup");
		}
		else
		{
			// A positive result means the main group was imported under a new id. Zero or a
			// negative value keeps the original id, and the existing group must then be shown to
			// match.
			int newMainGroupId = importContext.FindNewObject(mainGroupId, ImportedObjectType.ParameterGroup);
			bool wasMapped = newMainGroupId > 0;
			mainGroupId = wasMapped ? newMainGroupId : mainGroupId;
			mainGroup = gateway.GetParameterGroup(mainGroupId)
			            ?? throw new InvalidOperationException("sourceGroup");
			if (!wasMapped)
			{
				gateway.LoadObjectsInstancesData(mainGroup);

				if (mainGroup.ObjectsInstancesData is null)
				{
					throw new InvalidOperationException(nameof(mainGroup.ObjectsInstancesData));
				}

				// The unmapped main group must point back to this instances group, or the two are
				// inconsistent and the method throws.
				if (mainGroup.ObjectsInstancesData.InstancesReferenceID != instancesGroup.Key.Id)
				{
					throw new InvalidOperationException(
						$"Instance group '{instancesGroup.Caption}' not correspond to group '{mainGroup.Caption}'. Instance data: {objectsInstancesData.ToLogString()}"
					);
				}
			}
		}

		instancesGroup.HierarchyType = ParameterGroupHierarchyType.Simple;
		instancesGroup.SupportsClasses = true;
		instancesGroup.SupportsSystemObjects = false;
		instancesGroup.SupportsDesktop = false;
		instancesGroup.SupportsOrder = false;
		instancesGroup.SupportsSignature = false;
		instancesGroup.SupportsDesignContexts = false;
		instancesGroup.SupportsActivityDates = false;
		instancesGroup.SupportsApplicability = false;
		instancesGroup.SupportsExtendedParameters = false;
		instancesGroup.SupportsMandatoryAccess = false;
		instancesGroup.SupportsOwner = false;
		instancesGroup.SupportsPrototype = false;
		instancesGroup.SupportsRecycleBin = false;
		instancesGroup.SupportsRevisions = false;
		instancesGroup.SupportsStages = false;
		instancesGroup.CheckAccess = 0;
		instancesGroup.LogData = false;
		instancesGroup.CanChangeClass = false;
		instancesGroup.SupportsObjectsInstances = false;
		// Only these three settings follow the main group; all the settings above are fixed
		// values.
		instancesGroup.SupportsStructureTypes = mainGroup.SupportsStructureTypes;
		instancesGroup.SupportsConfigurationSettings = mainGroup.SupportsConfigurationSettings;
		instancesGroup.ConfiguratorGuid = mainGroup.ConfiguratorGuid;
	}

	public void CreateInstancesForRootObjects(IEnumerable<ReferenceDataObject> rootObjects, ImportContext importContext = null)
	{
		// importContext != null значит должна запускаться именно после импорта

		IEnumerable<ReferenceDataObject> objectsForInstancesCreation = importContext is null
			? rootObjects.Where(x => x.State == ReferenceDataObject.States.New && x.IsStandaloneProduct)
			: rootObjects.Where(x => x.State is ReferenceDataObject.States.New or ReferenceDataObject.States.Modified && x.IsStandaloneProduct);

		if (objectsForInstancesCreation.IsNullOrEmpty())
		{
			return;
		}

		ReferenceDataObjectCollection rootProductObjects = new();
		foreach (ReferenceDataObject structureObject in objectsForInstancesCreation)
		{
			// Each selected object builds its own instances, and all of them are saved together in
			// one AddRecords call.
			ReferenceDataObjectCollection instanceObjects = CreateStandaloneObjectInstances(structureObject.Key.Id, importContext);
			if (!instanceObjects.IsNullOrEmpty())
			{
				rootProductObjects.AddRange(instanceObjects);
			}
		}

		InstanceReferenceGateway.AddRecords(rootProductObjects);
	}

	/// <summary>
	/// For each root, this reads the source child tree, with or without the instances check, before
	/// building its instance tree. With checkChildrenData, the root ids gathered from every tree
	/// are checked only after all records are saved.
	/// </summary>
	private void CreateInstancesForRootObjects(IEnumerable<SourceObjectData> rootObjects, bool checkChildrenData = false, ImportContext importContext = null)
	{
		ReferenceDataObjectCollection rootProductObjects = new();
		HashSet<int> allRootObjectIdsInStructure = new();

		foreach (SourceObjectData parentObjectData in rootObjects)
		{
			if (checkChildrenData)
			{
				allRootObjectIdsInStructure.AddRange(ReadSourceObjectChildrenTreeWithInstancesCheck(parentObjectData, importContext));
			}
			else
			{
				ReadSourceObjectChildrenTree(parentObjectData, importContext);
			}

			rootProductObjects.AddRange(CreateInstancesParentObjects(parentObjectData));
		}

		InstanceReferenceGateway.AddRecords(rootProductObjects);

		if (checkChildrenData)
		{
			CheckRootObjects(allRootObjectIdsInStructure);
		}
	}

	/// <summary>
	/// Does nothing unless the source group supports instances. It adds left joins from the main
	/// query's rows, through the link-to-hierarchy group, to the instance group. It also adds a NOT
	/// EXISTS filter on instance rows of the same structure that already have the given structure
	/// type. sourceGroup.ObjectsInstancesData must already be set.
	/// </summary>
	internal static void AddInstanceTermsToImportFromStructureQuery(SelectQueryBuilder mainQuery, int structureTypeId, ParameterGroup sourceGroup, Gateway gateway)
	{
		if (!sourceGroup.SupportsObjectsInstances)
		{
			return;
		}

		ParameterGroupsGateway parameterGroupsGateway = new(gateway);

		ParameterGroup linkToHierarchyGroup = parameterGroupsGateway.GetParameterGroup(sourceGroup.ObjectsInstancesData!.LinkToHierarchyID)
		                                      ?? throw new InvalidOperationException("linkToHierarchyGroup");

		ParameterGroup instanceGroup = parameterGroupsGateway.GetParameterGroup(sourceGroup.ObjectsInstancesData!.InstancesReferenceID)
		                               ?? throw new InvalidOperationException("instanceGroup");

		DatabaseGateway database = parameterGroupsGateway.Database;

		ReadInstancesDataCore(parameterGroupsGateway, sourceGroup);

		string linkToHierarchyAlias = AliasBuilder.BuildForGroup(linkToHierarchyGroup);
		string instanceAlias = AliasBuilder.BuildForGroup(instanceGroup);

		string innerGroupAlias = _innerAliasPart + instanceAlias;
		// The link can be stored in either direction. If the instance group is the link's master,
		// instances sit on MasterID and the hierarchy side on SlaveID; otherwise the two sides
		// swap.
		bool isLinkToHierarchyMasterForReferenceData = linkToHierarchyGroup.MasterGroupId == instanceGroup.Key.Id;
		LinkSystemFields linkToHierarchyField, instancesLinkField;
		if (!isLinkToHierarchyMasterForReferenceData)
		{
			linkToHierarchyField = LinkSystemFields.MasterID;
			instancesLinkField = LinkSystemFields.SlaveID;
		}
		else
		{
			linkToHierarchyField = LinkSystemFields.SlaveID;
			instancesLinkField = LinkSystemFields.MasterID;
		}

		Join linkToHierarchyJoin = mainQuery.AddJoin(linkToHierarchyGroup, linkToHierarchyAlias, JoinType.LeftOuter);
		// The main row's hierarchy-link column is matched to the hierarchy side of the link.
		linkToHierarchyJoin.On.AddTerm(mainQuery.SelectAlias, "Ref_s_HierarchyLinkID", OperationType.Equal, linkToHierarchyJoin.Alias, linkToHierarchyField);
		DataObjectReader.AddLinkToManyConditionsTerms(linkToHierarchyGroup, linkToHierarchyAlias, isLinkToHierarchyMasterForReferenceData, mainQuery.Where, LinkSystemFields.MasterID, null, null);

		Join instanceJoin = mainQuery.AddJoin(instanceGroup, instanceAlias, JoinType.LeftOuter);
		instanceJoin.On.AddTerm(linkToHierarchyJoin.Alias, instancesLinkField, OperationType.Equal, instanceAlias, SystemFields.Id);

		// This correlated subquery selects a constant for any instance row that has the requested
		// structure type and the same StructureID as the joined instance.
		SelectQueryBuilder structureTypesQuery = SelectQueryBuilder
			.Create(instanceGroup, innerGroupAlias, database)
			.AddValueField(1, string.Empty, false)
			.WithTerm(innerGroupAlias, SystemFields.StructureTypeId, OperationType.Equal, structureTypeId)
			.WithTerm(innerGroupAlias, SystemFields.StructureID, OperationType.Equal, instanceAlias, SystemFields.StructureID);

		// Условие проверяет что в таблице строк соответствующих выбранному типу структуры для записей инстансов нет
		mainQuery.Where.AddOneOfNotExistsTerm(structureTypesQuery);
	}

	// Объекты инстансов для импорта из структуры
	public void ProcessImportFromParentStructure(int sourceStructureId, IEnumerable<int> objectsIds)
	{
		// Returns early when no ids are given or the source group does not support instances.
		if (objectsIds.IsNullOrEmpty() || !SourceGroup.SupportsObjectsInstances)
		{
			return;
		}

		// Narrows the ids to objects that have no instance yet for this structure value, so
		// existing instances are not created again.
		List<int> notImportedObjectsIds = GetImportedObjectsWithoutInstancesIds(sourceStructureId, objectsIds);

		if (notImportedObjectsIds.IsNullOrEmpty())
		{
			return;
		}

		List<SourceObjectData> sourceObjectsData = LoadSourceObjectsData(
			notImportedObjectsIds,
			new LoadSourceObjectDataContext { LoadHasChildren = false }
		);

		if (sourceObjectsData.IsNullOrEmpty())
		{
			return;
		}

		// Every loaded object gets sourceStructureId as its StructureTypeId, and its instances are
		// created under that value.
		sourceObjectsData.ForEach(x => x.StructureTypeId = sourceStructureId);

		// This call runs without the children check and without an import context.
		CreateInstancesForRootObjects(sourceObjectsData);
	}

	private List<int> GetImportedObjectsWithoutInstancesIds(int sourceStructureId, IEnumerable<int> objectsIds)
	{
		// Пример:
		// SELECT T_Main.ID
		// FROM TV_ТИП_100 AS T_Main LEFT JOIN
		// (
		// SELECT TV_202 AS ObjectsToInstancesLink
		// FROM HV_102 WHERE HV_102.TV_225 = 0 AND HV_102.TV_2 = 0
		// ) AS T_t ON T_t.ObjectsToInstancesLink = T_Main.ID
		// LEFT JOIN TV_ЭКЗЕМПЛ_101 AS T_i ON T_i.ID = T_t.ObjectsToInstancesLink
		// WHERE T_Main.TV_2 = 0 AND T_i.TV_225 = 1

		string mainAlias = AliasBuilder.BuildForGroup(SourceGroup);

		// The subquery selects a constant from the link group and is correlated to the outer
		// source row through the link's source-side field. It also requires the linked instance to
		// have StructureTypeId equal to sourceStructureId.
		const string objectsToInstancesLinkAlias = "ObjectsToInstancesLink";
		string instanceAlias = AliasBuilder.BuildForGroup(InstanceGroup);

		// The link direction decides which field holds the source object id: MasterID if the
		// source group is the link's master, otherwise SlaveID.
		bool isLinkMasterForReferenceData = LinkToObjectGroup.MasterGroupId == SourceGroup.Key.Id;
		SelectQueryBuilder queryBuilder = SelectQueryBuilder
			.Create(LinkToObjectGroup, objectsToInstancesLinkAlias, Database)
			.AddValueField(1, string.Empty, true)
			.WithTerm(
				objectsToInstancesLinkAlias,
				isLinkMasterForReferenceData ? LinkSystemFields.MasterID : LinkSystemFields.SlaveID,
				OperationType.Equal,
				mainAlias,
				SystemFields.Id
			)
			.WithTerm(
				instanceAlias,
				SystemFields.StructureTypeId,
				OperationType.Equal,
				sourceStructureId
			);

		ParameterGroup linkGroup = LinkToObjectGroup;
		string linkAlias = objectsToInstancesLinkAlias;
		bool isLinkReferenceMaster = isLinkMasterForReferenceData;
		TermBlock linkJoinConditions = queryBuilder.Where;
		LinkSystemFields linkJoinPositionField = LinkSystemFields.MasterID;
		// A desktop id is passed to the link conditions only when the source group supports
		// desktops; otherwise it is null.
		int? desktopId = SourceGroup.SupportsDesktop ? ClientViewId : null;
		DataObjectReader.AddLinkToManyConditionsTerms(linkGroup, linkAlias, isLinkReferenceMaster, linkJoinConditions, linkJoinPositionField, null, desktopId);

		// The instance is joined on the opposite side of the link from the source object.
		Join instanceJoin = queryBuilder.AddJoin(InstanceGroup, instanceAlias, JoinType.LeftOuter);
		instanceJoin.On.AddTerm(objectsToInstancesLinkAlias, isLinkMasterForReferenceData ? LinkSystemFields.SlaveID : LinkSystemFields.MasterID,
			OperationType.Equal, instanceAlias, SystemFields.Id);

		// The outer query returns the distinct given ids for which the subquery finds no linked
		// instance of this structure type.
		SelectQueryBuilder notImportedObjectsQuery = SelectQueryBuilder
			.Create(SourceGroup, mainAlias, Database)
			.Distinct(true)
			.AddField(mainAlias, SystemFields.Id)
			.WithOneOfTerm(mainAlias, SystemFields.Id, objectsIds);
		notImportedObjectsQuery.Where.AddOneOfNotExistsTerm(queryBuilder);

		return notImportedObjectsQuery.Get<List<int>>();
	}
}
