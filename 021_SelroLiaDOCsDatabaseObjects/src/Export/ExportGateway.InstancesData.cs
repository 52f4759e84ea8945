/*
 * Sets the export's hierarchy-link GUID path on each exported instance, reads load settings and
 * group filters, and writes product structure details. FillObjectsInstancesData finds each
 * object's first hierarchy link, walks its parent chain with GetInstancePathToRoot, and maps the
 * link ids on that chain to GUIDs. Instances whose chain leaves the loaded set, or whose link GUID
 * is missing, are finished by ReadNotFoundInstancesPaths. That method runs the recursive SQL from
 * BuildInstancesPathsQuery to climb the remaining parents in the database. CreateLoadSettings and
 * GetGroupsForLoadSettings depend on the gateway's export settings (ObjectsMode, the Include
 * flags, HasSettings, LinkedObjects).
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.TextSerializers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Export.Objects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;

namespace SelroLia.DOCs.DatabaseObjects.Export
{
	/// <summary>
	/// Провайдер выгрузки объектов
	/// </summary>
	public partial class ExportGateway : Gateway, IExportDataSettings
	{
		/// <summary>
		/// Only objects that have a link in the LinkToHierarchyID group get a path through the
		/// chain walk. All others get an empty list, so every object leaves with a non-null
		/// InstanceObjectHierarchyLinksPath unless an exception is thrown.
		/// </summary>
		private void FillObjectsInstancesData(DatabaseGateway database, ParameterGroup group, List<ReferenceDataObject> referenceObjects)
		{
			ParameterGroupsGateway groupsGateway = new ParameterGroupsGateway(database, null);
			// The load must fill group.ObjectsInstancesData, because its master reference id and
			// link group id drive everything below.
			groupsGateway.LoadObjectsInstancesData(group);
			if (group.ObjectsInstancesData == null)
			{
				throw new InvalidOperationException("ObjectsInstancesData not loaded, Group: " + group.Key.Guid);
			}

			// The hierarchy group whose link ids and GUIDs are queried comes from the gateway
			// built over the master reference group.
			ParameterGroup masterGroup = groupsGateway.GetParameterGroup(group.ObjectsInstancesData.MasterReferenceID, true);
			ComplexHierarchyReferenceGateway hierarchyReferenceGateway = new ComplexHierarchyReferenceGateway(groupsGateway, masterGroup);

			ParameterGroup hierarchyGroup = hierarchyReferenceGateway.HierarchyGroup;

			HashSet<int> hierarchyLinkIdList = new HashSet<int>();
			Dictionary<int, int> parentsToHierarchyMap = new Dictionary<int, int>();
			Dictionary<int, ReferenceDataObject> instances = new Dictionary<int, ReferenceDataObject>();

			// ToDictionary throws on duplicate object ids. This lookup of all loaded objects is
			// what the parent walk climbs through.
			Dictionary<int, ReferenceDataObject> referenceObjectDictionary = referenceObjects.ToDictionary(x => x.Key.Id);
			foreach (var referenceObject in referenceObjects)
			{
				GroupObjects<int> hierarchyLink = referenceObject.Links?.FirstOrDefault(x => x.GroupId == group.ObjectsInstancesData.LinkToHierarchyID);
				if (hierarchyLink?.Objects.IsNullOrEmpty() ?? true)
				{
					referenceObject.InstanceObjectHierarchyLinksPath = new List<Guid>();
					continue;
				}

				// When an object has several hierarchy links, only the first one is used.
				int hierarchyLinkId = hierarchyLink.Objects.First();

				hierarchyLinkIdList.Add(hierarchyLinkId);
				parentsToHierarchyMap.Add(referenceObject.Key.Id, hierarchyLinkId);
				instances.Add(referenceObject.Key.Id, referenceObject);
			}

			Dictionary<int, Guid> knownHierarchyLinksGuidMap = null;
			// The query runs only when at least one link id was collected. Otherwise an empty map
			// stands in so the lookups below still work.
			if (!hierarchyLinkIdList.IsNullOrEmpty())
			{
				knownHierarchyLinksGuidMap = SelectQueryBuilder.Create(hierarchyGroup, database)
					.AddField(SystemFields.LinkId)
					.AddField(SystemFields.LinkGuid)
					.WithOneOfTerm(SystemFields.LinkId, hierarchyLinkIdList)
					.ExecuteDictionary<int, Guid>(0, 1, true, true);
			}
			else
			{
				knownHierarchyLinksGuidMap = new Dictionary<int, Guid>();
			}

			// Caches the path per record id, shared across all instances, so common ancestors are
			// walked once.
			Dictionary<int, (List<int> RecordIdsPath, bool IsFullPath)> notPermittedInstancesPaths = new Dictionary<int, (List<int> RecordIdsPath, bool IsFullPath)>();

			// A null RecordIdsPath marks a complete chain with a missing link GUID. A non-null one
			// holds the partial chain that still has to be extended from the database.
			Dictionary<int, (ReferenceDataObject Instance, List<int> RecordIdsPath)> notFoundInstancesPaths = new Dictionary<int, (ReferenceDataObject Instance, List<int> RecordIdsPath)>();

			foreach (KeyValuePair<int, ReferenceDataObject> pair in instances)
			{
				(List<int> RecordIdsPath, bool IsFullPath) result = GetInstancePathToRoot(pair.Key, referenceObjectDictionary, notPermittedInstancesPaths);
                List<int> recordIdsPath = result.RecordIdsPath;
                bool isFullPath = result.IsFullPath;
                if (isFullPath)
				{

					List<Guid> hierarchyLinksPath = new List<Guid>();
					foreach (int rid in recordIdsPath)
					{
						// Records on the chain without their own hierarchy link add nothing to the
						// path.
						if (!parentsToHierarchyMap.TryGetValue(rid, out int instanceRid))
						{
							continue;
						}
						if (knownHierarchyLinksGuidMap.TryGetValue(instanceRid, out Guid instanceHLGuid))
						{
							hierarchyLinksPath.Add(instanceHLGuid);
						}
						else if (!notFoundInstancesPaths.ContainsKey(pair.Key))
						{
							notFoundInstancesPaths.Add(pair.Key, (Instance: pair.Value, RecordIdsPath: null));
						}
					}
					pair.Value.InstanceObjectHierarchyLinksPath = hierarchyLinksPath;
				}
				else
				{
					notFoundInstancesPaths.Add(pair.Key, (Instance: pair.Value, RecordIdsPath: recordIdsPath));
				}

				
			}
			if (!notFoundInstancesPaths.IsNullOrEmpty())
			{
				ReadNotFoundInstancesPaths(database, notFoundInstancesPaths, knownHierarchyLinksGuidMap, parentsToHierarchyMap, group, hierarchyGroup, groupsGateway);
			}
		}
		/// <summary>
		/// Возвращает путь до корня в виде записей ИО, а так же флаг о полноте пути
		/// </summary>
		/// <returns>(путь в виде идентификаторов записей ИО, признак корректного пути до корня)</returns>
		private static (List<int> RecordIdsPath, bool IsFullPath) GetInstancePathToRoot(int id, Dictionary<int, ReferenceDataObject> itemDict, Dictionary<int, (List<int> RecordIdsPath, bool IsFullPath)> pathsCache)
		{
			// Results are cached only for ids found in itemDict. A miss returns (null, false)
			// without caching.
			if (pathsCache.TryGetValue(id, out var cachedPath))
			{
				return pathsCache[id];
			}

			if (!itemDict.TryGetValue(id, out var recordAPI))
			{
				return (null, false);
			}

			ReferenceDataObject referenceObjectValue = itemDict[id];

			// The walk stops at a root (ParentId 0, a full path) or at a parent outside the loaded
			// set (a partial path that starts at this record).
			if (referenceObjectValue.ParentId == 0 || !itemDict.ContainsKey(referenceObjectValue.ParentId))
			{
				List<int> path = new List<int> { id };
				(List<int> RecordIdsPath, bool IsFullPath) result = (RecordIdsPath: path, IsFullPath: referenceObjectValue.ParentId == 0);
				pathsCache[id] = result;
				return result;
			}
			// The recursion depth equals the chain length through loaded records.
			var parentPath = GetInstancePathToRoot(referenceObjectValue.ParentId, itemDict, pathsCache);
			if (parentPath.RecordIdsPath == null)
			{
				return (null, false);
			}
			// Copies the parent's path before appending, so cached lists stay unchanged and the
			// path runs root first, ending at this id.
			List<int> fullPath = new List<int>(parentPath.RecordIdsPath) { id };
			(List<int> RecordIdsPath, bool IsFullPath) fullResult = (RecordIdsPath: fullPath, parentPath.IsFullPath);
			pathsCache[id] = fullResult;
			return fullResult;
		}
		private void ReadNotFoundInstancesPaths(DatabaseGateway database, Dictionary<int, (ReferenceDataObject Instance, List<int> RecordIdsPath)> notFoundInstancesPaths, Dictionary<int, Guid> knownHierarchyLinksGuidMap, Dictionary<int, int> parentsToHierarchyMap, ParameterGroup group, ParameterGroup hierarchyGroup, ParameterGroupsGateway groupsGateway)
		{
			// Each query row holds the instance id, a hierarchy link GUID and a step number, read
			// by position in that order.
			SelectQueryBuilder instancesPathsQuery = BuildInstancesPathsQuery(database, notFoundInstancesPaths, group, hierarchyGroup, groupsGateway);

			Dictionary<int, List<(int stepId, Guid hierarchyLinkGuid)>> qIdToOrderedHierarchyLinksPathMap = new Dictionary<int, List<(int stepId, Guid hierarchyLinkGuid)>>();

			using (new DatabaseSession(database))
			using (var reader = instancesPathsQuery.ExecuteReader())
			{
				while (reader.Read())
				{
					int fieldIndex = 0;

					int instanceRecordId = reader.GetInt32(fieldIndex++);
					List<(int stepId, Guid hierarchyLinkGuid)> hierarchyLinksPath = qIdToOrderedHierarchyLinksPathMap.GetOrAdd(instanceRecordId, () => new List<(int, Guid)>());

					Guid hierarchyLinkGuid = reader.GetGuid(fieldIndex++);
					int stepNumber = reader.GetInt32(fieldIndex++);

					hierarchyLinksPath.Add((stepNumber, hierarchyLinkGuid));
				}
			}
			foreach (KeyValuePair<int, (ReferenceDataObject Instance, List<int> RecordIdsPath)> ritem in notFoundInstancesPaths)
			{


				int instanceRid = ritem.Key;
				ReferenceDataObject instance = ritem.Value.Instance;
				List<int> recordIdsPath = ritem.Value.RecordIdsPath;
				if (qIdToOrderedHierarchyLinksPathMap.TryGetValue(instanceRid, out var resultPathOrdered))
				{
					// A higher step is a farther ancestor, so a descending sort gives root-first
					// order, matching the in-memory paths.
					instance.InstanceObjectHierarchyLinksPath = resultPathOrdered
						.OrderByDescending(item => item.stepId)
						.Select(x => x.hierarchyLinkGuid)
						.ToList();
					
				}
				// Only partial chains carry record ids. Their loaded records' links are appended
				// after the database part.
				if (!recordIdsPath.IsNullOrEmpty())
				{
					if (instance.InstanceObjectHierarchyLinksPath.IsNullOrEmpty())
					{
						instance.InstanceObjectHierarchyLinksPath = new List<Guid>();
					}
					List < Guid > tail = instance.InstanceObjectHierarchyLinksPath;
					// When the path holds more than the instance, the database walk started at its
					// first record, so that record's link is already among the links read above.
					foreach (int rid in recordIdsPath.Count > 1 ? recordIdsPath.Skip(1) : recordIdsPath)
					{
						if (!parentsToHierarchyMap.TryGetValue(rid, out int instanceRidTailLink))
						{
							continue;
						}
						// A link id whose GUID was not returned by the first query adds nothing to
						// the path.
						if (knownHierarchyLinksGuidMap.TryGetValue(instanceRidTailLink, out Guid instanceHLGuidTailLink))
						{
							tail.Add(instanceHLGuidTailLink);
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds a recursive query with two CTEs. InstancesIdsCTE holds one constant row per
		/// queued instance with the record to start from. RecursivePathSearchCTE climbs parents
		/// from there, emitting each step's hierarchy link GUID and step number.
		/// </summary>
		private SelectQueryBuilder BuildInstancesPathsQuery(DatabaseGateway database, Dictionary<int, (ReferenceDataObject Instance, List<int> RecordIdsPath)> notFoundInstancesPaths, ParameterGroup group, ParameterGroup hierarchyGroup, ParameterGroupsGateway groupsGateway)
		{
			// Throws when the LinkToHierarchyID link group cannot be loaded.
			ParameterGroup referencesListGroup = groupsGateway.GetParameterGroup(group.ObjectsInstancesData.LinkToHierarchyID, true) ?? throw new InvalidOperationException("LinkToHierarchyID");
			string instancesIdsTableAlias = Table("InstancesIdsCTE", true);
			string recursivePathSearchTableAlias = Table("RecursivePathSearchCTE", true);

			string recursivePathSearchTableInstanceIdField = Field("InstanceId");
			string instancesIdsTableLastParentIdField = Field("LastParentId");
			string recursivePathSearchTableParentIdField = Field("ParentId");
			string recursivePathSearchTableHLGuidField = Field("hierarchyLinkGuid");
			string recursivePathSearchTableStepIdField = Field("StepId");

			string instancesGroupTableAlias = AliasBuilder.BuildForGroup(group);
			string hierarchyGroupTableAlias = AliasBuilder.BuildForGroup(hierarchyGroup);
			string listGroupTableAlias = AliasBuilder.BuildForGroup(referencesListGroup);


			LinkSystemFields masterLinkField;
			LinkSystemFields slaveLinkField;
			// Chooses which link column points at the instance records. When the link group's
			// master is not the instances group, the instance side is SlaveID and the hierarchy
			// side is MasterID.
			if (referencesListGroup.MasterGroupId != group.Key.Id)
			{
				masterLinkField = LinkSystemFields.SlaveID;
				slaveLinkField = LinkSystemFields.MasterID;
			}
			else
			{
				masterLinkField = LinkSystemFields.MasterID;
				slaveLinkField = LinkSystemFields.SlaveID;
			}

			// The outer select returns InstanceId, hierarchyLinkGuid and StepId, the column order
			// ReadNotFoundInstancesPaths reads. It filters ParentId against the database's null
			// value string.
			SelectQueryBuilder recursiveQuery = SelectQueryBuilder.Create(recursivePathSearchTableAlias, recursivePathSearchTableAlias, database, false, true)
				.AddField(recursivePathSearchTableAlias, recursivePathSearchTableInstanceIdField)
				.AddField(recursivePathSearchTableAlias, recursivePathSearchTableHLGuidField).AddField(recursivePathSearchTableAlias, recursivePathSearchTableStepIdField)
				.WithTerm(recursivePathSearchTableAlias, recursivePathSearchTableParentIdField, OperationType.Is, database.ValuesManager.NullValueString);

			var instancesIdsCTE = recursiveQuery.CreateRecursiveQuery(instancesIdsTableAlias)
				.AddField(recursivePathSearchTableInstanceIdField).AddField(instancesIdsTableLastParentIdField);

			// The constant builder gets the row count up front and a flag that is off only for
			// Oracle.
			var initialSearchQuery = ConstantSelectQueryBuilder.Create(instancesIdsTableAlias, database, notFoundInstancesPaths.Count, database.DatabaseServer != DatabaseServerType.Oracle);
			foreach (KeyValuePair<int, (ReferenceDataObject Instance, List<int> RecordIdsPath)> pair in notFoundInstancesPaths)
			{
				initialSearchQuery.SetFieldValue(recursivePathSearchTableInstanceIdField, pair.Key);
				List<int> path = pair.Value.RecordIdsPath;
				ReferenceDataObject referenceObject = pair.Value.Instance;
				// With no path, or a path of only the instance, the climb starts at the instance's
				// parent. Otherwise it starts at the topmost loaded ancestor, whose own link then
				// comes from the database. Example: [B, C] starts at B, while [C] starts at C's
				// parent.
				int lastParentId = path.IsNullOrEmpty() ? referenceObject.ParentId : (path.First() == referenceObject.Key.Id ? referenceObject.ParentId : path.First());
				initialSearchQuery.SetFieldValue(instancesIdsTableLastParentIdField, lastParentId);
			}
			instancesIdsCTE.RecursiveUnion.AddSelectQuery(initialSearchQuery, true);


			// The anchor step reads the start record and its link GUID as step 1. Its RealId
			// becomes the ParentId the recursive step climbs from.
			var recursiveStepQuery = SelectQueryBuilder.Create(instancesIdsTableAlias, instancesIdsTableAlias, database, false, true)
				.AddField(instancesIdsTableAlias, recursivePathSearchTableInstanceIdField)
				.AddField(instancesGroupTableAlias, SystemFields.RealId, recursivePathSearchTableParentIdField).AddField(hierarchyGroupTableAlias, SystemFields.LinkGuid, recursivePathSearchTableHLGuidField)
				.AddValueField(1, recursivePathSearchTableStepIdField, false);

			// The left outer joins still give a row, with null columns, when the start record, its
			// link or the hierarchy row is missing.
			recursiveStepQuery.AddJoin(group, instancesGroupTableAlias, JoinType.LeftOuter).On.AddTerm(instancesIdsTableAlias, instancesIdsTableLastParentIdField, OperationType.Equal, instancesGroupTableAlias, SystemFields.RealId);
			recursiveStepQuery.AddJoin(referencesListGroup, listGroupTableAlias, JoinType.LeftOuter).On.AddTerm(listGroupTableAlias, masterLinkField, OperationType.Equal, instancesGroupTableAlias, SystemFields.RealId);
			recursiveStepQuery.AddJoin(hierarchyGroup, hierarchyGroupTableAlias, JoinType.LeftOuter).On.AddTerm(listGroupTableAlias, slaveLinkField, OperationType.Equal, hierarchyGroupTableAlias, SystemFields.LinkId);

			// Each recursive step moves from a record to its parent, taking the parent's link GUID
			// and raising the step by one. It stops where ParentId is 0.
			SelectQueryBuilder endResultQuery = SelectQueryBuilder.Create(group, instancesGroupTableAlias, database)
					.AddField(recursivePathSearchTableAlias, recursivePathSearchTableInstanceIdField)
					.AddField(instancesGroupTableAlias, SystemFields.ParentId, recursivePathSearchTableParentIdField)
					.AddField(hierarchyGroupTableAlias, SystemFields.LinkGuid, recursivePathSearchTableHLGuidField)
					.AddValueField(Field(recursivePathSearchTableAlias, recursivePathSearchTableStepIdField) + " + 1", recursivePathSearchTableStepIdField, false)
					.WithTerm(instancesGroupTableAlias, SystemFields.ParentId, OperationType.NotEqual, 0);

			endResultQuery.AddTemporaryTableJoin(recursivePathSearchTableAlias, recursivePathSearchTableAlias, JoinType.LeftOuter).On
				.AddTerm(instancesGroupTableAlias, SystemFields.RealId, OperationType.Equal, recursivePathSearchTableAlias, recursivePathSearchTableParentIdField);

			endResultQuery.AddJoin(referencesListGroup, listGroupTableAlias, JoinType.LeftOuter)
				.On.AddTerm(listGroupTableAlias, masterLinkField, OperationType.Equal, instancesGroupTableAlias, SystemFields.ParentId);
			endResultQuery.AddJoin(hierarchyGroup, hierarchyGroupTableAlias, JoinType.LeftOuter).On.AddTerm(listGroupTableAlias, slaveLinkField, OperationType.Equal, hierarchyGroupTableAlias, SystemFields.LinkId);
			// The anchor and the recursive step are combined with UNION ALL, as a recursive CTE
			// requires.
			recursiveStepQuery.All = true;
			recursiveStepQuery.AddUnion(true).AddSelectQuery(endResultQuery, true);
			recursiveQuery.CreateRecursiveQuery(recursivePathSearchTableAlias)
				.AddField(recursivePathSearchTableInstanceIdField).AddField(recursivePathSearchTableParentIdField).AddField(recursivePathSearchTableHLGuidField).AddField(recursivePathSearchTableStepIdField)
				.RecursiveUnion.AddSelectQuery(recursiveStepQuery, true);

			return recursiveQuery;
		}

		/// <summary>
		/// The groups are filtered by GetGroupsForLoadSettings, and local parameters are excluded.
		/// </summary>
		private DataLoadSettings CreateLoadSettings(ParameterGroup group, ParameterGroupCollection groups)
		{
			DataLoadSettings loadSettings = new DataLoadSettings(GetGroupsForLoadSettings(group, groups))
			{
				LoadParameters = { ExcludeLocalParameters = true }
			};

			// In All mode, States is cleared unless the group is Macros, RevisionNamingRules,
			// Configurators or ApplicabilityInProducts with its matching Include flag on. In those
			// cases the default states are kept.
			if (ObjectsMode == ExportObjectsMode.All)
			{
				if (!IncludeMacros
					|| (group.Key.Guid != SystemParameterGroups.Macros)
					)
				{
					if (!IncludeRevisionNamingRules
						|| (group.Key.Guid != SystemParameterGroups.RevisionNamingRules)
						)
					{
						if (!IncludeConfigurators
							|| (group.Key.Guid != SystemParameterGroups.Configurators)
							)
						{
							if (!IncludeProductsApplicability
								|| (group.Key.Guid != SystemParameterGroups.ApplicabilityInProducts)
								)
							{
								loadSettings.States.Clear();
							}
						}
					}
				}

			}

			// Prototype is added after any clearing, so it always holds when IncludePrototypes is
			// set.
			if (IncludePrototypes)
			{
				loadSettings.States.Add(ReferenceDataObject.States.Prototype);
			}

			return loadSettings;
		}

		/// <summary>
		/// Without export settings the full collection is returned as is. Otherwise only link
		/// groups touching masterGroup are filtered, and all other groups pass through.
		/// </summary>
		private List<ParameterGroup> GetGroupsForLoadSettings(ParameterGroup masterGroup, ParameterGroupCollection groups)
		{
			if (!HasSettings)
			{
				return groups;
			}

			var groupsForLoadSettings = new List<ParameterGroup>(groups.Count);

			foreach (ParameterGroup group in groups)
			{
				LinkVisibility linkVisibility;

				if (group.GroupType == ParameterGroupType.Link)
				{
					// When masterGroup is both master and slave of the link, only this master-side
					// branch is checked.
					if (masterGroup.Key.Id == group.MasterGroupId)
					{
						linkVisibility = group.LinkVisibility;
						if (linkVisibility != LinkVisibility.Anywhere &&
							linkVisibility != LinkVisibility.MasterOnly)
						{
							continue;
						}

						// Links of type AnyReference are kept regardless of LinkedObjects. Other
						// types need the group on the far end to be among the linked objects.
						if (group.LinkType != LinkType.AnyReference &&
							!LinkedObjects.ContainsKey(group.SlaveGroupId))
						{
							continue;
						}
					}
					else if (masterGroup.Key.Id == group.SlaveGroupId)
					{
						linkVisibility = group.LinkVisibility;
						if (linkVisibility != LinkVisibility.Anywhere &&
							linkVisibility != LinkVisibility.SlaveOnly)
						{
							continue;
						}

						if (group.LinkType != LinkType.AnyReference &&
							!LinkedObjects.ContainsKey(group.MasterGroupId))
						{
							continue;
						}
					}
				}

				groupsForLoadSettings.Add(group);
			}
			return groupsForLoadSettings;
		}

		private static void FillLoadSettings(ParameterGroup group, DataLoadSettings loadSettings, List<int> range)
		{
			// Replaces any earlier SearchTerms, so only the id range filter (the ids among the range) applies.
			loadSettings.SearchTerms = new TermGroup(TermGroupItemType.Default);
			loadSettings.SearchTerms.AddTerm(group.Key.Id, SystemFields.Id, OperationType.Equal, range);
		}

		private void WriteProductsStructuresObjects(TextDataWriter writer, IReadOnlyCollection<int> objectsIds)
		{
			// The nomenclature gateway supports encryption only when the export mode is Decrypted.
			ComplexHierarchyReferenceGateway nomenclatureGateway = new ComplexHierarchyReferenceGateway(this, GroupsGateway.GetParameterGroup(SystemParameterGroups.Nomenclature, true))
			{
				EncryptionSupported = EncryptionMode == ExportEncryptionMode.Decrypted,
			};

			ProductStructuresGateway psGateway = new ProductStructuresGateway(nomenclatureGateway);

			// Excluded links are fetched once per object id and kept even when empty. Entries with
			// no excluded links are skipped when writing.
			var productStructureDetails = objectsIds.Select(o => new ProductStructureExcludedLink()
			{
				Id = o,
				ExcludedLinks = psGateway.GetExcludedLinks(o),
			}).ToArray();

			// Added links from all objects are flattened into one array.
			var addedLinks = objectsIds.SelectMany(psGateway.GetAddedLinks).ToArray();

			//Если все пустые и нет добавленных связей, то ничего не пишется
			if (!productStructureDetails.Any(o => o.ExcludedLinks.Count > 0) && addedLinks.Length == 0)
				return;

			writer.WriteStartElement("ProductStructureDetails");
			writer.WriteStartArray("ExcludedLinks");
			foreach (var link in productStructureDetails.Where(link => link.ExcludedLinks.Count > 0))
			{
				writer.WriteStartObject("ExcludedLink");
				writer.WriteAttribute("PSId", link.Id);
				writer.WriteForcedArray("Links", link.ExcludedLinks);
				writer.WriteEndObject();
			}

			writer.WriteEndArray();

			writer.WriteStartArray("AddedLinks");
			foreach (var link in addedLinks)
			{
				// Each added link's parameters are encrypted with the database certificates before
				// serialization.
				foreach (Parameter parameter in link.Parameters)
				{
					parameter.Encrypt(Database.Certificates);
				}

				HierarchyLinkDataSerializer.Serialize(link, null, writer, this);
			}
			writer.WriteEndArray();

			writer.WriteEndElement();
		}
	}
}
