/*
 * Rebuilds instance records for a batch of hierarchy links and selects instances to pass on from
 * the recycle bin, as one part of the InstancesGateway class. CreateInstancesForHierarchyLinks
 * loads source data for every child and parent id. It then calls CreateMissingParentsInStructure
 * and GetLinkedInstancesData so that each parent has instances of the structure types its links
 * need. After that it walks the top-most links and builds child instances under every parent
 * instance. Child records are gathered into one collection, written with a single AddRecords call,
 * and only then are root objects checked, while parent instances made inside the helpers are
 * written at once. RestoreObjectsFromRecycleBin is independent: it selects instance ids through
 * hierarchy and link joins and hands them to ReferenceObjectsWriter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Tables;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Database.Update;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.Server.Common;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	public partial class InstancesGateway : Gateway
	{
		/// <summary>
		/// Перестраивает экземпляры для переданной иерархии. С учетом расширенных и не расширенных структур, а также структур из разных источников.
		/// </summary>
		public void CreateInstancesForHierarchyLinks(IEnumerable<HierarchyLinkData> originalHierarchyLinks, bool checkChildrenData = false, ImportContext importContext = null)
		{
			// Null or empty input ends the call with nothing written.
			if (originalHierarchyLinks.IsNullOrEmpty()) return;

			// Keeps only links whose parent is not itself a child in the same batch, so each
			// subtree is entered once from its top and deeper links are left to the child tree
			// read. Example: links 1→2 and 2→3 leave only 1→2. The query is lazy and runs again
			// each time hierarchyLinks is enumerated.
			var hierarchyLinks = originalHierarchyLinks.Where(link => !originalHierarchyLinks.Any(anotherLink=> link.ParentId == anotherLink.ObjectId));

			var resultReferenceObjects = new ReferenceDataObjectCollection();
			
			// Both ends of every link are loaded, because the loop needs the child data and the
			// IsAdded flags of both parents and children.
			var objectsIds = originalHierarchyLinks.Select(x => x.ObjectId).Union(originalHierarchyLinks.Select(x => x.ParentId)).ToHashSet();
			
			var sourceReferenceObjectsData = LoadSourceObjectsData(objectsIds, new LoadSourceObjectDataContext { LoadLinkedInstances = true, LoadIsAddedState = SourceGroup.SupportsDesktop, ImportContext = importContext , LoadIsStandaloneField = true, LoadLinkedInstancesContext = new LoadLinkedInstancesContext { LoadInstanceLinkedHierarchy = true, LoadInstancesGroupGuid = true } });

			if (sourceReferenceObjectsData.IsNullOrEmpty()) return;

			// Runs before GetLinkedInstancesData, so parent instances of missing structure types
			// are already stored when parent instances are read.
			CreateMissingParentsInStructure(hierarchyLinks, sourceReferenceObjectsData);

			var linkedInstancesData = GetLinkedInstancesData(hierarchyLinks);

			var objectsIdsForExistingRootsCheck = new HashSet<int>();

			// ToDictionary throws if the loaded data holds the same ObjectID twice.
			var objectsWithStructureMap = sourceReferenceObjectsData.ToDictionary(g => g.ObjectID, g => g.IsAdded);

			foreach (var link in hierarchyLinks)
			{
				// Parents with no instance to attach to are skipped, since there is nowhere to
				// create the child.
				if (!linkedInstancesData.TryGetValue(link.ParentId, out var linkedInstancesWithoutCurrentLinksData) ||
				    linkedInstancesWithoutCurrentLinksData.IsNullOrEmpty()) continue;

				var sourceReferenceObject = sourceReferenceObjectsData.Find(x => x.ObjectID == link.ObjectId);

				// Also skips a child that already has an instance for this exact link id, so
				// repeated calls do not duplicate instances.
				if (sourceReferenceObject is null ||
				    sourceReferenceObject.LinkedInstancesDatas?.Any(x => x.HierarchyLinkId == link.Id) == true) continue;

				if (SourceGroup.SupportsStructureTypes)
				{
					// For an imported link, the child takes the instance group guid of its
					// instance that was built for the link it was imported from.
					if (link is ImportedHierarchyLinkData importedLink &&
					    sourceReferenceObject.LinkedInstancesDatas?.FirstOrDefault(x =>
						    x.HierarchyLinkId == importedLink.ImportedLinkID) is { } data)
						sourceReferenceObject.InstanceGroupGuid = data.InstanceGroupGuid;
				}

				// True only when the parent's IsAdded flag is set and the child's is not; a
				// missing entry counts as false.
				var linkParentAdded = objectsWithStructureMap.TryGetValue(link.ParentId, out var parentAdded) && parentAdded &&
				                      objectsWithStructureMap.TryGetValue(link.ObjectId, out var childAdded) && !childAdded;

				// The loaded object is reused as the creation template for this link, so its link
				// id, structure type and children list are overwritten here, and ChildrenData is
				// cleared before the tree read fills it.
				sourceReferenceObject.HierarchyLinkID = link.Id;
				sourceReferenceObject.ChildrenData = new List<SourceObjectData>();
				sourceReferenceObject.StructureTypeId = link.StructureTypeId;

				// Computed before RemoveAll, so it reflects linked instances of every structure
				// type.
				var modifyStandaloneProduct = sourceReferenceObject.IsStandaloneProduct &&
				                              sourceReferenceObject.LinkedInstancesDatas.IsNullOrEmpty();

				// After this only instances of the link's own structure type remain, which affects
				// the single-instance check below.
				if(SourceGroup.SupportsStructureTypes)
					sourceReferenceObject.LinkedInstancesDatas?.RemoveAll(x => x.StructureTypeId != link.StructureTypeId);

				// A child with exactly one remaining instance is queued for the root check, unless
				// its parent was added while it was not.
				if (!linkParentAdded && sourceReferenceObject.LinkedInstancesDatas?.Count == 1)
					objectsIdsForExistingRootsCheck.Add(sourceReferenceObject.LinkedInstancesDatas[0].ObjectId);

				// The checked read returns further object ids for the root check; it is used when
				// child data must be verified, the link is imported, or an import context exists.
				if (checkChildrenData || link is ImportedHierarchyLinkData || importContext != null)
					objectsIdsForExistingRootsCheck.AddRange(ReadSourceObjectChildrenTreeWithInstancesCheck(sourceReferenceObject, importContext));
				else
					ReadSourceObjectChildrenTree(sourceReferenceObject, importContext);

				// One set of child instances is created per parent instance, so a parent with
				// three instances yields three copies of the child subtree.
				foreach (var parentData in linkedInstancesWithoutCurrentLinksData)
				{
					var creationData = new InstanceCreationData(sourceReferenceObject, parentData.ObjectId);

					var instanceData = link.InstanceData;

					// Direct mapping to the given source structure instance applies when the link
					// names this parent instance, or names none (0) and the parent has only one
					// instance; otherwise InstanceCreationData keeps its default mapping.
					if (SourceGroup.SupportsStructureTypes && instanceData is not null && instanceData.SourceStructureObjectInstanceId > 0)
						if (instanceData.ParentObjectInstanceId == parentData.ObjectId || instanceData.ParentObjectInstanceId == 0 && linkedInstancesWithoutCurrentLinksData.Count == 1)
						{
							creationData.SourceStructureInstancesIds = new HashSet<int> { instanceData.SourceStructureObjectInstanceId };
							creationData.InstanceMappingType = InstancesMappingType.Direct;
						}

					resultReferenceObjects.AddRange(CreateInstancesParentObjects(creationData));
				}

				// Standalone instances are added only for a standalone product that had no linked
				// instances before this call.
				if (modifyStandaloneProduct)
				{
					var standaloneInstancesData = CreateStandaloneObjectInstances(sourceReferenceObject.ObjectID, importContext);

					if (!standaloneInstancesData.IsNullOrEmpty())
						resultReferenceObjects.AddRange(standaloneInstancesData);
				}
			}	
			
							
			// All child records from the loop are written in one batch, and root objects are
			// checked only after that write.
			InstanceReferenceGateway.AddRecords(resultReferenceObjects);
			CheckRootObjects(objectsIdsForExistingRootsCheck);
		}

		/// <summary>
		/// Creates parent instances for each structure type that a link under the parent needs but
		/// the parent has no linked instance of. Example: parent 10 with links of types 1 and 2 and
		/// an existing instance of type 1 only produces one copy of its data with type 2. A parent
		/// with no linked instances gets one copy per type. Records are written right away.
		/// </summary>
		private void CreateMissingParentsInStructure(IEnumerable<HierarchyLinkData> hierarchyLinks,
			IEnumerable<SourceObjectData> sourceReferenceObjectsData)
		{
			var hierarchyLinksParentIdToStructureTypesIdMap = hierarchyLinks.GroupBy(link => link.ParentId)
				.ToDictionary(group => group.Key, group => group.Select(link => link.StructureTypeId).ToHashSet());

			var missingStructureData = sourceReferenceObjectsData
				.Where(x => hierarchyLinksParentIdToStructureTypesIdMap.TryGetValue(x.ObjectID, out var structureTypes) &&
				            (x.LinkedInstancesDatas.IsNullOrEmpty() ||
				             structureTypes.Any(structureTypeId =>
					             !x.LinkedInstancesDatas.Any(a => a.StructureTypeId == structureTypeId))))
				.SelectMany(x =>
					hierarchyLinksParentIdToStructureTypesIdMap[x.ObjectID].Where(structureTypeId =>
						x.LinkedInstancesDatas.IsNullOrEmpty() ||
						!x.LinkedInstancesDatas.Any(a => a.StructureTypeId == structureTypeId)).Select(structureTypeId =>
						new SourceObjectData(x) { StructureTypeId = structureTypeId }));

			// missingStructureData is lazy; it is evaluated here and again in the loop below.
			if(!missingStructureData.Any()) return;

			var resultReferenceObjects = new ReferenceDataObjectCollection();

            foreach (var sourceData in missingStructureData)
				resultReferenceObjects.AddRange(CreateInstancesParentObjects(sourceData));

			InstanceReferenceGateway.AddRecords(resultReferenceObjects);
        }


        /// <summary>
        /// Получает данные по созданным экземплярам. Связь - ключ родителя, список прямых экземпляров
        /// </summary>
        private Dictionary<int, List<LinkedInstanceObjectData>> GetLinkedInstancesData(
			IEnumerable<HierarchyLinkData> hierarchyLinks)
		{
			// Without structure types, the linked instances of all parents are returned as loaded,
			// with no filtering and no creation.
			if (!SourceGroup.SupportsStructureTypes)
			{
				var parentObjectsIds = new List<int>();

				parentObjectsIds.AddRange(hierarchyLinks.Select(x => x.ParentId));

				return GetLinkedInstances(parentObjectsIds, new LoadLinkedInstancesContext());
			}

			var parentObjectsIdsWithStructures = new List<int>();

			parentObjectsIdsWithStructures.AddRange(hierarchyLinks.Select(x => x.ParentId));

			var linkedInstancesData = GetLinkedInstancesWithStructureTypes(parentObjectsIdsWithStructures);

			var resultReferenceObjects = new Dictionary<int, List<LinkedInstanceObjectData>>();

			var hierarchyLinksParentToStructureMap = hierarchyLinks.GroupBy(link => link.ParentId)
				.ToDictionary(group => group.Key, group => group.Select(link => link.StructureTypeId).ToHashSet());

			// Parents that have linked instances, but none of a type their links need, are the
			// only ones whose source data is loaded for creating new instances.
			var missingParents = linkedInstancesData.Where(parentData =>
				hierarchyLinksParentToStructureMap.TryGetValue(parentData.Key, out var currentLinkStructureTypes) &&
				!parentData.Value.Any(y => currentLinkStructureTypes.Contains(y.StructureTypeId))).Select(x => x.Key);

			var missingObjects = LoadSourceObjectsData(missingParents, new LoadSourceObjectDataContext { LoadHasChildren = false });

			foreach (var parentData in linkedInstancesData)
			{
				var currentParentId = parentData.Key;
				var currentLinkData = parentData.Value;

				if (!currentLinkData.IsNullOrEmpty() &&
				    hierarchyLinksParentToStructureMap.TryGetValue(currentParentId, out var currentLinkStructureTypes))
				{
					// Instances of the needed types are moved from the loaded list into the
					// result, and the loaded list is changed in place.
					var parentLinkData = currentLinkData.Where(x => currentLinkStructureTypes.Contains(x.StructureTypeId)).ToList();

					currentLinkData.RemoveAll(parentLinkData.Contains);

					resultReferenceObjects.GetOrAdd(currentParentId, () => new List<LinkedInstanceObjectData>()).AddRange(parentLinkData);

					// What is left are instances of other types only; when the parent is in
					// missingObjects, one new instance per needed type is created. Example: parent
					// 5 with only a type-3 instance and links of type 1 gets one new type-1
					// instance, and result[5] holds just that one.
					if(!currentLinkData.IsNullOrEmpty())
					{
						var foundSourceData = missingObjects.FirstOrDefault(x => currentParentId == x.ObjectID);

						if (foundSourceData is not null)
						{
							var copyList = currentLinkStructureTypes.Select(structureTypeId => new SourceObjectData(foundSourceData) { StructureTypeId = structureTypeId });

							var linkedObjectsData = new List<LinkedInstanceObjectData>();

							foreach (var sourceData in copyList)
							{
								// Each copy must produce exactly one record: none throws
								// InvalidOperationException, and SingleOrDefault throws on more
								// than one.
								var createdObject = CreateInstancesParentObjects(sourceData).SingleOrDefault();

								if (createdObject is null) throw new InvalidOperationException(nameof(createdObject));

								// Records are added one at a time here because the new id is
								// needed for the returned linked instance data.
								var createdObjectKey = InstanceReferenceGateway.AddRecord(createdObject);

								linkedObjectsData.Add(new LinkedInstanceObjectData(createdObjectKey.Id, sourceData.StructureTypeId));
							}

							resultReferenceObjects.GetOrAdd(currentParentId, () => new List<LinkedInstanceObjectData>()).AddRange(linkedObjectsData);
						}
					}
				}
			}

			
			// Parents whose loaded instance list was empty are absent from the result, so the
			// caller skips their links.
			return resultReferenceObjects;
		}

		/// <summary>
		/// Восстановление экземпляров по ID и их иерархий, без ID иерархии - подняит сущу и иерархию экземпляров
		/// </summary>
		public void RestoreObjectsFromRecycleBin(IEnumerable<int> objectsIds)
		{
			// Builds a distinct query of ids of instances whose Deleted field equals 0.
			var instancesAlias = AliasBuilder.BuildForGroup(InstanceGroup);

			var select = SelectQueryBuilder.Create(InstanceGroup, instancesAlias, Database)
				.Distinct()
				.AddField(instancesAlias, SystemFields.Id)
				.WithTerm(instancesAlias, SystemFields.Deleted, OperationType.Equal, 0);

			var hierarchyAlias = AliasBuilder.BuildForGroup(this.HierarchyGroup);

			// The hierarchy join keeps hierarchy rows whose Deleted value is one of the passed
			// ids.
			select.AddJoin(HierarchyGroup, hierarchyAlias, JoinType.LeftOuter)
				.On.AddOneOfTerm(hierarchyAlias, SystemFields.Deleted, objectsIds); //выбираем то для чего безусловно надо восстановить иерархию

			var linkToObjectAlias = AliasBuilder.BuildForGroup(this.LinkToObjectGroup);

			// The link-to-object join ties each instance to a hierarchy row through the link
			// system fields.
			var (_, linkSystemFields, linkToObjectJoin) = AddJoinToInstanceLink(LinkToObjectGroup, linkToObjectAlias, InstanceGroup,
					select, instancesAlias, JoinType.LeftOuter, addLinkToManyTerms: true);

			//выбираем созданные для переданных объектов экземпляры
			linkToObjectJoin
				.On.AddTerm(linkToObjectAlias, linkSystemFields, OperationType.Equal, hierarchyAlias, SystemFields.Id);

			var idsToRestore = select.Distinct(true).Get<List<int>>();

			// Nothing is written when the query finds no ids.
			if(idsToRestore.IsNullOrEmpty()) return;

			// Found ids become object keys of the instances reference and go to
			// ReferenceObjectsWriter.DeleteObjects with false as its last argument.
			ReferenceObjectsWriter.DeleteObjects(Database, ParameterGroupsGateway.Session,
				idsToRestore.Select(id => new ObjectKey(SourceGroup.ObjectsInstancesData.InstancesReferenceID, id)), false);
		}
	}
}
