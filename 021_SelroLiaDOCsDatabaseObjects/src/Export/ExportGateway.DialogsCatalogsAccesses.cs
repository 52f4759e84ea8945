/*
 * Writes the hierarchy links, dialogs, catalogs and access rights of the references held in
 * LinkedObjects to a TextDataWriter, as one part of the export gateway. Each reference section is
 * opened by WriteGroupHeader and closed with WriteEndObject. WriteExternalObjects is called with
 * data gathered from dialog pages or catalog folder filters before the dialogs or catalogs
 * themselves are written. The export modes (DialogsMode, IncludeViews, IncludeAccesses,
 * ObjectsMode, EncryptionMode) choose what gets written. An async section that runs to its end
 * adds LinkedObjects.Count * 10 to Counter and calls OutputAsync without forcing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Catalogs;
using SelroLia.DOCs.Data.Dialogs;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Common.TextSerializers;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.DatabaseObjects.Export.Objects;
using ReferenceHierarchy = SelroLia.DOCs.DatabaseObjects.Gateways.ReferenceHierarchy;

namespace SelroLia.DOCs.DatabaseObjects.Export
{
	public partial class ExportGateway : Gateway, IExportDataSettings
	{
		private void ExportLinks(TextDataWriter writer, ParameterGroup group, ParameterGroupCollection groups, ExportDataSettings settings)
		{
			// CanExportBySettings can replace settings through its out parameter, so the
			// serializer below gets the adjusted value, not the caller's.
			if (!CanExportBySettings(settings, ExportDataLinkType.HierarchyGroup, out settings))
				return;

			// A group collection without a HierarchyTable group cannot be exported here and stops
			// the export with ExportException.
			var hierarchyGroup = groups.FirstOrDefault(g => g.GroupType == ParameterGroupType.HierarchyTable) ?? throw new ExportException();

			ReferenceLinkedObjects referenceObjects;

			// Links are only written for hierarchies that have an entry in LinkedObjects under the
			// hierarchy group id.
			if (!LinkedObjects.TryGetValue(hierarchyGroup.Key.Id, out referenceObjects))
				return;

			var links = LoadLinks(referenceObjects, group, hierarchyGroup);

			if (links.Count == 0)
				return;

			writer.WriteStartArray("Links");

			// Every parameter of every link is encrypted in a separate pass that finishes before
			// the first link is serialized.
			foreach (HierarchyLinkData linkData in links)
			{
				foreach (var parameter in linkData.Parameters)
				{
					parameter.Encrypt(Database.Certificates);
				}
			}

			foreach (HierarchyLinkData linkData in links)
			{
				HierarchyLinkDataSerializer.Serialize(linkData, settings, writer, this);
			}

			writer.WriteEndArray();
		}

		List<HierarchyLinkData> LoadLinks(ReferenceLinkedObjects referenceObjects, ParameterGroup masterGroup, ParameterGroup hierarchyGroup)
		{
			var data = referenceObjects;

			// The first call stores the loaded list in CachedLinks and later calls for the same
			// entry reuse it, whatever masterGroup they pass. An empty list is cached too, so
			// ExportLinks returns at its Count check without loading again.
			var links = data.CachedLinks ?? ( data.CachedLinks = LoadLinksCore(referenceObjects, masterGroup, hierarchyGroup) );

			return links;
		}

		List<HierarchyLinkData> LoadLinksCore(ReferenceLinkedObjects referenceObjects, ParameterGroup masterGroup, ParameterGroup hierarchyGroup)
		{
			// The session lives only for the loading below and is disposed before the list is
			// returned.
			using (new DatabaseSession(Database))
			{
				// Encryption support is switched on only when the export mode is Decrypted.
				ComplexHierarchyReferenceGateway gateway = new ComplexHierarchyReferenceGateway(this, masterGroup, hierarchyGroup)
				{
					EncryptionSupported = EncryptionMode == ExportEncryptionMode.Decrypted
				};

				// Each id of the reference entry starts as a bare HierarchyLinkData holding only
				// its Id. GetLinks then returns the list that replaces it, with user parameters
				// loaded.
				List<HierarchyLinkData> links = referenceObjects.Select(id => new HierarchyLinkData
				{
					Id = id
				}).ToList();

				links = gateway.GetLinks(links, loadUserParameters: true);
				ReferenceHierarchy.LinksReader.FillLinkedData(gateway, links);

				// The extra nomenclature step runs only for the system nomenclature hierarchy
				// group and only when there are links.
				if (links.Count > 0 && hierarchyGroup.Key.Guid == SystemParameterGroups.NomenclatureHierarchy)
				{
					PrepareNomenclatureHierarchy(links, hierarchyGroup);
				}

				return links;
			}
		}

		private void PrepareNomenclatureHierarchy(List<HierarchyLinkData> links, ParameterGroup hierarchyGroup)
		{
			var structureTypesGateway = new StructureTypesGateway(this);

			var linkIds = new List<int>();
			linkIds.AddRange(links.Select(l => l.Id));
			// Structure types for all links are fetched in one call. A link with no entry in the
			// result keeps its current StructureTypes.
			var structureTypes = structureTypesGateway.GetStructureTypes(linkIds);
			foreach (var link in links)
			{
				if (structureTypes.TryGetValue(link.Id, out var types))
					link.StructureTypes = types;
			}

			// Each of these five parameters is looked up by a fixed Guid in the hierarchy group. A
			// parameter the group lacks yields id 0.
			var nomenclatureObjectTypeParameterId = hierarchyGroup.Parameters.Find(new Guid("b4e703b3-0ada-4d99-8082-67a9e17045c5"))?.Key.Id ?? 0;
			var baseUnitIndicatorParameterId = hierarchyGroup.Parameters.Find(new Guid("61add554-c287-4113-9fdf-313ea9022f1a"))?.Key.Id ?? 0;
			var countOfBaseUnitsInUnitParameterId = hierarchyGroup.Parameters.Find(new Guid("9eb8b883-76a5-49b2-bdcc-4a1a2cc764af"))?.Key.Id ?? 0;
			var productsCatalogueIndicatorParameterId = hierarchyGroup.Parameters.Find(new Guid("e56d2f86-11e1-4312-ad75-ca3f15896717"))?.Key.Id ?? 0;
			var categoryParameterId = hierarchyGroup.Parameters.Find(new Guid("801aea6e-8bed-47f9-b5dd-47cf88ceb9e5"))?.Key.Id ?? 0;

			// The removal runs only when at least one of the five parameters was found. Every link
			// then has each of the five ids passed to RemoveParameter.
			if (nomenclatureObjectTypeParameterId != 0 || baseUnitIndicatorParameterId != 0 || countOfBaseUnitsInUnitParameterId != 0 || productsCatalogueIndicatorParameterId != 0 || categoryParameterId != 0)
			{
				foreach (var link in links)
				{
					link.RemoveParameter(nomenclatureObjectTypeParameterId);
					link.RemoveParameter(baseUnitIndicatorParameterId);
					link.RemoveParameter(countOfBaseUnitsInUnitParameterId);
					link.RemoveParameter(productsCatalogueIndicatorParameterId);
					link.RemoveParameter(categoryParameterId);
				}
			}
		}

		private async ValueTask ExportDialogsAsync(TextDataWriter writer)
		{
			// With DialogsMode None no array is written, but Counter and OutputAsync below still
			// run.
			if (DialogsMode != ExportDialogsMode.None)
			{
				writer.WriteStartArray("ReferenceDialogs");

				DialogsGateway gateway = new DialogsGateway(this);

				foreach (KeyValuePair<int, ReferenceLinkedObjects> pair in LinkedObjects)
				{
					var referenceId = pair.Key;

					// References whose group fails CanExportObjectsGroup, or whose entry is marked
					// ObjectsOnly, get no dialogs section.
					if (!CanExportObjectsGroup(GroupsGateway.GetParameterGroup(referenceId, true)))
						continue;

					if (pair.Value?.ObjectsOnly ?? false)
						continue;

					ExportDataReferenceSettings settings = pair.Value?.StructureSettings;
					// When the reference's structure settings list dialog groups, only those
					// groups and their pages are kept below. Without that list every non-empty
					// dialog data is exported unchanged.
					ExportDialogGroupSettings[] ds = settings?.DialogGroups;

					ParameterGroupCollection groups = pair.Value.ParameterGroupTree;
					ParameterGroup masterGroup = groups.GetMasterGroup() ?? throw new InvalidOperationException("GetMasterGroup");
					WriteGroupHeader(writer, masterGroup, true);

					List<ParameterGroupDialogData> dataList = new List<ParameterGroupDialogData>();
					List<string> externalObjects = new List<string>();

					foreach (ParameterGroup group in groups)
					{
						// Only Reference, Table and HierarchyTable groups can carry dialog data
						// here; other group types are skipped.
						if (!(
							group.GroupType == ParameterGroupType.Reference ||
							group.GroupType == ParameterGroupType.Table ||
							group.GroupType == ParameterGroupType.HierarchyTable
							))
						{
							continue;
						}

						DialogType? dialogType = null;

						// Client and web modes request one dialog type. Any other mode leaves
						// dialogType null for GetDialogData.
						switch (DialogsMode)
						{
							case ExportDialogsMode.ClientDialogs:

								dialogType = DialogType.Windows;
								break;

							case ExportDialogsMode.WebDialogs:

								dialogType = DialogType.Web;
								break;
						}

						// settings.Classes only acts as a switch here. The ids passed come from
						// the reference's own ReferenceClasses, and without Classes the argument
						// is null.
						List<int> classes = settings?.Classes != null ? pair.Value.ReferenceClasses.Classes.Select(c => c.Key.Id).ToList() : null;

						ParameterGroupDialogData dialogData = gateway.GetDialogData(group.Key.Id, true, dialogType, true, classes);

						if (ds != null && !dialogData.IsEmpty)
						{
							// The collections are copied with ToArray so that items can be removed
							// from the live collections while looping.
							foreach (var dialog in dialogData.Dialogs.ToArray())
							{
								var dialogGroups = dialog.Groups.ToArray();

								foreach (var dialogGroup in dialogGroups)
								{
									// A dialog group is removed when its id matches no Id in the
									// settings list.
									if (ds.FirstOrDefault(dg => dg.Id == dialogGroup.Key.Id) is null)
									{
										dialog.Groups.Remove(dialogGroup);
									}
								}
							}

							var dialogPages = dialogData.Pages.ToArray();
							for (int i = 0; i < dialogPages.Length; i++)
							{
								var dialogPage = dialogPages[i];

								// A page stays only if at least one settings entry lists its id in
								// DialogPages. For example, with pages 4 and 9 and settings
								// listing only page 4, page 9 is removed.
								IEnumerable<ExportDialogGroupSettings> dgs = ds.Where(dg => dg.DialogPages.Contains(dialogPage.Key.Id));

								if (dgs is null || !dgs.Any())
								{
									dialogData.Pages.Remove(dialogPage);
								}
							}

							// Data left empty after filtering is dropped, so a reference can end
							// up with a header and no Dialogs elements.
							if (!dialogData.IsEmpty)
								dataList.Add(dialogData);
						}
						else
						{
							if (!dialogData.IsEmpty)
								dataList.Add(dialogData);
						}
					}

					foreach (var data in dataList)
					{
						foreach (DialogPage page in data.Pages)
						{
							// The DataXml and FilterData of each kept page are collected. They are
							// passed to WriteExternalObjects, which runs before any Dialogs
							// element is written.
							externalObjects.Add((String)page.DataXml);

							externalObjects.Add(page.FilterData);
						}
					}

					WriteExternalObjects(writer, groups, externalObjects);

					foreach (ParameterGroupDialogData data in dataList)
					{
						writer.WriteStartElement("Dialogs");
						writer.Serialize(data);
						writer.WriteEndElement();
					}

					writer.WriteEndObject();
				}

				writer.WriteEndArray();
			}

			Counter += (LinkedObjects.Count * 10);
			await OutputAsync(writer, force: false);
		}

		private async ValueTask ExportCatalogsAsync(TextDataWriter writer)
		{
			// Without IncludeViews the method returns before writing anything and before touching
			// Counter.
			if (!IncludeViews)
				return;

			writer.WriteStartArray("ReferenceCatalogs");

			CatalogsGateway gateway = new CatalogsGateway(this);
			foreach (KeyValuePair<int, ReferenceLinkedObjects> pair in LinkedObjects)
			{
				var referenceId = pair.Key;

				if (!CanExportObjectsGroup(GroupsGateway.GetParameterGroup(referenceId, true)))
					continue;

				// A null entry or an ObjectsOnly entry is skipped, as in the dialogs export.
				if (pair.Value is null || pair.Value.ObjectsOnly)
					continue;

				ParameterGroupCollection groups = pair.Value.ParameterGroupTree;
				ParameterGroup masterGroup = groups.GetMasterGroup() ?? throw new InvalidOperationException("GetMasterGroup");
				WriteGroupHeader(writer, masterGroup, true);

				List<Catalog> catalogs = gateway.GetReferenceCatalogs(pair.Key, true).Values.ToList();
				List<string> externalObjects = new List<string>();
				foreach (Catalog catalog in catalogs)
				{
					foreach (CatalogFolder folder in catalog.Folders)
					{
						// Only non-empty folder filters are collected for WriteExternalObjects.
						if (!String.IsNullOrEmpty(folder.Filter))
							externalObjects.Add(folder.Filter);

						// When objects are not exported at all, folder object lists are cleared,
						// so catalogs are written without them.
						if (ObjectsMode == ExportObjectsMode.None && folder.Objects != null)
							folder.Objects.Clear();
					}
				}

				WriteExternalObjects(writer, groups, externalObjects);

				writer.WriteStartArray("Catalogs");

				foreach (Catalog catalog in catalogs)
				{
					// Folder ids must be unique, since ToDictionary throws on a duplicate key.
					// GetLevel is given a lookup into this dictionary to resolve other folders by
					// id.
					var catalogLevels = catalog.Folders.ToDictionary(folder => folder.Key.Id, folder => new CatalogFolderInfo { Folder = folder });
					// Folders are sorted by their level in the folder tree just before serialization,
					// so a parent is written before its children (import maps parents first).
					catalog.Folders.Sort((firstFolder, secondFolder) =>
					{
						// The comparison subtracts the two folders' GetLevel values, so a folder
						// with a lower level sorts first. For example, levels 2 and 0 give 2,
						// which puts the second folder ahead.
						return catalogLevels[firstFolder.Key.Id].GetLevel(id => catalogLevels[id]) - catalogLevels[secondFolder.Key.Id].GetLevel(id => catalogLevels[id]);
					});

					writer.Serialize(catalog);
				}

				writer.WriteEndArray();
				writer.WriteEndObject();
			}
			writer.WriteEndArray();

			Counter += (LinkedObjects.Count * 10);
			await OutputAsync(writer, force: false);
		}

		private async ValueTask ExportAccessesAsync(TextDataWriter writer)
		{
			// Access rights are written only when IncludeAccesses is set.
			if (!IncludeAccesses) return;

			// This query is lazy. It is filtered again when enumerated in the per-reference loop
			// further down.
			var objects = LinkedObjects.Where(o => o.Value != null && !o.Value.ObjectsOnly);

			// Zero keys are left out of the reference ids, and an export with no remaining id
			// writes nothing.
			int[] referenceIds = objects.Select(o => o.Key).Where(id => id != 0).Distinct().ToArray();

			if (referenceIds.Length == 0)
				return;

			AccessGateway gateway = new AccessGateway(this);

			// The first flag is true for ObjectsMode None or Specified. The second is true for
			// every mode except None; for example, Specified sets both flags.
			var accessesToExport = ObjectsMode.OneOf(ExportObjectsMode.None, ExportObjectsMode.Specified);
			var usersAccessesToExport = ObjectsMode != ExportObjectsMode.None;

            List<Access> accesses = gateway.GetAccesses(referenceIds, accessesToExport, usersAccessesToExport);

            //если есть настройки объектов, которые нужно экспортировать, то из accesses исключаются ненужные записи.
            foreach (var o in LinkedObjects)
            {
                // When a reference's structure settings list specific access ids, every access of
                // that reference not in that list is dropped from the shared accesses list; other
                // references' accesses are left as they are.
                if (o.Value.StructureSettings is ExportDataReferenceSettings settings && settings.Accesses != null && settings.Accesses.Count > 0)
                {
					foreach(var access in accesses.ToArray())
						if(access.ReferenceId == o.Key && !settings.Accesses.Contains(access.AccessId))
							accesses.Remove(access);
            	}
			}

            // Access ids from stages are added only if no loaded access already has that id. Their
            // zero ReferenceId matches no reference with a nonzero key, but they still count
            // toward the AccessGroups keys.
            if (_accessesFromStages != null)
            {
                accesses.AddRange(_accessesFromStages.Where(st => !accesses.Any(a => a.AccessId == st)).Select(st => new Access()
                {
                    AccessId = st,
                    UserId = 0,
                    LinkId = 0,
                    ObjectId = 0,
                    ReferenceId = 0
                }));
            }

			Dictionary<int, List<AccessFilter>> filters = new Dictionary<int, List<AccessFilter>>();
			// Every exported reference gets a filters entry, even when its list is empty.
			foreach (int referenceId in referenceIds)
			{
				filters.Add(referenceId, gateway.GetAccessFilters(referenceId, false));
			}

            if (accesses.IsEmpty() && filters.IsEmpty())
				return;

			writer.WriteStartElement("ReferenceAccesses");

			// Keys of the distinct access ids are written as AccessGroups before any per-reference
			// data.
			List<GuidKey> accessGroupKeys = gateway.GetGuidKeys(accesses.Select(a => a.AccessId).Distinct().ToArray());
			GuidKeySerializer.Serialize(writer, "AccessGroups", accessGroupKeys);

			writer.WriteStartArray("UserAccessGroups");
			foreach (GuidKey key in accessGroupKeys)
			{
				// A key with no group stops the export. Only groups whose SystemType is Account
				// are serialized into UserAccessGroups.
				AccessGroup group = gateway.GetGroup(key) ?? throw new InvalidOperationException("GetGroup");
				if (group.SystemType == SystemObjectType.Account) // Исключить группу "Локальные учетные записи".
					writer.Serialize(group);
			}
			writer.WriteEndArray();

			List<int> userIds = new List<int>();
			// User ids come from both the accesses and the access filters, with 0 excluded. They
			// are de-duplicated before their keys are written as UserGroups, and the section is
			// written only when at least one id was found.
			userIds.AddRange(accesses.Select(access => access.UserId).Where(userId => userId != 0));

			foreach (var pair in filters.Values)
			{
				userIds.AddRange(pair.Select(filter => filter.UserId).Where(userId => userId != 0));
			}

			if (userIds.Count > 0)
			{
				ParameterGroup usersGroup = new ParameterGroupsGateway(this).GetParameterGroup(SystemParameterGroups.Users);

				ReferenceGateway usersReferenceGateway = new ReferenceGateway(this, usersGroup);

				List<GuidKey> userGroupKeys = usersReferenceGateway.GetGuidKeys(userIds.Distinct().ToArray());
				GuidKeySerializer.Serialize(writer, "UserGroups", userGroupKeys);
			}

			// Only positive link ids are kept. Their parameter groups' keys are written as
			// ParameterGroups.
			var linkIds = accesses.Where(access => access.LinkId > 0).Select(access => access.LinkId).ToHashSet();

			if (linkIds.Count > 0)
			{
				ParameterGroupsGateway paramGroupGateway = new ParameterGroupsGateway(this);

				var paramGroups = paramGroupGateway.GetParameterGroups(linkIds, false);
				var paramGroupKeys = paramGroups.Select(group => group.Key);
				GuidKeySerializer.Serialize(writer, "ParameterGroups", paramGroupKeys);
			}

			// In JSON the Objects array is opened at the first exported reference and closed at
			// the end only if it was opened. No empty array is written when every reference is
			// skipped.
			bool isFirst = true;

			foreach (KeyValuePair<int, ReferenceLinkedObjects> pair in objects)
			{
				if(CanExportObjectsGroup(GroupsGateway.GetParameterGroup(pair.Key, true)))
                {
                    var masterGroup = pair.Value.ParameterGroupTree.GetMasterGroup() ?? throw new InvalidOperationException("GetMasterGroup");

                    Access[] objectAccesses = accesses.Where(a => a.ReferenceId == pair.Key).ToArray();
                    // With None, only reference-wide accesses (ObjectId 0) are kept. With
                    // SpecifiedAndChildren or All, object accesses are kept only for objects in
                    // the entry. For example, ObjectIds 0, 15 and 22, with only 15 in the entry,
                    // keep 0 and 15. Other modes keep the list as loaded.
                    switch (ObjectsMode)
                    {
                        case ExportObjectsMode.None:
                            { // Исключить доступы к конкретным объектам.
                                objectAccesses = objectAccesses.Where(a => a.ObjectId == 0).ToArray();
                                break;
                            }
                        case ExportObjectsMode.SpecifiedAndChildren:
                        case ExportObjectsMode.All:
                            { // Исключить доступы к определенным группам объектов.
                                objectAccesses = objectAccesses.Where(a => a.ObjectId == 0 || pair.Value.Contains(a.ObjectId)).ToArray();
                                break;
                            }
                    }

                    if (isFirst && writer.IsJson)
                    {
                        isFirst = false;
                        writer.WriteStartArray("Objects");
                    }

                    WriteGroupHeader(writer, masterGroup, true);

                    writer.WriteStartArray("Accesses");
                    foreach (Access access in objectAccesses)
                    {
                        writer.Serialize(access);
                    }
                    writer.WriteEndArray();

                    // AccessFilters is written only for references that have at least one filter.
                    if (filters.TryGetValue(pair.Key, out List<AccessFilter> fi) && fi.Count > 0)
                    {
                        writer.WriteStartArray("AccessFilters");

                        foreach (AccessFilter filter in fi)
                        {
                            writer.Serialize(filter);
                        }

                        writer.WriteEndArray();
                    }

                    writer.WriteEndObject();
                }
			}

			if(!isFirst)
				writer.WriteEndArray();

			writer.WriteEndElement();

			// For example, three entries in LinkedObjects add 30 to Counter. The early returns
			// above skip this step.
			Counter += (LinkedObjects.Count * 10);
			await OutputAsync(writer, force: false);
		}
	}
}
