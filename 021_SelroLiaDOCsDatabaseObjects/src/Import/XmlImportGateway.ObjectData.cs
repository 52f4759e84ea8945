/*
 * Writes data read from an XML import into the database and rewrites the references that imported
 * records hold, using ids and Guids already saved earlier in the import. It recreates dialog
 * pages, dialogs and dialog groups with remapped ids. It walks the external-linked-object and
 * reference-object sections of a TextDataReader and reports progress and the imported object ids
 * through OnProcess. Later steps patch nomenclature hierarchy links, the design-context and
 * structure-type fields of objects, and the configurator Guids of parameter groups. Every step
 * reads and updates the shared ImportContext, which holds the old-to-new id maps, the mode flags
 * and the leftovers collected during import.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Exceptions;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.TextSerializers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Dialogs;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerSetup.Configuration;

namespace SelroLia.DOCs.DatabaseObjects.Import
{
	/// <summary>
	/// Шлюз по работе с импортом XML
	/// </summary>
	public partial class XmlImportGateway : ImportGateway
	{
		/// <summary>
		/// Returns true when at least one page, dialog or group was newly saved rather than found
		/// by Guid. Pages go first because the second loop passes their old-to-new id map to
		/// dialogGroup.ReplaceImported, so groups can point at the saved pages.
		/// </summary>
		private bool UpdateDialogData(ParameterGroupDialogData dialogData, ImportContext context, bool forceUpdate = false)
		{
			var g = new DialogsGateway(this);
			// Maps a page id from the file to its saved id. A repeated old id would make Add
			// throw.
			var dictionary = new Dictionary<int, int>(dialogData.Pages.Count);

			// Existing elements are looked up by Guid only in dialog append mode and when the
			// update is not forced; otherwise every element is saved anew. For example,
			// forceUpdate = true skips all three Get...Id lookups.
			bool updateDialogElements = !forceUpdate && context.IsAppendMode(AppendModeOverride.Dialogs);
			// Sort indexes of groups and pages are rewritten unless append mode keeps the existing
			// page order.
			bool updateDialogSortings = !context.IsAppendMode(AppendModeOverride.DialogPageOrder);
			bool sorted = false;

			foreach (var dialogPage in dialogData.Pages)
			{
				// Taken before ReplaceImported, which can change the key, so the map is keyed by
				// the id used in the file.
				int oldDialogPageId = dialogPage.Key.Id;

				try
				{
					dialogPage.ReplaceImported(context);
				}
				catch (Exception e) when(e is InvalidOperationException || e is InvalidStructureException)
				{
					// A page that cannot be brought into this import is skipped and gets no entry
					// in the page map.
					continue;
				}

				int newDialogPageId = 0;
				if (updateDialogElements)
				{
					newDialogPageId = g.GetDialogPageId(dialogPage.Key.Guid);
				}
				// A lookup result of zero or less means not found, so the page is saved; the flag
				// passed is false only in setup mode without a user-data override.
				if (newDialogPageId <= 0)
				{
					newDialogPageId = g.SaveDialogPage(dialogPage, 0, !context.IsSetupMode || context.IsOverrideUserData).Id;
					sorted = true;
				}

				if (newDialogPageId <= 0)
				{
					// A save that yields no positive id stops the whole dialog update with an
					// exception.
					throw new InvalidStructureException(ServerResources.Strings.Texts.ErrorSavingDialogPage);
				}

				dictionary.Add(oldDialogPageId, newDialogPageId);
			}

			foreach (var dialog in dialogData.Dialogs)
			{
				// A dialog whose class or group has no mapping is skipped along with all its
				// groups.
				if (ReplaceDialogParametersFromImportContext(dialog, context))
				{
					int dialogId = 0;
					if (updateDialogElements)
					{
						dialogId = g.GetDialogId(dialog);
					}
					if (dialogId <= 0)
					{
						dialogId = g.SaveDialog(dialog).Id;
						sorted = true;
					}

					if (dialogId <= 0)
					{
						throw new InvalidStructureException(ServerResources.Strings.Texts.ErrorSavingDialog);
					}

					// The loop index doubles as the group's sort position within the dialog.
					for (int i = 0; i < dialog.Groups.Count; i++)
					{
						var dialogGroup = dialog.Groups[i];

						try
						{
							dialogGroup.ReplaceImported(context, dictionary, dialogId);
						}
						catch (Exception e) when (e is InvalidOperationException || e is InvalidStructureException)
						{
							// A group that cannot be mapped is skipped; later groups keep their
							// own index i, so positions can have gaps.
							continue;
						}

						int dialogGroupId = 0;
						if (updateDialogElements)
						{
							dialogGroupId = g.GetDialogGroupId(dialogGroup.Key.Guid);
						}
						if (dialogGroupId <= 0)
						{
							dialogGroupId = g.SaveDialogGroup(dialogGroup).Id;
							sorted = true;
						}

						if (dialogGroupId <= 0)
						{
							throw new InvalidStructureException(ServerResources.Strings.Texts.ErrorSavingDialogGroup);
						}

						if (updateDialogSortings)
						{
							g.SetDialogGroupIndex(dialogGroupId, i);
						}

						// Page membership is added even when sorting is not updated; only the
						// indexes depend on updateDialogSortings.
						g.AddPagesToGroup(dialogGroupId, dialogGroup.DialogPages);
						if (updateDialogSortings)
						{
							for (int j = 0; j < dialogGroup.DialogPages.Count; j++)
							{
								// The page's position j in the group's list becomes its sort
								// index.
								g.SetDialogPageIndex(dialogGroupId, dialogGroup.DialogPages[j], j);
							}
						}
					}
				}
			}

			return sorted;
		}

		/// <summary>
		/// Заменить идентификаторы вида диалога и группы, в которой он расположен,
		/// на идентификаторы видов диалога и групп диалогов из контекста импорта
		/// </summary>
		public static bool ReplaceDialogParametersFromImportContext(Dialog dialog, IImportContext importContext)
		{
			// The id is reset so that lookups or saves work from the Guid and data instead of the
			// file's id; the Guid is kept only in merge mode.
			dialog.Key.Id = 0;
			if (!importContext.IsMergeMode)
			{
				dialog.Key.Guid = Guid.Empty;
			}

			if (dialog.ClassId != 0)
			{
				// The class is looked up with the dialog's old group id, so this must happen
				// before GroupId is replaced below. A zero class or group id means unset and is
				// left as is.
				int newClassId = importContext.FindNewObject(dialog.ClassId, dialog.GroupId, ImportedObjectType.Class);
				if (newClassId == 0)
				{
					// A missing class mapping makes the caller skip the dialog; the key changes
					// made above remain.
					return false;
				}

				dialog.ClassId = newClassId;
			}

			if (dialog.GroupId != 0)
			{
				int newGroupId = importContext.FindNewObject(dialog.GroupId, ImportedObjectType.ParameterGroup);
				if (newGroupId == 0)
				{
					return false;
				}

				dialog.GroupId = newGroupId;
			}

			return true;
		}

		/// <summary>
		/// Returns without reporting progress when the section is absent. Each Reference gives a
		/// group Guid from its header, and its optional Objects element is read and registered
		/// against that Guid, all inside one database session.
		/// </summary>
		private async Task ImportExternalLinkedObjects(TextDataReader reader, ImportContext context)
		{
			if (!reader.ReadStartArray("ExternalLinkedObjects"))
			{
				return;
			}

			using (new DatabaseSession(Database))
			{
				while (reader.IsObject("Reference"))
				{
					var linkGroupGuid = ReadGroupHeader(reader, true);

					if (reader.ReadStartElement("Objects"))
					{
						var linkedExternalObjects = ReadExternalLinkedObjects(reader, linkGroupGuid);

						RegisterExternalObjects(linkedExternalObjects, linkGroupGuid, context);

						reader.ReadEndElement(); // "Objects"
					}

					reader.ReadEndElement(); // "Reference"
				}
			}

			reader.ReadEndArray(); // "ExternalLinkedObjects"

			// Progress is reported once, after the whole array has been read.
			await OnProcess().ConfigureAwait(continueOnCapturedContext: false);
		}

		/// <summary>
		/// For each Reference, loads the group that the file's Guid maps to and imports its
		/// objects, links and product structure details in that order, matching the order of the
		/// sections in the file. Progress is reported after each Reference.
		/// </summary>
		private async Task ImportObjectData(TextDataReader reader, ImportContext context)
		{
			if (!reader.ReadStartArray("ReferenceObjects"))
			{
				return;
			}

			while (reader.IsObject("Reference"))
			{
				var importedGroupGuid = ReadGroupHeader(reader, true);

				// In by-settings mode, a Reference whose Guid is not in the settings is skipped by
				// reading tokens up to its end element, which keeps the reader aligned for the
				// next Reference.
				if (context.IsBySettingsMode && !context.Settings.Any(s => s.ReferenceGuid == importedGroupGuid))
				{
					while (!reader.IsEndElement("Reference"))
					{
						reader.Read();
					}

					reader.ReadEndObject(); // Reference

					continue;
				}

				// FindNewObject maps the Guid from the file to the saved group id.
				var importedGroup = ParameterGroupsGateway.GetParameterGroup(context.FindNewObject(importedGroupGuid),
					true, true, true);
				var referenceClassesInfo =
					ClassesGateway.GetReferenceClasses(importedGroup.Key.Id);
				// The context mode switch covers only the three section readers and ends before
				// the closing element is read.
				using (new ContextModeSwitch(context, importedGroup))
				{
					await ImportObjectDataSectionObjects(reader, context, importedGroup, referenceClassesInfo)
						.ConfigureAwait(false);

					ImportObjectDataSectionLinks(reader, context, importedGroup);
					ImportObjectDataSectionProductStructureDetails(reader, context, importedGroup);
				}

				reader.ReadEndObject(); // Reference
				await OnProcess().ConfigureAwait(continueOnCapturedContext: false);
			}

			reader.ReadEndArray(); // ReferenceObjects
		}

		private async Task ReceiveImportedObjects(ImportContext context)
		{
			// Nothing is sent when sending is off or nothing was imported.
			if (!SendImportedObjects || context.ImportedObjects.Count == 0)
			{
				return;
			}

			// Keeps the keys of ImportedObjects and turns each object list into a list of ids,
			// dropping empty lists. For example, {3: [obj 10, obj 11], 4: []} becomes {3: [10,
			// 11]}.
			var objects = new Dictionary<int, List<int>>(context.ImportedObjects.Count);
			foreach (var kvp in context.ImportedObjects)
			{
				if (kvp.Value.Count == 0)
				{
					continue;
				}

				var list = new List<int>(kvp.Value.Count);
				foreach (var o in kvp.Value)
				{
					list.Add(o.Key.Id);
				}

				objects.Add(kvp.Key, list);
			}

			if (objects.Count == 0)
			{
				return;
			}

			await OnProcess(objects).ConfigureAwait(continueOnCapturedContext: false);
		}

		private void UpdateNomenclatureHierarchyLinks(ImportContext context)
		{
			// The flag is set before any early return, so it stays set even when no links are
			// updated.
			context.UpdateNomenclatureHierarchyLinksOperation = true;
			var nomenclatureGroup = ParameterGroupCache.Get(SystemParameterGroups.Nomenclature);
			var structureTypesGroup = ParameterGroupCache.Get(SystemParameterGroups.StructureTypes);
			if (nomenclatureGroup == null || structureTypesGroup == null)
			{
				return;
			}

			List<HierarchyLinkData> savedLinks;
			// Only links collected for the nomenclature group are processed.
			if (!context.ImportedHierarchyLinks.TryGetValue(nomenclatureGroup.Key.Id, out savedLinks))
			{
				return;
			}

			var hierarchyReferenceGateway = new ComplexHierarchyReferenceGateway(nomenclatureGroup, Database, Session);
			// Link data is updated before the structure-type check, so it runs even when the
			// method returns at the next check.
			UpdateNomenclatureHierarchyLinksLinksData(context, hierarchyReferenceGateway);

			// The result is used as the group id when mapping structure type ids below; zero stops
			// the method before any link is saved.
			int newStructureTypesGroupId = context.FindOldObject(structureTypesGroup.Key.Guid);
			int? defaultStructureTypeId = null;

			if (newStructureTypesGroupId == 0)
			{
				return;
			}

			foreach (var link in savedLinks)
			{
				var newStructureTypes = new List<int>(link.StructureTypes?.Count ?? 0);

				if (link.StructureTypes != null)
				{
					foreach (int oldStructureTypeId in link.StructureTypes)
					{
						int newStructureTypeId = context.FindNewObject(
							oldStructureTypeId, newStructureTypesGroupId, ImportedObjectType.Object);

						if (newStructureTypeId == 0)
						{
							// Every structure type listed on a link must have been imported; one
							// unmapped id aborts the update.
							throw new InvalidOperationException(
								string.Format(
									Resources.Strings.Texts.ObjectNotFoundFormat, oldStructureTypeId, structureTypesGroup.Caption));
						}

						newStructureTypes.Add(newStructureTypeId);

					}
				}

				if (newStructureTypes.Count == 0)
				{
					// The default structure type is fetched at most once and reused for every link
					// that ends up with no types. For example, a link with null StructureTypes and
					// a default id of 5 gets [5]; with a default of zero or less, its list stays
					// empty.
					defaultStructureTypeId ??= new StructureTypesGateway(this).GetDefaultStructureTypeId();

					if (defaultStructureTypeId > 0)
					{
						newStructureTypes.Add(defaultStructureTypeId.Value);
					}
				}

				link.StructureTypes = newStructureTypes;
			}

			// All remapped links are saved in one call at the end.
			hierarchyReferenceGateway.SaveLinks(savedLinks, false, true, context);
		}

		private void UpdateObjectsWithMissingConfigurationData(ImportContext context)
		{
			// Configurator Guids are updated first, even when no objects need their configuration
			// data filled in.
			UpdateConfiguratorsInReferences(context);

			var structureTypesReferenceImported = context.StructureTypesReferenceImported;
			var designContextReferenceImported = context.DesignContextReferenceImported;
			// Nothing is done unless some objects are waiting and at least one of the two
			// reference groups was imported in this run.
			if (context.ObjectsWithMissingConfigurationData.IsNullOrEmpty()
				|| !structureTypesReferenceImported && !designContextReferenceImported)
			{
				return;
			}

			var foundContextsIdsMap = new Dictionary<int, int>();
			var foundStructureTypesIdMap = new Dictionary<int, int>();
			// These ids serve as the group ids when mapping old design context and structure type
			// ids.
			int designContextsGroupId = context.FindOldObject(SystemParameterGroups.DesignContexts);
			int structureTypesGroupId = context.FindOldObject(SystemParameterGroups.StructureTypes);
			var batch = new Batch(Database);
			var parameterGroupsGateway = new ParameterGroupsGateway(this);
			var groups = parameterGroupsGateway.GetParameterGroups(context.ObjectsWithMissingConfigurationData.Keys,
				false, false, true, true, false);

			// Puts the new id of a referenced design context / structure type (old id from the
			// file) into the map; 0 when that object was not imported, so the field is cleared.
			void EnsureForeignReferencesExist(int oldId, Dictionary<int, int> idsMap, int referenceGroupId)
			{
				// The map caches the result per old id, so each id is looked up once across all
				// groups and pages.
				if (!idsMap.ContainsKey(oldId))
					idsMap[oldId] = Math.Max(context.FindNewObject(oldId, referenceGroupId, ImportedObjectType.Object), GuidKey.EmptyId);
			}

			// Multi-row update of the design context fields of the given objects (links), one row each.
			// The substitution fields of links stay as the import cleared them.
			FieldValuesQueryBuilder UpdateContextAndStructureType(ParameterGroup group, List<ImportContext.ObjectWithMissingConfigurationData> items)
			{
				var query = UpdateObjects(group, items.Select(o => Database.Escape(o.Guid)));
				// Every item passed here had its design context id put into the map first, so the
				// indexer finds it.
				query.SetFieldValues(SystemFields.DesignContextId, items.Select(o => foundContextsIdsMap[o.DesignContextId]));
				query.SetFieldValues(SystemFields.DeletedInDesignContext, items.Select(o => o.DeletedInDesignContext ? 1 : 0));

				return query;
			}

			foreach (var pair in context.ObjectsWithMissingConfigurationData)
			{
				var groupGuid = pair.Key;
				// SingleOrDefault throws if two loaded groups share a Guid; a Guid with no loaded
				// group is skipped.
				var group = groups.SingleOrDefault(x => x.Key.Guid == groupGuid);

				if (group == null)
				{
					continue;
				}

				// Objects are split into pages no larger than the database's multi-row limit, and
				// each page gives at most three update queries.
				foreach (var objectDataPage in pair.Value.SplitBySegments(Database.Features.MaxRowsPerInsert))
				{
					var structureTypesContextAndStructureType = new List<ImportContext.ObjectWithMissingConfigurationData>();
					var structureTypes = new List<ImportContext.ObjectWithMissingConfigurationData>();
					var designContexts = new List<ImportContext.ObjectWithMissingConfigurationData>();

					foreach (var item in objectDataPage)
					{
						// A flag counts only if the matching reference was imported in this run.
						// For example, an item flagged DesignContext|StructureTypes, when only
						// structure types were imported, goes to the structure-types list only.
						bool designContextMissing = designContextReferenceImported &&
							item.DataType.HasFlag(ImportContext.MissingConfigurationDataType.DesignContext);
						bool structureTypesMissing = structureTypesReferenceImported &&
							item.DataType.HasFlag(ImportContext.MissingConfigurationDataType.StructureTypes);
						if (designContextMissing && structureTypesMissing)
						{
							EnsureForeignReferencesExist(item.DesignContextId, foundContextsIdsMap, designContextsGroupId);
							EnsureForeignReferencesExist(item.StructureTypeId, foundStructureTypesIdMap, structureTypesGroupId);

							structureTypesContextAndStructureType.Add(item);
						}
						else if (designContextMissing)
						{
							EnsureForeignReferencesExist(item.DesignContextId, foundContextsIdsMap, designContextsGroupId);

							designContexts.Add(item);
						}
						else if (structureTypesMissing)
						{
							EnsureForeignReferencesExist(item.StructureTypeId, foundStructureTypesIdMap, structureTypesGroupId);

							structureTypes.Add(item);
						}
					}

					if (structureTypesContextAndStructureType.Count > 0)
					{
						var structureTypesAndDesignContextBatch = UpdateContextAndStructureType(group, structureTypesContextAndStructureType);
						// The combined list gets the same query as design contexts, plus the
						// structure type field.
						structureTypesAndDesignContextBatch.SetFieldValues(SystemFields.StructureType,
							structureTypesContextAndStructureType.Select(o => foundStructureTypesIdMap[o.StructureTypeId]));

						batch.AddQuery(structureTypesAndDesignContextBatch);
					}

					if (designContexts.Count > 0)
					{
						var designContextBatch = UpdateContextAndStructureType(group, designContexts);

						batch.AddQuery(designContextBatch);
					}

					if (structureTypes.Count > 0)
					{
						var structureTypesBatch = UpdateObjects(group,
							structureTypes.Select(o => Database.Escape(o.Guid)));
						structureTypesBatch.SetFieldValues(SystemFields.StructureType,
							structureTypes.Select(o => foundStructureTypesIdMap[o.StructureTypeId]));

						batch.AddQuery(structureTypesBatch);
					}
				}
			}

			// Every collected update runs in one batch execution.
			batch.Execute(isolationLevel: System.Data.IsolationLevel.Unspecified);
		}

		/// <summary>
		/// Works on a map from a referencing group Guid to a configurator Guid. It first finds
		/// groups that support structure types and configuration settings and have no record in the
		/// configurators group with the mapped Guid. Guids picked by NeedProcessConfigurators are
		/// then pointed at the default configurator or dropped. Finally it updates ConfiguratorGuid
		/// in the database and in the cache.
		/// </summary>
		private void UpdateConfiguratorsInReferences(ImportContext context)
		{
			var configurationGuidReferencesToCheck = context.ConfigurationGuidReferencesToCheck;
			if (configurationGuidReferencesToCheck.IsNullOrEmpty())
			{
				return;
			}

			var configurationDataCteAlias = Table("ConfigurationData", true);
			var parametrGroupsGateway = new ParameterGroupsGateway(this);
			var configuratorsGroup = parametrGroupsGateway.GetParameterGroup(SystemParameterGroups.Configurators, true);

			if (configuratorsGroup == null)
			{
				return;
			}

			var configuratorsGroupAlias = this.Alias(configuratorsGroup);
			// The groups query is built first, so its CTE of constant Guid pairs can be joined on
			// the group Guid.
			var groupsWithConstantConfiguratorsQuery = SelectQueryBuilder.Create(SystemTables.ParameterGroups, "ParameterGroupsAlias", Database);
			var cte = GetCTEPartForConfiguratorData(configurationGuidReferencesToCheck, configurationDataCteAlias,
				nameof(ConfigurationData.ReferenceGuid), nameof(ConfigurationData.ReferenceConfigurator),
				groupsWithConstantConfiguratorsQuery);
			groupsWithConstantConfiguratorsQuery.RecursiveQuery = cte;
			groupsWithConstantConfiguratorsQuery.AddJoin(Table(configurationDataCteAlias, true))
				.On.AddTermEquals(configurationDataCteAlias, nameof(ConfigurationData.ReferenceGuid),
					"ParameterGroupsAlias", Field<Fields.ParameterGroups>(Fields.ParameterGroups.Guid));

			var configActionsGroupQuery =
				SelectQueryBuilder.Create(configuratorsGroup, configuratorsGroupAlias, Database
				).WithTerm(configuratorsGroupAlias, SystemFields.Guid, OperationType.Equal,
					configurationDataCteAlias, nameof(ConfigurationData.ReferenceConfigurator));

			var termBlock = groupsWithConstantConfiguratorsQuery.Where.AddBlock();
			termBlock.AddTerm(Fields.ParameterGroups.SupportsStructureTypes, OperationType.Equal, 1);
			termBlock.AddTerm(Fields.ParameterGroups.SupportsConfigurationSettings, OperationType.Equal, 1);

			// Keeps only groups for which the configurator query, matched on the CTE's
			// configurator Guid, finds no record.
			groupsWithConstantConfiguratorsQuery.Where.AddOneOfNotExistsTerm(configActionsGroupQuery);
			groupsWithConstantConfiguratorsQuery.AddField(Fields.ParameterGroups.Guid);
			var situableConfiguratorGuids = groupsWithConstantConfiguratorsQuery.Get<HashSet<Guid>>(false);

			if (NeedProcessConfigurators(context, out Guid[] checkedConfiguratorGuids))
			{
				foreach (var checkedConfiguratorGuid in checkedConfiguratorGuids)
				{
					if (situableConfiguratorGuids.Contains(checkedConfiguratorGuid))
					{
						// A checked group found by the query gets the default configurator; any
						// other checked Guid is removed and left untouched.
						configurationGuidReferencesToCheck[checkedConfiguratorGuid] = _defaultConfiguratorGuid;
					}
					else
					{
						configurationGuidReferencesToCheck.Remove(checkedConfiguratorGuid);
					}
				}

				if (configurationGuidReferencesToCheck.Count == 0)
				{
					return;
				}
			}

			var updateConfigurationGuidQuery =
				UpdateQueryBuilder.Create(SystemTables.ParameterGroups, Database);
			cte = GetCTEPartForConfiguratorData(configurationGuidReferencesToCheck, configurationDataCteAlias,
				nameof(ConfigurationData.ReferenceGuid), nameof(ConfigurationData.ReferenceConfigurator),
				updateConfigurationGuidQuery);
			updateConfigurationGuidQuery.RecursiveQuery = cte;

			var joinTerm = new Term(Field<Fields.ParameterGroups>(Fields.ParameterGroups.Guid),
				OperationType.Equal, Field(configurationDataCteAlias, nameof(ConfigurationData.ReferenceGuid)));

			string oneOfConfiguratorExpression;
			// On Oracle, the new value is the configurator query inlined as a scalar subquery that
			// yields the Guid only when that configurator exists, and the update is limited to the
			// map's keys. Other servers update from the CTE joined on the group Guid, filtered by
			// an exists check, and take the CTE's configurator column.
			if (Database.DatabaseServer == DatabaseServerType.Oracle)
			{
				configActionsGroupQuery.AddField(configuratorsGroupAlias, SystemFields.Guid);

				StringBuilder builder = new StringBuilder();
				configActionsGroupQuery.GetOracleText(builder);
				oneOfConfiguratorExpression = $"({builder.ToString()})";

				updateConfigurationGuidQuery.UpdateModel = UpdateQueryBuilderModels.UpdateFromCte;
				updateConfigurationGuidQuery.LinkToCteTerm = new TermBlock(updateConfigurationGuidQuery, "linkToCTETerm", "", null)
				{
					joinTerm
				};

				updateConfigurationGuidQuery.WithOneOfTerm(Fields.ParameterGroups.Guid, configurationGuidReferencesToCheck.Keys);
			}
			else
			{
				configActionsGroupQuery
					.AddValueField(1, string.Empty, true);
				oneOfConfiguratorExpression = Field(configurationDataCteAlias, nameof(ConfigurationData.ReferenceConfigurator));

				updateConfigurationGuidQuery.FromTable = configurationDataCteAlias;
				updateConfigurationGuidQuery.FromTableAlias = configurationDataCteAlias;
				updateConfigurationGuidQuery.Where.Add(joinTerm);
				updateConfigurationGuidQuery.Where.AddOneOfExistsTerm(configActionsGroupQuery);
			}

			// COALESCE keeps the group's current configurator whenever the new expression gives
			// NULL.
			updateConfigurationGuidQuery
				.SetFieldValue(Field<Fields.ParameterGroups>(Fields.ParameterGroups.ConfiguratorGuid),
					SysFunc.Coalesce(new List<object>
					{
						oneOfConfiguratorExpression,
						Field<Fields.ParameterGroups>(Fields.ParameterGroups.ConfiguratorGuid)
					}));
			updateConfigurationGuidQuery
				.ExecuteNonQuery(true, System.Data.IsolationLevel.Unspecified);

			var groups = ParameterGroupCache.Get(configurationGuidReferencesToCheck.Keys);
			if (groups.Count == 0)
			{
				return;
			}

			// Column 0 read below is the group Guid and column 1 its stored configurator Guid,
			// which is copied into the cached group so the cache matches the database.
			var groupsConfiguratorDictionary = groups.ToDictionary(key => key.Key.Guid, value => value);
			var findUpdatedGroupsTable = SelectQueryBuilder
				.Create(SystemTables.ParameterGroups, Database)
				.AddField(Fields.ParameterGroups.Guid)
				.AddField(Fields.ParameterGroups.ConfiguratorGuid)
				.WithOneOfTerm(Fields.ParameterGroups.Guid, groupsConfiguratorDictionary.Keys);

			using var session = new DatabaseSession(Database);
			using var reader = findUpdatedGroupsTable.ExecuteReader();

			while (reader.Read())
			{
				var configuratorGuid = reader.GetGuid(0);
				if (groupsConfiguratorDictionary.TryGetValue(configuratorGuid, out var group))
				{
					group.ConfiguratorGuid = reader.GetGuid(1);
				}
			}
		}

		private CTEQueryBuilder GetCTEPartForConfiguratorData(Dictionary<Guid, Guid> configurationGuidReferencesToCheck,
																					 string configurationDataCteAlias, string referenceGuidField, string referenceConfiguratorField, QueryBuilder mainQuery)
		{
			// Holds one constant row per map entry, with the group Guid and the configurator Guid
			// as escaped values; it is built as a CTE only on Oracle.
			var constantCteQuery = ConstantSelectQueryBuilder.Create(configurationDataCteAlias, Database,
				configurationGuidReferencesToCheck.Count, useCte: Database.DatabaseServer == DatabaseServerType.Oracle);
			foreach (var keyValue in configurationGuidReferencesToCheck)
			{
				constantCteQuery.SetFieldValue(referenceGuidField, Database.Escape(keyValue.Key));
				constantCteQuery.SetFieldValue(referenceConfiguratorField, Database.Escape(keyValue.Value));
			}

			var cte = new CTEQueryBuilder(configurationDataCteAlias, mainQuery)
				.AddField(referenceGuidField)
				.AddField(referenceConfiguratorField);
			// The constant rows become the CTE's body, with the two field names as its columns,
			// tied to the query that uses it.
			cte.RecursiveUnion.AddSelectQuery(constantCteQuery, true);

			return cte;
		}

		/// <summary>
		/// A multi-row update of the records of the group (objects, or links of a hierarchy) with
		/// the given escaped Guids; the caller sets one value a record for each field, in the same order.
		/// </summary>
		private FieldValuesQueryBuilder UpdateObjects(ParameterGroup group, IEnumerable<EscapedValue> escapedGuids)
		{
			var guids = escapedGuids.ToList<object>();
			var alias = Gateways.Readers.AliasBuilder.BuildForGroup(group);
			// Hierarchy tables are matched on their own Guid field; other groups on the object
			// Guid.
			var keyField = group.GroupType == ParameterGroupType.HierarchyTable ? SystemFields.Guid : SystemFields.ObjectGuid;

			var query = UpdateQueryBuilder.Create(group, Database);
			query.TableAlias = Field(alias);
			// Sized by the number of Guids; the "u_" prefix keeps the data table alias apart from
			// the table alias.
			query.UseMultipleOptions(guids.Count);
			query.MultipleOptions.DataTableAlias = "u_" + alias;
			query.MultipleOptions.AddUpdateOnField(keyField);
			// Key values are set first; each later field's values must follow the same row order.
			query.SetFieldValues(keyField, guids);
			return query;
		}
	}
}
