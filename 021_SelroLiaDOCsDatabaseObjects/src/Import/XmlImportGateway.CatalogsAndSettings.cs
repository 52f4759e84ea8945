/*
 * Maps Guid keys from an imported XML archive to objects that already exist in the database:
 * parameter groups, parameters, signature types, stages and classes. Each match is registered in
 * the ImportContext. The file also reads the archive's catalog, view-settings and dialog sections.
 * Each section reader walks repeated reference header elements and maps each header Guid through
 * the context. Every item is then either collected in context.ExternalData or saved through a
 * gateway. The reader must be consumed in matching start and end pairs, and two of the section
 * readers end by awaiting OnProcess.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Exceptions;
using SelroLia.DOCs.Common.TextSerializers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Catalogs;
using SelroLia.DOCs.Data.Dialogs;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources.Strings;
using SelroLia.DOCs.ServerSetup.Configuration;

namespace SelroLia.DOCs.DatabaseObjects.Import
{
	public partial class XmlImportGateway : ImportGateway
	{
		#region Методы

		/// <summary>
		/// Регистрация внешних групп параметров
		/// </summary>
		private void RegisterExternalGroups(List<GuidKey> keys, ImportContext context, bool throwIfNotFound)
		{
			if (keys.IsNullOrEmpty())
			{
				return;
			}

			// A key counts as still unresolved when FindOldObject returns 0, so only unmapped
			// Guids are sent to the gateway query.
			IEnumerable<Guid> groupGuids = keys.Where(key => context.FindOldObject(key.Guid) == 0).Select(key => key.Guid);
			var groups = ParameterGroupsGateway.GetParameterGroups(groupGuids, false, false, true, true);

			// The exception is raised only when the query returns no group at all. A partial match
			// registers the groups it found and leaves the other keys unmapped. The message lists
			// every key passed in, including ones already mapped.
			if (throwIfNotFound && groups.Count == 0)
			{
				List<string> strings = keys.Select(key => $"[Id: {key.Id}] Guid: '{key.Guid}'").ToList();
				string str = string.Join(Environment.NewLine, strings);
				string reason = string.Format(Texts.RegisterExternalGroupsError, Environment.NewLine, str);
				throw new InvalidStructureException(reason);
			}

			foreach (ParameterGroup group in groups)
			{
				// keys.Find takes the first key with the group's Guid, and that key is registered
				// as complete with the database id of the group.
				context.RegisterCompleteImportedObject(keys.Find(key => key.Guid == group.Key.Guid), group.Key.Id, ImportedObjectType.ParameterGroup);
			}

			// For schema versions below 14001, if the obsolete link group was not returned from
			// the database, its key is registered under its own archive id so later lookups still
			// resolve it. SingleOrDefault throws if that Guid occurs more than once in keys.
			if (context.SchemaVersion < 14001 && groups.All(x => x.Key.Guid != ObsoleteUsingInStructuresLinkGuid))
			{
				GuidKey externalKey = keys.SingleOrDefault(x => x.Guid == ObsoleteUsingInStructuresLinkGuid);
				if (externalKey is not null)
				{
					context.RegisterCompleteImportedObject(externalKey, externalKey.Id, ImportedObjectType.ParameterGroup);
				}
			}
		}

		/// <summary>
		/// Регистрация внешних параметров
		/// </summary>
		private void RegisterExternalParameters(List<GuidKey> keys, ImportContext context)
		{
			if (keys.IsNullOrEmpty())
			{
				return;
			}

			IEnumerable<Guid> parameterGuids = keys.Where(key => context.FindOldObject(key.Guid) == 0).Select(key => key.Guid);
			ParameterInfoCollection parametersList = ParametersGateway.GetParameters(parameterGuids);

			// Every unmapped key gets a registration. A Guid that is not found in parametersList
			// is registered with id 0.
			foreach (Guid guid in parameterGuids)
			{
				ParameterInfo parameter = parametersList.Find(guid);
				context.RegisterCompleteImportedObject(keys.Find(key => key.Guid == guid), parameter?.Key.Id ?? 0, ImportedObjectType.Parameter);
			}
		}

		/// <summary>
		/// Loads all signature types once. For each unmapped key, it registers the key as existing
		/// and, when a type with the same Guid exists, also registers the pair of database id and
		/// Guid as new.
		/// </summary>
		private void RegisterExternalSignatures(List<GuidKey> keys, ImportContext context)
		{
			if (keys.IsNullOrEmpty())
			{
				return;
			}
			
			SignatureTypeGateway signatureTypesGateway = new(this);
			var signatureTypes = signatureTypesGateway.GetSignatureTypes();

			try
			{
				// ModeSwitched is raised for the whole loop and lowered in finally, so an
				// exception during registration does not leave the counter raised.
				context.ModeSwitched++;
				foreach (GuidKey key in keys)
				{
					if (context.FindOldObject(key.Guid) == 0)
					{
						context.RegisterExistingImportedObject(key, ImportedObjectType.SignatureType);
						SignatureType signatureType = signatureTypes.FirstOrDefault(st => st.Key.Guid == key.Guid);
						if (signatureType is not null)
						{
							context.RegisterNewImportedObject(new(signatureType.Key.Id, key.Guid), ImportedObjectType.SignatureType);
						}
					}
				}
			}
			finally
			{
				context.ModeSwitched--;
			}
		}
		
		/// <summary>
		/// Uses the same pattern as RegisterExternalSignatures, applied to scheme stages: it loads
		/// all stages once, registers each unmapped key as existing, and adds a new mapping when a
		/// stage with that Guid exists.
		/// </summary>
		private void RegisterExternalStages(List<GuidKey> keys, ImportContext context)
		{
			if (keys.IsNullOrEmpty())
			{
				return;
			}
			
			SchemeStageGateway stageGateway = new(this);
			var stages = stageGateway.GetStages();

			try
			{
				context.ModeSwitched++;
				foreach (GuidKey key in keys)
				{
					if (context.FindOldObject(key.Guid) == 0)
					{
						context.RegisterExistingImportedObject(key, ImportedObjectType.Stage);
						var stage = stages.FirstOrDefault(st => st.Key.Guid == key.Guid);
						if (stage is not null)
						{
							context.RegisterNewImportedObject(new(stage.Key.Id, key.Guid), ImportedObjectType.Stage);
						}
					}
				}
			}
			finally
			{
				context.ModeSwitched--;
			}
		}

		/// <summary>
		/// Only the class keys that the database returns are registered, each with its database id.
		/// Guids with no matching class stay unmapped.
		/// </summary>
		private void RegisterExternalClasses(List<GuidKey> keys, ImportContext context)
		{
			if (keys.IsNullOrEmpty())
			{
				return;
			}

			var classGuids = keys.Where(key => context.FindOldObject(key.Guid) == 0).Select(key => key.Guid).ToList();
			List<GuidKey> allExistingGuids = ClassesGateway.GetClassesKeys(classGuids);
			foreach (GuidKey readenKey in allExistingGuids)
			{
				context.RegisterCompleteImportedObject(keys.Find(key => key.Guid == readenKey.Guid), readenKey.Id, ImportedObjectType.Class);
			}
		}

		/// <summary>
		/// Writes the imported private folder prototype id into each reference parameter group
		/// collected in the context. All updates are queued into one batch inside a single database
		/// session.
		/// </summary>
		private void UpdateReferencePrivateFolderPrototypes(ImportContext context)
		{
			if (context.ReferencePrivateFolderPrototypes.IsNullOrEmpty())
			{
				return;
			}

			using (new DatabaseSession(Database))
			{
				Batch batch = new(Database);
				foreach (ReferencePrivateFolderPrototype referencePrivateFolderPrototype in context.ReferencePrivateFolderPrototypes)
				{
					// A reference group that cannot be found aborts the whole update with
					// InvalidOperationException before anything in the batch is executed.
					ParameterGroup parameterGroup = ParameterGroupsGateway.GetParameterGroup(referencePrivateFolderPrototype.ReferenceGuid, true) ?? throw new InvalidOperationException(nameof(referencePrivateFolderPrototype.ReferenceGuid));
					using (new ContextModeSwitch(context, parameterGroup))
					{
						// The new prototype id is resolved while the context is switched to this
						// reference group. A result of 0 or less means no mapping exists, and that
						// group is skipped.
						int privateFolderPrototypeId = context.FindNewObject(referencePrivateFolderPrototype.NewPrototypeId, referencePrivateFolderPrototype.ReferenceGuid);
						if (privateFolderPrototypeId <= 0)
						{
							continue;
						}

						UpdateQueryBuilder updateBuilder = UpdateQueryBuilder.Create(SystemTables.ParameterGroups, Database);

						updateBuilder.SetFieldValue(Fields.ParameterGroups.PrivateFolderPrototypeID, privateFolderPrototypeId);
						updateBuilder.Where.AddTerm(Fields.ParameterGroups.PK, "=", parameterGroup.Key.Id);

						batch.AddQuery(updateBuilder);
					}
				}

				// The parameter group cache is cleared only after the batch runs, so cached groups
				// are reloaded with the new prototype ids. An empty batch leaves the cache
				// untouched.
				if (!batch.IsEmpty)
				{
					batch.Execute("UpdatePrivateFolderPrototypes", System.Data.IsolationLevel.Unspecified);
					ParameterGroupCache.Clear();
				}
			}
		}

		private void ImportCatalogs(TextDataReader reader, ImportContext context)
		{
			// В более старых версиях можно было импортировать только справочники ссылок
			if (_currentSchemaVersion < 28)
			{
				return;
			}

			if (!reader.ReadStartArray("ReferenceCatalogs"))
			{
				return;
			}

			CatalogsGateway catalogsGateway = new(this);
			// first keeps the new Guid of the first reference header and is passed to
			// ReadElementsFromExternalLinkedNode for every later header as well.
			Guid first = Guid.Empty;

			// Тегом ReferenceCatalogs можно несколько раз обернуть тег External, что регламентировано XSD. При этом, конкретное число таких тегов возможно только предсказать
			while (reader.IsObject(_referenceHeaderElementName))
			{
				Guid referenceGuid = ReadGroupHeader(reader, true);
				Guid newReferenceGuid = context.FindNewGuid(referenceGuid);

				if (first == Guid.Empty)
				{
					first = newReferenceGuid;
				}

				ReadElementsFromExternalLinkedNode(reader, context, first);

				// The group is loaded by its new Guid, while oldReferenceId is the context's
				// mapping for the same Guid. Catalog ids are remapped from the old id and saved
				// under group.Key.Id.
				ParameterGroup group = ParameterGroupsGateway.GetParameterGroup(newReferenceGuid, true);
				int oldReferenceId = context.FindOldObject(newReferenceGuid);

				if (reader.ReadStartElement("Catalogs"))
				{
					while (reader.IsObject("Catalog"))
					{
						var catalog = reader.Deserialize<Catalog>();

						using (new ContextModeSwitch(context, group))
						{
							// A non-null ExternalData means catalogs are only collected, under the
							// group's Guid. Otherwise each catalog is saved at once.
							if (context.ExternalData is not null)
							{
								context.ExternalData[group.Key.Guid].Catalogs.Add(catalog);
							}
							else
							{
								UpdateCatalog(group.Key.Id, oldReferenceId, catalog, context, catalogsGateway);
							}
						}
					}
					// Closes the Catalogs element. The next ReadEndElement closes the reference
					// header, keeping the reader aligned for the next loop check.
					reader.ReadEndElement();
				}

				reader.ReadEndElement();
			}

			reader.ReadEndArray();
		}

		private static void UpdateCatalog(int referenceId, int oldReferenceId, Catalog catalog, ImportContext context, CatalogsGateway catalogsGateway)
		{
			// Remapping must come before saving, so the catalog is stored with ids valid in this
			// database rather than the archive's ids.
			catalog.ReplaceImported(oldReferenceId, context);

			catalogsGateway.SaveCatalog(referenceId, catalog, context);
		}

		/// <summary>
		/// Импортирует настройки представлений
		/// </summary>
		/// <param name="reader">Исходный текст</param>
		/// <param name="context">Контекст импорта</param>
		private async Task ImportViewSettings(TextDataReader reader, ImportContext context)
		{
			if (!reader.IsElement)
			{
				return;
			}

			// Это для старых версий, когда выгружались настройки представлений (удвоенные элементы в файле)
			if (_currentSchemaVersion < 13 && reader.GetNextName() == "ReferenceViewSettings")
			{
				reader.Skip();
			}

			if (!reader.ReadStartArray("ReferenceSettings"))
			{
				return;
			}

			SettingsGateway settingsGateway = new(this);
			// The list stays empty unless by-settings mode supplies a Views list. An empty list
			// disables the view filter further down.
			List<Guid> bySettingsViewsGuids = new List<Guid>(1);
			Guid first = Guid.Empty;

			// Тегом ReferenceSettings можно несколько раз обернуть тег External, что регламентировано XSD. При этом, конкретное число таких тегов возможно только предсказать
			while (reader.IsObject(_referenceHeaderElementName))
			{
				Guid referenceGuid = ReadGroupHeader(reader, true);
				Guid newReferenceGuid = context.FindNewGuid(referenceGuid);

				if (first == Guid.Empty)
				{
					first = newReferenceGuid;
				}

				// при импорте по настройкам знаем точно, что настройки только для представлений
				if (context.IsBySettingsMode)
				{
					// The lookup uses first rather than the current header's Guid, so every header
					// in the section takes the view list of the first reference.
					ImportDataReferenceSettings referenceSettings = context.Settings.FirstOrDefault(s => s.ReferenceGuid == first);
					if (referenceSettings?.Views is not null)
					{
						bySettingsViewsGuids = referenceSettings.Views.ToList();
					}
				}

				ReadElementsFromExternalLinkedNode(reader, context, first);

				while (reader.IsObject("Settings"))
				{
					string settingsVersionAttribute = null;

					// The Version attribute is captured in the callback while the Settings start
					// tag is read, before its body is deserialized.
					reader.ReadStartObject("Settings", () =>
					{
						settingsVersionAttribute = reader.ReadStringAttribute("Version");
					});

					// Example: with OldDatabaseVersion 30 and Version="35", the settings of the
					// reference group and all its descendant groups are cleared before loading. A
					// missing or non-numeric Version, or an OldDatabaseVersion of 0, skips the
					// clearing.
					if (!string.IsNullOrEmpty(settingsVersionAttribute) && int.TryParse(settingsVersionAttribute, out int settingsVersion) && OldDatabaseVersion > 0 && OldDatabaseVersion < settingsVersion)
					{
						// Произошло обновление с версию старше, чем версия, с которой выгружены настройки
						// Настройки из новой версии не содержатся в архиве, и их нужно удалить (сбросить настройки), прежде чем загружать старые
						var hierarhy = ParameterGroupsGateway.GetParameterGroupTree(new GuidKey(0, newReferenceGuid), LoadChildParameterGroupsMode.All, false);
						settingsGateway.ClearReferenceSettings(hierarhy.Select(gr => gr.Key.Id));
					}

					var viewSettings = reader.Deserialize<Settings>();

					// For schema versions below 13001, an IsDefault attribute equal to "True" in
					// any letter case adds Guid.Empty to DefaultConfigurations. The Contains check
					// keeps Guid.Empty from being added twice.
					if (_currentSchemaVersion < 13001 && viewSettings.XAttributes is not null)
					{
						// Ранее представления являлись настройками со свойством IsDefault
						var isDefaultAttr = viewSettings.XAttributes.FirstOrDefault(attr => attr.Name == "IsDefault");
						if (isDefaultAttr is not null && string.Equals(isDefaultAttr.Value, true.ToString(), StringComparison.OrdinalIgnoreCase))
						{
							viewSettings.DefaultConfigurations ??= new List<Guid>(1);
							if (!viewSettings.DefaultConfigurations.Contains(Guid.Empty))
							{
								viewSettings.DefaultConfigurations.Add(Guid.Empty);
							}
						}
					}

					// Settings with empty Data are deserialized and consumed but neither saved nor
					// collected.
					if (!string.IsNullOrEmpty(viewSettings.Data))
					{
						// For schema versions below 24, FileLinkAdditionalSettings are converted
						// into class group settings and saved directly. This happens regardless of
						// IncludeViews and ExternalData.
						if (_currentSchemaVersion < 24 && viewSettings.Interface == "FileLinkAdditionalSettings")
						{
							ClassGroupSettings classGroupSettings = ClassGroupSettings.ConvertFileLinkSettings(viewSettings, context);
							if (classGroupSettings is not null)
							{
								ClassesGateway.SetClassGroupSettings(classGroupSettings);
							}
						}
						else if (IncludeViews)
						{
							// In by-settings mode, views missing from the requested list are
							// dropped, while non-view settings are kept. The end element is read
							// here because continue bypasses the ReadEndElement at the bottom of
							// the loop.
							if (context.IsBySettingsMode && bySettingsViewsGuids.Count > 0 && !bySettingsViewsGuids.Contains(viewSettings.Id) && viewSettings.IsView)
							{
								reader.ReadEndElement();
								continue;
							}

							using (new ContextModeSwitch(context, ParameterGroupsGateway.GetParameterGroup(newReferenceGuid, true)))
							{
								if (context.ExternalData is not null)
								{
									// Collected settings are stored under the first reference's
									// Guid, not under newReferenceGuid.
									context.ExternalData[first].Settings.Add(viewSettings);
								}
								else
								{
									UpdateSettings(viewSettings, context, settingsGateway);
								}
							}
						}
					}

					reader.ReadEndElement();
				}

				reader.ReadEndElement();
			}

			reader.ReadEndArray();

			// OnProcess runs only after the whole section has been read. The early returns above
			// skip it.
			await OnProcess().ConfigureAwait(false);
		}

		private void UpdateClassGroupSettings(ClassGroupSettings settings, ImportContext context)
		{
			// If the first stage of remapping returns false, the settings are not saved.
			if (!settings.ReplaceImportedFirstStage(context))
			{
				return;
			}

			// In append mode for classes, class group settings that already exist are kept and not
			// overwritten.
			if (context.IsAppendMode(AppendModeOverride.Classes) && ClassesGateway.ClassGroupSettingsExists(settings))
			{
				return;
			}

			ClassesGateway.SetClassGroupSettings(settings);
		}

		private static void UpdateSettings(Settings viewSettings, ImportContext context, SettingsGateway settingsGateway)
		{
			try
			{
				// If remapping throws InvalidOperationException, this settings item is dropped
				// silently and the rest of the import continues.
				viewSettings.ReplaceImported(context);
			}
			catch (InvalidOperationException)
			{
				return;
			}

			// In append mode for settings, an existing item with the same Id is left as it is.
			if (context.IsAppendMode(AppendModeOverride.Settings) && settingsGateway.SettingsExists(viewSettings.Id))
			{
				return;
			}

			settingsGateway.SaveSettings(viewSettings, true);
		}

		private async Task ImportDialogData(TextDataReader reader, ImportContext context)
		{
			// Диалоговые окна появились в версии 1.4
			if (_currentSchemaVersion < 14 && reader.IsElement && reader.GetNextName() == "ReferenceDialogs")
			{
				reader.Skip();
				await OnProcess().ConfigureAwait(false);
				return;
			}

			if (!reader.ReadStartArray("ReferenceDialogs"))
			{
				return;
			}

			Guid first = Guid.Empty;

			// Тегом referenceDialogs можно несколько раз обернуть тег External, что регламентировано XSD. При этом, конкретное число таких тегов возможно только предсказать
			while (reader.IsObject(_referenceHeaderElementName))
			{
				Guid referenceGuid = ReadGroupHeader(reader, true);
				Guid newReferenceGuid = context.FindNewGuid(referenceGuid);

				if (first == Guid.Empty)
				{
					first = newReferenceGuid;
				}

				ReadElementsFromExternalLinkedNode(reader, context, first);

				while (reader.IsObject("Dialogs"))
				{
					reader.ReadStartElement("Dialogs");

					// Deserialization runs with the context switched to the reference group, so
					// ids inside the dialog data are resolved against that group.
					using (new ContextModeSwitch(context, ParameterGroupsGateway.GetParameterGroup(newReferenceGuid, true)))
					{
						var parameterGroupDialogData = reader.Deserialize<ParameterGroupDialogData>();

						if (IncludeDialogs)
						{
							if (context.IsBySettingsMode)
							{
								ImportDataReferenceSettings referenceSettings = context.Settings.FirstOrDefault(s => s.ReferenceGuid == first);
								if (referenceSettings is not null)
								{
									// The replacement page collection is sized to the original
									// page count; it receives only the pages that pass both
									// filters below.
									DialogPageCollection pages = new DialogPageCollection(parameterGroupDialogData.Pages.Count);

									// Both loops iterate over ToArray copies, so removing groups
									// from dialog.Groups inside the loop does not disturb the
									// enumeration.
									foreach (Dialog dialog in parameterGroupDialogData.Dialogs.ToArray())
									{
										foreach (DialogGroup group in dialog.Groups.ToArray())
										{
											// A dialog group is kept only if it is listed in the
											// settings. When DialogGroups is null, every group is
											// kept.
											if (referenceSettings.DialogGroups is not null && referenceSettings.DialogGroups.FirstOrDefault(dg => dg.Guid == group.Key.Guid) is null)
											{
												dialog.Groups.Remove(group);
											}
										}
									}

									foreach (DialogPage page in parameterGroupDialogData.Pages.ToArray())
									{
										// A page is kept only when both checks pass. Example: with
										// DialogGroups null and a Classes entry whose mapped id
										// equals page.ClassId, both flags are true and the page is
										// kept. A null list on either side lets every page through
										// that check.
										bool containsDialogGroup = referenceSettings.DialogGroups is null || referenceSettings.DialogGroups.Any(dg => dg.DialogPages.Contains(page.Key.Guid));
										bool containsClass = referenceSettings.Classes is null || referenceSettings.Classes.Any(cl => context.FindOldObject(cl.ClassGuid) == page.ClassId);
										if (containsDialogGroup && containsClass)
										{
											pages.Add(page);
										}
									}
									parameterGroupDialogData.Pages = pages;
								}
							}

							// A non-null ExternalData means dialog data is collected under the
							// first reference's Guid. Otherwise it is saved immediately through
							// UpdateDialogData.
							if (context.ExternalData is not null)
							{
								context.ExternalData[first].Dialogs.Add(parameterGroupDialogData);
							}
							else
							{
								UpdateDialogData(parameterGroupDialogData, context);
							}
						}
					}

					reader.ReadEndElement();
				}

				reader.ReadEndElement();
			}

			reader.ReadEndArray();

			await OnProcess().ConfigureAwait(false);
		}

		#endregion
	}
}
