/*
 * Works out which extra database objects must go with an export and records their ids in a
 * LinkedObjectsCollection keyed by parameter group id. Objects already chosen are read from
 * LinkedObjects. The export modes (LinkedObjectsMode, ObjectsMode, IncludePrototypes) and
 * per-structure settings decide which Append helpers run for a reference or a link.
 * ProcessHierarchyGroup loads a reference's group tree, preloads its link groups, then sends
 * hierarchy tables and links to the matching helpers. AppendLinkedDesignContexts builds its own
 * collection and passes it to ProcessNewObjects, while the other helpers add to the caller's
 * newObjects. A set of certificate Guids kept across calls stops certificates that were already
 * found from being queried again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.DatabaseObjects.Export.Objects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.RPC;
using SelroLia.DOCs.Server.Common;

namespace SelroLia.DOCs.DatabaseObjects.Export
{
	public partial class ExportGateway : Gateway, IExportDataSettings
	{
		#region reference
		/// <summary>
		/// Обработка связей ссылочного объекта (родители, дети, прототипы, иерархические связи)
		/// </summary>
		private void FindLinkedObjectsForReference(ParameterGroup group, ParameterGroupCollection groups, ReferenceLinkedObjects referenceObjects, HashSet<int> sourceReferences, LinkedObjectsCollection newObjects, bool hasSettings, ExportDataReferenceSettings structureSettings)
		{
			// With explicit settings, the objects already chosen for this reference are copied
			// into newObjects under the group id. If the entry is missing or null, it is first
			// created with the same settings.
			if (hasSettings)
			{
				if (!newObjects.TryGetValue(group.Key.Id, out var linkedObjects) || linkedObjects == null)
					newObjects[group.Key.Id] = linkedObjects = new ReferenceLinkedObjects(referenceObjects.Settings);

				linkedObjects.AddRange(referenceObjects);
			}

			// In All mode, a group that is not a source reference goes wholesale to AppendObjects,
			// and only when there are no settings. Otherwise the per-object handling below runs
			// only when the reference has objects.
			if (LinkedObjectsMode == ExportLinkedObjectsMode.All && !sourceReferences.Contains(group.Key.Id))
			{
				if (!hasSettings)
					AppendObjects(newObjects, group, true);
			}
			else if (referenceObjects.Count > 0)
			{
				// ChildrenAdded keeps children from being appended twice for a source reference in
				// SpecifiedAndChildren mode.
				if (!hasSettings && ObjectsMode == ExportObjectsMode.SpecifiedAndChildren && sourceReferences.Contains(group.Key.Id))
					if (!referenceObjects.ChildrenAdded)
						AppendChildren(newObjects, referenceObjects, group, groups, referenceObjects.Settings, true);

				// Because && binds tighter than ||, parents are appended in two cases: in
				// Specified mode without settings, or for any complex-hierarchy group that is not
				// an objects-instances implementation and whose settings list no prototypes,
				// whatever hasSettings is.
				if (!hasSettings && ObjectsMode == ExportObjectsMode.Specified
					|| group.HierarchyType == ParameterGroupHierarchyType.Complex && !group.IsObjectsInstancesImpl && structureSettings?.Prototypes == null)
				{
					AppendParents(newObjects, referenceObjects, group, groups, referenceObjects.Settings, true);
				}

				// Prototypes are added only when there are no settings and no explicit prototype
				// list, and the group is in scope for the current linked-objects mode.
				if (!hasSettings && IncludePrototypes && structureSettings?.Prototypes == null && (LinkedObjectsMode == ExportLinkedObjectsMode.All || LinkedObjectsMode == ExportLinkedObjectsMode.All || sourceReferences.Contains(group.Key.Id)))
				{
					AppendObjects(newObjects, group, false);
				}

				// For complex hierarchies, the hierarchy links between objects that are already
				// selected are collected as well.
				if (group.HierarchyType == ParameterGroupHierarchyType.Complex)
				{
					AppendHierarchyLinksBetweenReferenceObjects(newObjects, referenceObjects, group);
				}
			}
		}
		#endregion

		#region link
		/// <summary>
		/// Обработка связей и параметров со связями
		/// </summary>
		private void FindLinkedObjectsForLink(ParameterGroup group, ParameterGroup hierarchyGroup, ParameterGroupCollection groups, int referenceId, ReferenceLinkedObjects referenceObjects, HashSet<int> sourceReferences, LinkedObjectsCollection newObjects)
		{
			ArgumentsValidator.ThrowIfParameterGroupIsNull(group);
			ArgumentsValidator.ThrowIfCollectionIsNull(groups);

			// Every link path needs the tree's master group, so a missing one stops processing
			// with an InvalidOperationException.
			var masterGroup = groups.GetMasterGroup() ?? throw new InvalidOperationException(nameof(groups.GetMasterGroup));

			// AnyReference links have no fixed slave group, so they use their own helper, and only
			// when objects exist.
			if (group.LinkType == LinkType.AnyReference)
			{
				if (referenceObjects.Count > 0)
				{
					AppendAnyReferenceObjects(masterGroup, sourceReferences, newObjects, referenceObjects, group, groups);
				}
			}
			else
			{
				var slaveGroup = GroupsGateway.GetParameterGroup(group.SlaveGroupId);
				// A local copy, so the mode can be raised for this group alone without changing
				// the gateway-wide setting.
				var exportLinkedObjectsMode = LinkedObjectsMode;

				if (masterGroup != null)
				{
					// The instances data must be loaded before the link ids below can be compared
					// with it, so a failed load is treated as an error.
					var supportsObjectsInstances = masterGroup.IsObjectsInstancesImpl || masterGroup.SupportsObjectsInstances;
					if (supportsObjectsInstances)
					{
						GroupsGateway.LoadObjectsInstancesData(masterGroup);

						if (masterGroup.ObjectsInstancesData == null)
							throw new InvalidOperationException($"ObjectsInstancesData not loaded, Group: {group.Key.Guid}");
					}

					var objectsInstancesData = masterGroup.ObjectsInstancesData;
					// A link from the products classifier to any group other than nomenclature is
					// exported in Dependencies mode, whatever mode is configured.
					if (masterGroup.Key.Guid == SystemParameterGroups.ProductsClassifier
						&& slaveGroup?.Key.Guid != SystemParameterGroups.Nomenclature)
					{
						exportLinkedObjectsMode = ExportLinkedObjectsMode.Dependencies;
					}
					else if (supportsObjectsInstances)
					{
						// If this link is one of the four links recorded in the instances data,
						// the mode is raised from None to Dependencies. Any other configured mode
						// is left as it is.
						if ((objectsInstancesData.LinkToObjectID == group.Key.Id || objectsInstancesData.LinkToHierarchyID == group.Key.Id || objectsInstancesData.LinkToInstancesMappingID == group.Key.Id || objectsInstancesData.LinkToAltRepID == group.Key.Id)
							&& exportLinkedObjectsMode == ExportLinkedObjectsMode.None)
						{
							exportLinkedObjectsMode = ExportLinkedObjectsMode.Dependencies;
						}
					}
				}

				// Links whose master is the hierarchy group are skipped here, because
				// ProcessHierarchyGroup appends those itself.
				if (hierarchyGroup == null || group.MasterGroupId != hierarchyGroup.Key.Id)
				{
					AppendLinked(sourceReferences, newObjects, referenceId, referenceObjects, group, groups, exportLinkedObjectsMode);
				}
			}
		}
		#endregion

		/// <summary>
		/// Gathers the ids of every group at the far end of an exportable link, plus exportable
		/// object-list groups. It then requests them all in one GetParameterGroups call with
		/// parameters and instances; the returned groups are not used here.
		/// </summary>
		private void PreloadLinkGroups(int referenceId, ParameterGroupCollection groups, ExportDataSettings settings)
		{
			var linkGroupsIdList = new HashSet<int>(groups.Count);
			foreach (var group in groups)
			{
				if (!CanExportBySettings(settings, group, groups, out var childSettings))
					continue;

				if (group.IsLink)
				{
					if (group.LinkType != LinkType.AnyReference)
					{
						// Takes the far end of the link. For example, a link with master 10 and
						// slave 25 yields 25 when referenceId is 10, and 10 when referenceId is
						// 25. Ids of 0 or below are ignored.
						var linkGroupId = group.SlaveGroupId != referenceId
							? group.SlaveGroupId
							: group.MasterGroupId;

						if (linkGroupId > 0)
							linkGroupsIdList.Add(linkGroupId);
					}
				}
				else if (group.IsObjectsList)
				{
					linkGroupsIdList.Add(group.Key.Id);
				}
			}

			// No link groups qualified, so the load call is skipped.
			if (linkGroupsIdList.Count == 0)
				return;

			GroupsGateway.GetParameterGroups(linkGroupsIdList,
				parameters: true,
				instances: true,
				fillSigningParametersData: IncludeSigningParameters);
		}

		private void ProcessHierarchyGroup(ParameterGroup hierarchyGroup, LinkedObjectsCollection newObjects, bool hasSettings, HashSet<int> sourceReferences)
		{
			// Hierarchy groups that have no recorded objects contribute nothing.
			var referenceObjects = LinkedObjects[hierarchyGroup.Key.Id];
			if (referenceObjects == null)
				return;

			// The hierarchy group's master is the reference whose whole group tree is walked.
			var referenceId = hierarchyGroup.MasterGroupId;
			var groups = GroupsGateway.GetParameterGroupTree(referenceId, LoadChildParameterGroupsMode.All, true);

			PreloadLinkGroups(referenceId, groups, referenceObjects.Settings);

			foreach (var group in groups)
			{
				// ссылки
				if (group.GroupType == ParameterGroupType.HierarchyTable)
				{
					// Hierarchy tables add the end objects of their links, then applicability,
					// design contexts and structure types, each only when the group supports it.
					AppendReferenceObjectsForHierarchyLinks(newObjects, group);

					// With explicit settings, applicability is added even when
					// IncludeProductsApplicability is off.
					if (group.SupportsApplicability && (IncludeProductsApplicability || hasSettings))
					{
						AppendProductsApplilcability(newObjects, group);
					}

					if (group.SupportsDesignContexts)
					{
						AppendLinkedDesignContexts(group);
					}

					if (group.SupportsStructureTypes)
					{
						AppendStructureTypes(newObjects, group);
					}
				}
				// связи
				else if (group.IsLink && group.MasterGroupId == hierarchyGroup.Key.Id)
				{
					AppendLinked(sourceReferences, newObjects, referenceId, referenceObjects, group, groups, LinkedObjectsMode);
				}
			}
		}

		/// <summary>
		/// Asks the complex hierarchy gateway for the non-recursive Between links of the group's
		/// recorded objects. The link ids are stored under the gateway's hierarchy group id, using
		/// the Link entry of the reference settings, which is null when there are no settings.
		/// </summary>
		private void AppendHierarchyLinksBetweenReferenceObjects(LinkedObjectsCollection newObjects, ReferenceLinkedObjects referenceObjects, ParameterGroup group)
		{
			ArgumentsValidator.ThrowIfParameterGroupIsNull(group);

			if (group.HierarchyType != ParameterGroupHierarchyType.Complex)
				return;

			if (!LinkedObjects.TryGetValue(group.Key.Id, out var hierarchyLinkObjects))
				return;

			var hierarchyGateway = new ComplexHierarchyReferenceGateway(this, group);
			var linksIds = hierarchyGateway.GetLinksIds(hierarchyLinkObjects, ComplexHierarchyReferenceGateway.LinksRelation.Between, recursive: false);

			var link = referenceObjects.Settings?.FindLink(ExportDataLinkType.Link);

			var hierarchyGroupId = hierarchyGateway.HierarchyGroup.Key.Id;
			foreach (var linkId in linksIds)
			{
				// The entry is created only when the first link arrives, so no empty entry is
				// added when there are no links.
				if (!newObjects.TryGetValue(hierarchyGroupId, out var linkedObjects) || linkedObjects == null)
					newObjects[hierarchyGroupId] = linkedObjects = new ReferenceLinkedObjects(link);

				linkedObjects.Add(linkId);
			}
		}
		/// <summary>
		/// For each recorded hierarchy link id, loads the link record and adds both its ParentId
		/// and ObjectId to the master reference's entry. The two ends are therefore exported with
		/// the link.
		/// </summary>
		private void AppendReferenceObjectsForHierarchyLinks(LinkedObjectsCollection newObjects, ParameterGroup group)
		{
			ArgumentsValidator.ThrowIfParameterGroupIsNull(group);

			if (group.GroupType != ParameterGroupType.HierarchyTable)
				return;

			if (!LinkedObjects.TryGetValue(group.Key.Id, out var referenceObjects) || referenceObjects == null)
				return;

			var hierarchyGateway = new ComplexHierarchyReferenceGateway(this, GroupsGateway.GetParameterGroup(group.MasterGroupId));
			var objects = referenceObjects
				.Select(id => new HierarchyLinkData { Id = id })
				.ToList();

			// The id-only list is replaced by the records that GetLinks returns, which carry the
			// parent and object ids.
			objects = hierarchyGateway.GetLinks(objects);

			var masterGroupId = hierarchyGateway.MasterGroup.Key.Id;
			LinkedObjects.TryGetValue(masterGroupId, out var masterLinkedObjects);
			// The new entry reuses the settings of the master's existing entry; these are null
			// when the master has no entry yet.
			var fromSettings = masterLinkedObjects?.Settings;

			foreach (var linkObject in objects)
			{
				if (!newObjects.TryGetValue(masterGroupId, out var linkedObjects) || linkedObjects == null)
					newObjects[masterGroupId] = linkedObjects = new ReferenceLinkedObjects(fromSettings);

				linkedObjects.Add(linkObject.ParentId);
				linkedObjects.Add(linkObject.ObjectId);
			}
		}

		#region appending additional objects

		/// <summary>
		/// Gathers the non-zero design context ids of the group's recorded objects, taken from
		/// reference records or from hierarchy link records. It loads the matching design context
		/// records and processes them at once through ProcessNewObjects instead of returning them
		/// to the caller.
		/// </summary>
		private void AppendLinkedDesignContexts(ParameterGroup group)
		{
			ArgumentsValidator.ThrowIfParameterGroupIsNull(group);

			if (!LinkedObjects.TryGetValue(group.Key.Id, out var referenceObjects) || referenceObjects == null)
				return;

			// Stops when the reference settings do not allow design contexts to be exported.
			if (!CanExportBySettings(referenceObjects.Settings, ExportDataLinkType.DesignContext, out _))
				return;

			var designContextIds = new HashSet<int>();

			var newObjects = new LinkedObjectsCollection();
			if (group.GroupType == ParameterGroupType.Reference)
			{
				var referenceGateway = new ReferenceGateway(this, group);
				foreach (var referenceObject in referenceGateway.GetRecords(referenceObjects, new DataLoadSettings()).GetObjects())
				{
					if (referenceObject.DesignContextId != 0)
					{
						designContextIds.Add(referenceObject.DesignContextId);
					}
				}
			}
			else if (group.GroupType == ParameterGroupType.HierarchyTable)
			{
				var hierarchyGateway = new ComplexHierarchyReferenceGateway(this, GroupsGateway.GetParameterGroup(group.MasterGroupId));
				var objects = referenceObjects
					.Select(id => new HierarchyLinkData { Id = id })
					.ToList();

				var items = hierarchyGateway.GetLinks(objects);
				foreach (var item in items)
				{
					if (item.DesignContextId != 0)
					{
						designContextIds.Add(item.DesignContextId);
					}
				}
			}

			// No object uses a design context, so there is nothing to load.
			if (designContextIds.Count == 0)
				return;

			var designGroupsGroup = GroupsGateway.GetParameterGroup(SystemParameterGroups.DesignContexts, parameters: true);

			// Encrypted values can be read only in Decrypted mode; the certificate and macro loads
			// below follow the same rule.
			var designContextsGateway = new ReferenceGateway(this, designGroupsGroup)
			{
				EncryptionSupported = EncryptionMode == ExportEncryptionMode.Decrypted
			};
			// Filters the design contexts group by its system Id field, using IsOneOf against the
			// collected ids.
			var loadSettings = new DataLoadSettings(designGroupsGroup)
			{
				SearchTerms = new TermGroup(TermGroupItemType.Default)
				{
					Items = new List<TermGroupItem>
					{
						new SearchTerm
						{
							First = new SearchField
							{
								PathToParameter = new List<int> { designGroupsGroup.Key.Id },
								SystemField = SystemFields.Id
							},
							Operation = OperationType.IsOneOf,
							Second = ValueListOperand.Create(designContextIds.ToList())
						}
					}
				}
			};

			var collection = designContextsGateway.GetReferenceData(loadSettings, 0, 0, false);
			if (collection.Count > 0)
			{
				// Every design context found is added with the true flag, under the design
				// contexts group id.
				var linkedObjects = newObjects.GetOrAdd(designGroupsGroup.Key.Id, () => new ReferenceLinkedObjects(true));
				collection.ForEach(obj => linkedObjects.Add(obj.Key.Id, true));
			}

			ProcessNewObjects(newObjects, true);
		}

		private void AppendCertificates(LinkedObjectsCollection newObjects, ParameterGroup group)
		{
			ArgumentsValidator.ThrowIfParameterGroupIsNull(group);

			// The certificates group is skipped, which keeps it from pulling in its own
			// certificates.
			if (group.Key.Guid == SystemParameterGroups.Certificates)
				return;

			// Created lazily and kept across calls, so certificates that were found for earlier
			// groups are not requested again.
			_parsedCertificates ??= new HashSet<Guid>();

			// Collects the certificate Guids of this group's encrypted parameters; duplicates
			// collapse in the set.
			var certificatesIds = group.Parameters.Where(x => x.Encrypted && !_parsedCertificates.Contains(x.CertificateGuid)).Select(x => x.CertificateGuid).ToHashSet();
			if (certificatesIds.Count == 0)
				return;

			var certificatesGroup = GroupsGateway.GetParameterGroup(SystemParameterGroups.Certificates, parameters: true);
			var gateway = new ReferenceGateway(this, certificatesGroup)
			{
				EncryptionSupported = EncryptionMode == ExportEncryptionMode.Decrypted
			};
			var loadSettings = new DataLoadSettings(certificatesGroup)
			{
				SearchTerms = new TermGroup(TermGroupItemType.Default)
				{
					Items = new List<TermGroupItem>
					{
						new SearchTerm
						{
							// Certificates are matched by ObjectGuid, because parameters refer to
							// them by Guid rather than by id.
							First = new SearchField
							{
								PathToParameter = new List<int> { certificatesGroup.Key.Id },
								SystemField = SystemFields.ObjectGuid
							},
							Operation = OperationType.IsOneOf,
							Second = ValueListOperand.Create(certificatesIds)
						}
					}
				}
			};
			var collection = gateway.GetReferenceData(loadSettings, 0, 0, false);
			if (collection.Count > 0)
			{
				if (!newObjects.TryGetValue(certificatesGroup.Key.Id, out var linkedObjects) || linkedObjects == null)
					newObjects[certificatesGroup.Key.Id] = linkedObjects = new ReferenceLinkedObjects(true);

				collection.ForEach(obj =>
				{
					linkedObjects.Add(obj.Key.Id, true);
					// The Guid is recorded only for certificates that were actually found, so a
					// Guid that matched nothing will be searched for again.
					_parsedCertificates.Add(obj.Key.Guid);
				});
			}
		}

		private void AppendMacros(LinkedObjectsCollection newObjects, ParameterGroup group, ExportDataReferenceSettings structureSettings)
		{
			ArgumentsValidator.ThrowIfParameterGroupIsNull(group);

			// Only Macro handlers count. A null EventHandlers list in the settings means all
			// macros, while a list keeps only the handlers it names.
			var macroGuids = new HashSet<Guid>(group.EventHandlers.Count);

			var macroIds = structureSettings?.EventHandlers;

			foreach (var handler in group.EventHandlers)
			{
				if (handler.Type != EventType.Macro)
					continue;

				// For example, with macro handlers whose Id is 3 and 7 and settings listing {7},
				// only the HandlerId of handler 7 is collected.
				if (macroIds == null || macroIds.Contains(handler.Id))
					macroGuids.Add(handler.HandlerId);
			}

			if (macroGuids.Count == 0)
				return;

			var macroesGroup = GroupsGateway.GetParameterGroup(SystemParameterGroups.Macros, parameters: true);
			var gateway = new ReferenceGateway(this, macroesGroup)
			{
				EncryptionSupported = EncryptionMode == ExportEncryptionMode.Decrypted
			};
			var loadSettings = new DataLoadSettings(macroesGroup)
			{
				SearchTerms = new TermGroup(TermGroupItemType.Default)
				{
					Items = new List<TermGroupItem>
					{
						new SearchTerm
						{
							// Macro records are matched by ObjectGuid against the handlers'
							// HandlerId values.
							First = new SearchField
							{
								PathToParameter = new List<int> { macroesGroup.Key.Id },
								SystemField = SystemFields.ObjectGuid
							},
							Operation = OperationType.IsOneOf,
							Second = ValueListOperand.Create(macroGuids.ToList())
						}
					}
				}
			};
			var collection = gateway.GetReferenceData(loadSettings, 0, 0, false);
			if (collection.Count > 0)
			{
				// The macros entry is created only when at least one macro record was found.
				if (!newObjects.TryGetValue(macroesGroup.Key.Id, out var linkedObjects) || linkedObjects == null)
					newObjects[macroesGroup.Key.Id] = linkedObjects = new ReferenceLinkedObjects(true);

				collection.ForEach(obj => linkedObjects.Add(obj.Key.Id, true));
			}
		}

		#endregion
	}
}
