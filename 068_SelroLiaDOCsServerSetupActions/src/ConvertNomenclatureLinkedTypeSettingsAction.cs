/*
 * Converts the nomenclature reference's per-class "linked class" settings into link groups,
 * settings records and event handlers. Run reads every nomenclature class that points to a class
 * in another reference. It creates one many-to-many link group per linked reference and registers
 * the nomenclature classes and linked classes with it. It then writes the settings and
 * parameter-matching records, copies existing object links into the new link tables, and registers
 * event handlers. The folder-related ParameterInfo fields are set inside Run before
 * AddParametersFromNomenclatureClassAttributes reads them, so that helper only works when called
 * from Run after that point.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference.Links;
using ServerTexts = SelroLia.DOCs.ServerResources.Strings.Texts;
using Texts = SelroLia.DOCs.Resources.Strings.Texts;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	class ConvertNomenclatureLinkedTypeSettingsAction : SetupAction
	{
		public override string ActionComment => ServerTexts.ConvertNomenclatureLinkedTypeSettingsAction;

		/// <summary>
		/// Works in stages that depend on each other. Reading the link entries must come first.
		/// Creating the link groups sets LinkToLinkedReferenceGuid on every entry, which the
		/// settings records and link copying later read. The two early returns after the link
		/// groups are saved leave those groups in place but skip the settings records, link copying
		/// and event handlers.
		/// </summary>
		protected override void Run(DatabaseSession session)
		{
			var database = Database;

			_parameterGroupsGateway = new ParameterGroupsGateway(database, DefaultSession);

			ParameterGroup nomenclatureGroup = _parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Nomenclature, true);
			// Without a nomenclature group nothing is changed at all.
			if (nomenclatureGroup == null)
				return;

			var nomenclatureClass = "c";
			var nomenclatureLinkClass = "linkedClassGroup";
			var linkedFieldClass = "linkedClass";
			var linkedClassIdField = Field("LinkedClassID");
			var linkedInheritedClassesField = Field("LinkedInheritClasses");
			// Selects nomenclature classes whose LinkedClassID points to another class, plus that
			// class's Guid and the reference (parameter group) that owns it. The inner joins drop
			// any nomenclature class whose linked class or owning group is not found. The reader
			// below reads columns by position, so the AddField order must stay in step with the
			// indexes 0 to 9.
			var query = SelectQueryBuilder.Create(SystemTables.Classes, nomenclatureClass, database).Distinct()
				.AddField(nomenclatureLinkClass, ParameterGroups.PK)
				.AddField(nomenclatureLinkClass, ParameterGroups.Guid)
				.AddField(nomenclatureLinkClass, "Name")
				.AddField(nomenclatureLinkClass, ParameterGroups.Caption)
				.AddField(nomenclatureClass, Classes.PK)
				.AddField(nomenclatureClass, Classes.Guid)
				.AddField(nomenclatureClass, linkedClassIdField)
				.AddField(linkedFieldClass, Classes.Guid)
				.AddField(nomenclatureClass, Classes.Attributes)
				.AddField(nomenclatureClass, linkedInheritedClassesField);
			query.AddJoin(SystemTables.Classes, linkedFieldClass, JoinType.Inner, false).On
				.AddTerm(linkedFieldClass, Classes.PK, OperationType.Equal, nomenclatureClass, linkedClassIdField);
			query.AddJoin(SystemTables.ParameterGroups, nomenclatureLinkClass, JoinType.Inner, false).On
				.AddTerm(nomenclatureLinkClass, ParameterGroups.PK, OperationType.Equal, linkedFieldClass, Classes.GroupID);
			// Only classes belonging to the nomenclature group are read.
			query.WithTerm(nomenclatureClass, Classes.GroupID, OperationType.Equal, nomenclatureGroup.Key.Id);

			var links = new List<LinkedTypeSettings>();
			using (var reader = query.ExecuteReader())
			{
				while (reader.Read())
				{
					// Each row becomes one entry. LinkedInheritClasses is treated as a flag: only
					// the value 1 gives true, any other integer gives false.
					var link = new LinkedTypeSettings
					{
						LinkedReferenceId = reader.GetInt32(0),
						LinkedReferenceGuid = reader.GetGuid(1),
						LinkedReferenceName = reader.GetString(2),
						LinkedReferenceCaption = reader.GetString(3),
						NomenclatureClassId = reader.GetInt32(4),
						NomenclatureClassGuid = reader.GetGuid(5),
						LinkedClassId = reader.GetInt32(6),
						LinkedClassGuid = reader.GetGuid(7),
						NomenclatureClassAttributes = reader.GetString(8),
						UseLinkedInheritClasses = reader.GetInt32(9) == 1
					};

					links.Add(link);
				}
			}

			var classesGateway = new ClassesGateway(database, DefaultSession);
			// The nomenclature reference is switched off with this call while link groups are
			// created, and switched back on once the loop has run for every linked reference.
			_parameterGroupsGateway.SetReferenceActivityStatus(nomenclatureGroup.Key.Id, false);
			// One link group is built per linked reference, so three nomenclature classes pointing
			// into the same reference give one group with three entries.
			foreach (var linkGroup in links.GroupBy(link => link.LinkedReferenceId))
			{
				var linkedReferenceId = linkGroup.Key;
				var linkedTypeSettings = linkGroup.ToList();
				// Every entry in a group comes from the same referenced group row, so the first
				// entry's Guid and caption stand for all of them.
				var linksData = linkedTypeSettings.FirstOrDefault();

				ParameterGroup parameterGroup = new ParameterGroup
				{
					GroupType = ParameterGroupType.Link,
					LinkType = LinkType.ManyToMany,
					LinkVisibility = LinkVisibility.Anywhere,
					MasterGroupId = nomenclatureGroup.Key.Id,
					SlaveGroupId = linkedReferenceId,
					ActivityStatus = GroupActivityStatus.Normal,
				};

				// Only these three known references get a fixed link Guid and table name here; for
				// any other reference both are left as the ParameterGroup constructor sets them.
				if (linksData.LinkedReferenceGuid == SystemParameterGroups.Documents)
				{
					parameterGroup.Key.Guid = Guids.NomenclatureDocumentsLink;
					parameterGroup.TableName = "NomenclatureDocumentsLink";
				}
				else if (linksData.LinkedReferenceGuid == SystemParameterGroups.Materials)
				{
					parameterGroup.Key.Guid = Guids.NomenclatureMaterialsLink;
					parameterGroup.TableName = "NomenclatureMaterialsLink";
				}
				else if (linksData.LinkedReferenceGuid == Guids.ElectronicComponentsReference)
				{
					parameterGroup.Key.Guid = Guids.NomenclatureElectronicComponentsLink;
					parameterGroup.TableName = "NomenclatureECLink";
				}
				
				parameterGroup.Caption = Texts.LinkedObject + " (" + linksData.LinkedReferenceCaption + ")<->" + Texts.NomenclatureObject;

				// Saving must happen before the loop below, which copies parameterGroup.Key.Guid
				// into each entry and into the ClassGroups rows.
				_parameterGroupsGateway.SaveParameterGroup(parameterGroup);

				var batch = new Batch(database);
				// Holds Guids of classes already covered as descendants of an earlier entry, so a
				// subclass is not registered separately when an ancestor already is.
				var addedClassesIds = new HashSet<Guid>();
				// Entries are taken in ascending NomenclatureClassId order. A class is skipped
				// only if an entry with a lower ID has already added it as a descendant. Example:
				// class 5 with child class 8; class 5 gets a ClassGroups row and 8's Guid enters
				// the set, so class 8's own entry adds no row.
				foreach (var creatingLink in linkedTypeSettings.OrderBy(data => data.NomenclatureClassId))
				{
					// Every entry records its new link Guid here, including skipped subclasses;
					// the settings records and the link-copy step read it later.
					creatingLink.LinkToLinkedReferenceGuid = parameterGroup.Key.Guid;
					if (!addedClassesIds.Contains(creatingLink.NomenclatureClassGuid))
					{
						var insert = InsertQueryBuilder.Create(SystemTables.ClassGroups, database);
						insert.SetFieldValue(ClassGroups.ClassID, creatingLink.NomenclatureClassId);
						insert.SetFieldValue(ClassGroups.GroupGuid, insert.Escape(parameterGroup.Key.Guid));

						var select = SelectQueryBuilder.Create(SystemTables.ClassGroups, database);
						select.AddField(ClassGroups.ClassID)
							.WithTerm(ClassGroups.ClassID, OperationType.Equal, creatingLink.NomenclatureClassId)
							.WithTerm(ClassGroups.GroupGuid, OperationType.Equal, select.Escape(parameterGroup.Key.Guid));

						// The insert carries a select on the same class and group Guid, set as
						// CheckNotExistsSelect, so rerunning does not add a second ClassGroups
						// row.
						insert.CheckNotExistsSelect = select;

						batch.AddQuery(insert);
					}

					// The class tree minus the class itself gives its descendants; they are added
					// to the set only after the class's own check, so a class never excludes
					// itself.
					var hierarchy = classesGateway.GetClassTree(creatingLink.NomenclatureClassGuid, nomenclatureGroup.Key.Id);
					var childrenGuids = hierarchy.Where(guidKey => guidKey.Guid != creatingLink.NomenclatureClassGuid).Select(x => x.Guid);
					addedClassesIds.AddRange(childrenGuids);
				}

				// The linked reference is switched off with this call while its class
				// registrations run, and switched back on after the batch executes.
				_parameterGroupsGateway.SetReferenceActivityStatus(linkedReferenceId, false);
				// привязки к подклассам
				foreach (var linkedTypeSetting in linkedTypeSettings.OrderBy(data => data.LinkedClassId))
				{
					// Checks the nomenclature class Guid against the descendant set, though the
					// row it builds is for LinkedClassId.
					if (!addedClassesIds.Contains(linkedTypeSetting.NomenclatureClassGuid))
					{
						var insert = InsertQueryBuilder.Create(SystemTables.ClassGroups, database);
						insert.SetFieldValue(ClassGroups.ClassID, linkedTypeSetting.LinkedClassId);
						insert.SetFieldValue(ClassGroups.GroupGuid, insert.Escape(parameterGroup.Key.Guid));

						var select = SelectQueryBuilder.Create(SystemTables.ClassGroups, database);
						select.AddField(ClassGroups.ClassID)
							.WithTerm(ClassGroups.ClassID, OperationType.Equal, linkedTypeSetting.LinkedClassId)
							.WithTerm(ClassGroups.GroupGuid, OperationType.Equal, select.Escape(parameterGroup.Key.Guid));
						insert.CheckNotExistsSelect = select;
					}
				}
				// All ClassGroups inserts queued for this linked reference run together here,
				// before the reference is switched back on.
				batch.Execute("CreateLinks");

				_parameterGroupsGateway.SetReferenceActivityStatus(linkedReferenceId, true);
			}

			_parameterGroupsGateway.SetReferenceActivityStatus(nomenclatureGroup.Key.Id, true);

			// The settings reference must exist for the rest of the conversion; if it does not,
			// the link groups stay but no settings records, link copying or event handlers are
			// created.
			ParameterGroup settingsReferenceGroup = _parameterGroupsGateway.GetParameterGroup(Guids.NomParametersSynchroReference, true, true, true, true);
			if (settingsReferenceGroup == null)
				return;
			ReferenceGateway settingsReferenceGateway = new ReferenceGateway(database, DefaultSession, settingsReferenceGroup.Key.Id);

			// The settings records are created in the class with Guid NomParametersSynchroType;
			// without that class the method stops here.
			var settingsClass = classesGateway.GetReferenceClasses(settingsReferenceGroup.Key.Id).Classes.FirstOrDefault(cl => cl.Key.Guid == Guids.NomParametersSynchroType);
			if (settingsClass == null)
				return;

			var nomenclatureClassParameter = settingsReferenceGroup.Parameters.Find(Guids.NomenclatureClass);
			var linkedReferenceParameter = settingsReferenceGroup.Parameters.Find(Guids.LinkedReference);
			var linkedReferenceClassParameter = settingsReferenceGroup.Parameters.Find(Guids.LinkedReferenceClass);
			var linkGuidToLinkedReferenceParameter = settingsReferenceGroup.Parameters.Find(Guids.LinkGuidToLinkedReference);
			var useLinkedInheritClassesParameter = settingsReferenceGroup.Parameters.Find(Guids.UseLinkedInheritClasses);
			// These fields are assigned here because AddParametersFromNomenclatureClassAttributes,
			// called below for each entry, builds its parameters from their keys.
			_folderIsMacro = settingsReferenceGroup.Parameters.Find(Guids.FolderIsMacro);
			_defaultFolderMacro = settingsReferenceGroup.Parameters.Find(Guids.DefaultFolderMacro);
			_forbidSelectionFromOtherFolders = settingsReferenceGroup.Parameters.Find(Guids.ForbidSelectionFromOtherFolders);
			_showFolderDialog = settingsReferenceGroup.Parameters.Find(Guids.ShowFolderDialog);
			_createUserSubfolders = settingsReferenceGroup.Parameters.Find(Guids.CreateUserSubfolders);
			_useBaseClassSettings = settingsReferenceGroup.Parameters.Find(Guids.UseBaseClassSettings);
			_defaultFolderGuid = settingsReferenceGroup.Parameters.Find(Guids.DefaultFolderGuid);

			ParameterGroup nomenclatureParametersMatchingGroup = _parameterGroupsGateway.GetParameterGroup(Guids.NomParametersMatching, true, true, true, true);
			ClassObject nomenclatureParametersMatchingClass = classesGateway.GetReferenceClasses(nomenclatureParametersMatchingGroup.Key.Id).Classes.FirstOrDefault(cl => cl.Key.Guid == Guids.NomParametersMatchingClass);
			var nomenclatureParameterParameter = nomenclatureParametersMatchingGroup.Parameters.Find(Guids.NomenclatureParameter);
			var linkedReferenceParameterParameter = nomenclatureParametersMatchingGroup.Parameters.Find(Guids.LinkedReferenceParameter);

			// Reads every row of NomenclatureRules; only rows whose class matches a link entry are
			// kept below.
			var rulesQuery = SelectQueryBuilder.Create(Table("NomenclatureRules"), database)
				.AddField(Field("NomenclatureClassID"))
				.AddField(Field("NomenclatureParameterID"))
				.AddField(Field("ReferenceParameterID"));
			// Collects every parameter ID used by the kept rules. Each key is seeded with
			// Guid.Empty so one query below can fill in Guids for all of them, and later lookups
			// always find the key.
			var guidDictionary = new Dictionary<int, Guid>();
			using (var reader = rulesQuery.ExecuteReader())
			{
				while (reader.Read())
				{
					int nomenclatureClassId = reader.GetInt32(0);
					// Rules are attached to the first entry with that nomenclature class ID only;
					// other entries for the same class get none.
					LinkedTypeSettings link = links.FirstOrDefault(s => s.NomenclatureClassId == nomenclatureClassId);
					if (link != null)
					{
						(link.NomenclatureRules ?? (link.NomenclatureRules = new List<NomenclatureRule>())).Add(new NomenclatureRule
						{
							NomenclatureParameterId = reader.GetInt32(1),
							ReferenceParameterId = reader.GetInt32(2),
						});

						if (!guidDictionary.ContainsKey(reader.GetInt32(1)))
						{
							guidDictionary.Add(reader.GetInt32(1), Guid.Empty);
						}

						if (!guidDictionary.ContainsKey(reader.GetInt32(2)))
						{
							guidDictionary.Add(reader.GetInt32(2), Guid.Empty);
						}
					}
				}
			}

			// Resolves all collected parameter IDs to their Guids in a single query. An ID that
			// the query does not return keeps its seeded value.
			var parametersQuery = SelectQueryBuilder.Create(SystemTables.Parameters, database)
				.AddField(Parameters.PK)
				.AddField(Parameters.Guid)
				.WithOneOfTerm(Parameters.PK, guidDictionary.Keys);

			using (var reader = parametersQuery.ExecuteReader())
			{
				while (reader.Read())
				{
					int parameterId = reader.GetInt32(0);
					Guid parameterGuid = reader.GetGuid(1);

					guidDictionary[parameterId] = parameterGuid;
				}
			}

			var dataObjects = new ReferenceDataObjectCollection();
			// Builds one settings record per link entry, holding the nomenclature class, linked
			// reference, linked class, link Guid and the inherit flag, plus any folder parameters
			// parsed from the class attributes.
			foreach (var linkedTypeSettings in links)
			{
				var dataObject = new ReferenceDataObject
				{
					ClassId = settingsClass.Key.Id,
					GroupId = settingsReferenceGroup.Key.Id,
				};

				var parameters = new List<Parameter>
				{
					new Parameter(nomenclatureClassParameter.Key.Id, linkedTypeSettings.NomenclatureClassGuid),
					new Parameter(linkedReferenceParameter.Key.Id, linkedTypeSettings.LinkedReferenceGuid),
					new Parameter(linkedReferenceClassParameter.Key.Id, linkedTypeSettings.LinkedClassGuid),
					new Parameter(linkGuidToLinkedReferenceParameter.Key.Id, linkedTypeSettings.LinkToLinkedReferenceGuid),
					new Parameter(useLinkedInheritClassesParameter.Key.Id, linkedTypeSettings.UseLinkedInheritClasses),
				};

				var converted = AddParametersFromNomenclatureClassAttributes(linkedTypeSettings.NomenclatureClassAttributes);
				parameters.AddRange(converted);

				dataObject.Parameters.AddRange(parameters);

				// Each nomenclature rule becomes a child record in the parameter-matching
				// reference that pairs the two parameter Guids.
				List<ReferenceDataObject> linkedObjects = new List<ReferenceDataObject>();
				if (linkedTypeSettings.NomenclatureRules != null)
				{
					foreach (var rule in linkedTypeSettings.NomenclatureRules)
					{
						var linkObject = new ReferenceDataObject
						{
							ClassId = nomenclatureParametersMatchingClass.Key.Id,
							GroupId = nomenclatureParametersMatchingGroup.Key.Id,
						};

						guidDictionary.TryGetValue(rule.NomenclatureParameterId, out Guid nomenclatureParameterGuid);
						guidDictionary.TryGetValue(rule.ReferenceParameterId, out Guid referenceParameterGuid);

						var linkedParameters = new List<Parameter>
						{
							new Parameter(nomenclatureParameterParameter.Key.Id, nomenclatureParameterGuid),
							new Parameter(linkedReferenceParameterParameter.Key.Id, referenceParameterGuid),
						};

						linkObject.Parameters.AddRange(linkedParameters);

						linkedObjects.Add(linkObject);
					}
				}

				// Called even when the list is empty, so an entry without rules gets no matching
				// records.
				dataObject.AddLinkedObjects(nomenclatureParametersMatchingGroup.Key.Id, linkedObjects);

				dataObjects.Add(dataObject);
			}

			// All settings records, with their linked matching records, are written in one call.
			settingsReferenceGateway.AddRecords(dataObjects);

			// Used below only for its EncryptionSupported flag when building link queries.
			ReferenceGateway linkedGateway = new ReferenceGateway(_parameterGroupsGateway, nomenclatureGroup);

			// Maps a link group ID to a list of batches; GetTargetBatch appends a new batch once
			// the current one is full.
			var linkedReferencesIds = new Dictionary<int, List<Batch>>(10);
			// Finds nomenclature objects that already point to a linked object (LinkedObjectId not
			// 0), with their class, so each pair can be copied into the new link table.
			var linkedReferencesQuery = SelectQueryBuilder.Create(nomenclatureGroup, database)
				.Distinct()
				.AddField(SystemFields.Id)
				.AddField(SystemFields.LinkedObjectId)
				.AddField(SystemFields.ClassId)
				.WithTerm(SystemFields.LinkedObjectId, OperationType.NotEqual, 0);

			using (var reader = linkedReferencesQuery.ExecuteReader())
			{
				while (reader.Read())
				{
					var nomenclatureId = reader.GetInt32(0);
					var linkedId = reader.GetInt32(1);
					var nomClassId = reader.GetInt32(2);
					// An object whose class has no link entry is skipped. Otherwise the entry's
					// link Guid, set while the groups were created, picks the link group.
					var linkedData = links.FirstOrDefault(s => s.NomenclatureClassId == nomClassId);
					if (linkedData != null)
					{
						ParameterGroup group = _parameterGroupsGateway.GetParameterGroup(linkedData.LinkToLinkedReferenceGuid, false, false, true, true);
						// Queries are only built when the link group exists and its table is
						// present in the database.
						if (group != null && TableExistCache.Instance.CheckTableExists(Database, group.TableName))
						{
							var batch = GetTargetBatch(linkedReferencesIds, group.Key.Id);
							var queryBuilder = new LinkQueriesBuilder(database, DefaultSession, nomenclatureGroup, 0, linkedGateway.EncryptionSupported);
							queryBuilder.BuildAddLinkQueries(batch, false, group, false, nomenclatureId, linkedId);
						}
					}
				}
			}

			// Batches run only after the reader is closed. Each group's batches run in the order
			// they were created.
			foreach (var batches in linkedReferencesIds.Values)
			{
				foreach (var batch in batches)
				{
					batch.Execute("LinkObjects");
				}
			}

			// The Nomenclature Guid is added to the linked reference Guids, and the HashSet
			// removes duplicates, so each reference gets handlers once.
			HashSet<Guid> referencesToFillParameters =
				links.Select(s => s.LinkedReferenceGuid).Concat(new[] { SystemParameterGroups.Nomenclature }).ToHashSet();
			Dictionary<Guid, int> referenceIdByGuid = _parameterGroupsGateway.GetParameterGroupsIds(referencesToFillParameters);
			CreateEventHandlers(referenceIdByGuid);
		}

		/// <summary>
		/// Returns the last batch for the given group, creating the list on first use. Once that
		/// batch holds 10000 queries a fresh one is appended. Example: after 10000 link queries for
		/// group 7, the next call starts a second batch for group 7. The count is checked before
		/// the caller adds queries, so a batch can end slightly above 10000 if one call adds more
		/// than one.
		/// </summary>
		private Batch GetTargetBatch(Dictionary<int, List<Batch>> batches, int key)
		{
			if (!batches.TryGetValue(key, out var batchList))
			{
				var batchNew = new Batch(Database);
				batchList = new List<Batch>(1) { batchNew };
				batches[key] = batchList;
			}

			var batch = batchList[batchList.Count - 1];
			if (batch.Count >= 10000)
			{
				batch = new Batch(Database);
				batchList.Add(batch);
			}

			return batch;
		}

		/// <summary>
		/// Saves event handlers for every reference in the map, all with the same handler Guid and
		/// differing by entry point and event ID. Each reference gets ten handlers: two here, six
		/// desktop and recycle-bin handlers, one stage handler and one class-changing handler. The
		/// nomenclature reference gets three more.
		/// </summary>
		private void CreateEventHandlers(Dictionary<Guid, int> references)
		{
			var eventHandlers = new EventHandlersGateway(Database, DefaultSession);
			foreach (var keyValue in references)
			{
				var groupId = keyValue.Value;

				var parameterGroupEventHandler = new ParameterGroupEventHandler
				{
					EntryPoint = "OnReferenceObjectParameterChanged",
					EventId = -4,
					GroupId = groupId,
					HandlerId = new Guid("1ee929a7-3c18-4ea1-b3bb-3655fd7ee026")
				};
				eventHandlers.SaveEventHandler(parameterGroupEventHandler, true, true);

				var parameterGroupEventHandler2 = new ParameterGroupEventHandler
				{
					EntryPoint = "OnLinkedObjectChanged",
					EventId = -5,
					GroupId = groupId,
					HandlerId = new Guid("1ee929a7-3c18-4ea1-b3bb-3655fd7ee026")
				};
				eventHandlers.SaveEventHandler(parameterGroupEventHandler2, true, true);

				AddDesktopOperationEventHandlers(eventHandlers, groupId);
				AddChangedStageEventHandler(eventHandlers, groupId);
				AddClassChangingEventHandler(eventHandlers, groupId);

				// Only the nomenclature reference gets the revision and version-or-variant
				// handlers.
				if (keyValue.Key == SystemParameterGroups.Nomenclature)
				{
					var parameterGroupEventHandler3 = new ParameterGroupEventHandler
					{
						EntryPoint = "OnCreateRevision",
						EventId = -29,
						GroupId = groupId,
						HandlerId = new Guid("1ee929a7-3c18-4ea1-b3bb-3655fd7ee026")
					};
					eventHandlers.SaveEventHandler(parameterGroupEventHandler3, true, true);

					var parameterGroupEventHandler4 = new ParameterGroupEventHandler
					{
						EntryPoint = "OnCreateVersionOrVariant",
						EventId = -17,
						GroupId = groupId,
						HandlerId = new Guid("1ee929a7-3c18-4ea1-b3bb-3655fd7ee026")
					};
					eventHandlers.SaveEventHandler(parameterGroupEventHandler4, true, true);


					// Uses the same entry point as the previous handler but a different event ID.
					var parameterGroupEventHandler5 = new ParameterGroupEventHandler
					{
						EntryPoint = "OnCreateVersionOrVariant",
						EventId = -18,
						GroupId = groupId,
						HandlerId = new Guid("1ee929a7-3c18-4ea1-b3bb-3655fd7ee026")
					};
					eventHandlers.SaveEventHandler(parameterGroupEventHandler5, true, true);
				}
			}
		}

		/// <summary>
		/// Registers four OnDesktopOperation handlers and two OnRecycleBinOperation handlers for
		/// one group, each under its own event ID.
		/// </summary>
		private static void AddDesktopOperationEventHandlers(EventHandlersGateway gateway, int groupId)
		{
			var parameterGroupEventHandler = new ParameterGroupEventHandler
			{
				EntryPoint = "OnDesktopOperation",
				EventId = -3,
				GroupId = groupId,
				HandlerId = new Guid("1ee929a7-3c18-4ea1-b3bb-3655fd7ee026")
			};
			gateway.SaveEventHandler(parameterGroupEventHandler, true, true);

			var parameterGroupEventHandler2 = new ParameterGroupEventHandler
			{
				EntryPoint = "OnDesktopOperation",
				EventId = -13,
				GroupId = groupId,
				HandlerId = new Guid("1ee929a7-3c18-4ea1-b3bb-3655fd7ee026")
			};
			gateway.SaveEventHandler(parameterGroupEventHandler2, true, true);

			var parameterGroupEventHandler3 = new ParameterGroupEventHandler
			{
				EntryPoint = "OnDesktopOperation",
				EventId = -14,
				GroupId = groupId,
				HandlerId = new Guid("1ee929a7-3c18-4ea1-b3bb-3655fd7ee026")
			};
			gateway.SaveEventHandler(parameterGroupEventHandler3, true, true);

			var parameterGroupEventHandler4 = new ParameterGroupEventHandler
			{
				EntryPoint = "OnDesktopOperation",
				EventId = -15,
				GroupId = groupId,
				HandlerId = new Guid("1ee929a7-3c18-4ea1-b3bb-3655fd7ee026")
			};
			gateway.SaveEventHandler(parameterGroupEventHandler4, true, true);

			var parameterGroupEventHandler5 = new ParameterGroupEventHandler
			{
				EntryPoint = "OnRecycleBinOperation",
				EventId = -31,
				GroupId = groupId,
				HandlerId = new Guid("1ee929a7-3c18-4ea1-b3bb-3655fd7ee026")
			};
			gateway.SaveEventHandler(parameterGroupEventHandler5, true, true);

			var parameterGroupEventHandler6 = new ParameterGroupEventHandler
			{
				EntryPoint = "OnRecycleBinOperation",
				EventId = -32,
				GroupId = groupId,
				HandlerId = new Guid("1ee929a7-3c18-4ea1-b3bb-3655fd7ee026")
			};
			gateway.SaveEventHandler(parameterGroupEventHandler6, true, true);
		}

		/// <summary>
		/// Registers the single OnStageChanged handler for a group.
		/// </summary>
		private static void AddChangedStageEventHandler(EventHandlersGateway gateway, int groupId)
		{
			var parameterGroupEventHandler = new ParameterGroupEventHandler
			{
				EntryPoint = "OnStageChanged",
				EventId = -8,
				GroupId = groupId,
				HandlerId = new Guid("1ee929a7-3c18-4ea1-b3bb-3655fd7ee026")
			};
			gateway.SaveEventHandler(parameterGroupEventHandler, true, true);
		}

		/// <summary>
		/// Registers the single OnReferenceObjectClassChanging handler for a group.
		/// </summary>
		private static void AddClassChangingEventHandler(EventHandlersGateway gateway, int groupId)
		{
			var parameterGroupEventHandler = new ParameterGroupEventHandler
			{
				EntryPoint = "OnReferenceObjectClassChanging",
				EventId = -30,
				GroupId = groupId,
				HandlerId = new Guid("1ee929a7-3c18-4ea1-b3bb-3655fd7ee026"),
			};
			gateway.SaveEventHandler(parameterGroupEventHandler, true, true);
		}
		
		/// <summary>
		/// Parses a class's attribute XML into settings-record parameters. Only child elements
		/// named DefaultNewObjectFolder produce output, seven parameters each; every other child is
		/// skipped whole. Null, blank or an empty root element give an empty list. If the XML holds
		/// several DefaultNewObjectFolder elements, each adds its own seven parameters.
		/// </summary>
		private List<Parameter> AddParametersFromNomenclatureClassAttributes(string attributes)
		{
			if (string.IsNullOrWhiteSpace(attributes))
			{
				return new List<Parameter>();
			}

			var parameters = new List<Parameter>();
			XmlReaderSettings settings = new XmlReaderSettings
			{
				IgnoreComments = true,
				IgnoreProcessingInstructions = true,
				IgnoreWhitespace = true,
			};
			using (var stringReader = new StringReader(attributes))
			using (var reader = XmlReader.Create(stringReader, settings))
			{
				// Skips any declaration and moves to the root element; the loop then walks the
				// root's direct children.
				reader.MoveToContent();
				if (reader.IsEmptyElement)
				{
					return parameters;
				}
				reader.ReadStartElement();
				// The loop ends at the first node that is not an element, normally the root's end
				// tag.
				while (reader.NodeType == XmlNodeType.Element)
				{
					switch (reader.Name)
					{
						case "DefaultNewObjectFolder":
							// These flags are true only when the attribute text is exactly "True",
							// as bool.TrueString compares case-sensitively; "true" or a missing
							// attribute gives false.
							bool createSubfolder = reader.GetAttribute("CreateUserSubfolder") == bool.TrueString;
							bool showFolderDialog = reader.GetAttribute("ShowFolderDialog") == bool.TrueString;
							bool forbidSelectionFromOtherFolders = reader.GetAttribute("ForbidSelectionFromOtherFolders") == bool.TrueString;
							// Unlike the flags above, this one uses bool.TryParse, which ignores
							// case, so both "true" and "True" give true. A missing or unreadable
							// value gives false.
							bool.TryParse(reader.GetAttribute("FolderIsMacro"), out bool folderIsMacro);
							string folderMacro = reader.GetAttribute("Macro") ?? string.Empty;
							bool inheritBaseParameters = reader.GetAttribute("IsInherit") == bool.TrueString;

							// Attributes and the empty-element flag must be read before
							// ReadStartElement, because that call moves the reader off this
							// element.
							bool isEmptyElement = reader.IsEmptyElement;
							reader.ReadStartElement();
							Guid folderGuid = Guid.Empty;
							if (!isEmptyElement)
							{
								// The element's text is taken as the default folder Guid. Text
								// that does not parse, or an empty element, leaves folderGuid as
								// Guid.Empty.
								Guid.TryParse(reader.ReadContentAsString(), out folderGuid);
								reader.ReadEndElement();
							}

							parameters.Add(new Parameter(_createUserSubfolders.Key.Id, createSubfolder));
							parameters.Add(new Parameter(_showFolderDialog.Key.Id, showFolderDialog));
							parameters.Add(new Parameter(_forbidSelectionFromOtherFolders.Key.Id, forbidSelectionFromOtherFolders));
							parameters.Add(new Parameter(_folderIsMacro.Key.Id, folderIsMacro));
							parameters.Add(new Parameter(_defaultFolderMacro.Key.Id, folderMacro));
							parameters.Add(new Parameter(_useBaseClassSettings.Key.Id, inheritBaseParameters));
							parameters.Add(new Parameter(_defaultFolderGuid.Key.Id, folderGuid));
							break;
						default:
							reader.Skip();
							break;
					}
				}
			}

			return parameters;
		}
		
		/// <summary>
		/// Fixed Guids that identify the references, classes and parameters this conversion looks
		/// up or creates.
		/// </summary>
		private static class Guids
		{
			public static readonly Guid ElectronicComponentsReference = new Guid("2ac850d9-5c70-45c2-9897-517ab571b213");
			
			public static readonly Guid NomParametersSynchroReference = new Guid("0cc624ae-b443-43f7-a8c2-89570af75530");
			
			public static readonly Guid NomParametersSynchroType = new Guid("3554fabb-5dd2-4067-9113-f83fdc5159d3");
			
			public static readonly Guid NomenclatureClass = new Guid("324a7bf4-076f-438f-a390-9a6b8febdb78");
			
			public static readonly Guid LinkedReference = new Guid("a54c8fdd-143f-4b9c-af10-5cdc805a3962");
			
			public static readonly Guid LinkedReferenceClass = new Guid("4e4b115e-45e2-43e5-be6f-e9f87d016cc1");
			
			public static readonly Guid LinkGuidToLinkedReference = new Guid("b27605d3-bad8-499c-a1d5-aed6a3cc98f4");
			
			public static readonly Guid UseLinkedInheritClasses = new Guid("1b7b488c-dbc9-40be-ab7f-02a9e2e41561");
			
			public static readonly Guid FolderIsMacro = new Guid("187266fc-6f90-48c3-94e1-c4ea766d863e");
			
			public static readonly Guid DefaultFolderMacro = new Guid("041c5525-276f-4dd2-bf0a-01d5c5fc9258");
			
			public static readonly Guid ForbidSelectionFromOtherFolders = new Guid("a7f8e3b7-c8d0-4a1a-9ac6-96033344a203");
			
			public static readonly Guid ShowFolderDialog = new Guid("c4d060fc-511e-4419-937a-3d05657617b6");
			
			public static readonly Guid CreateUserSubfolders = new Guid("edcedd9a-0681-4db6-a3ba-f8a3029867fa");
			
			public static readonly Guid UseBaseClassSettings = new Guid("9be27d2c-8b40-4ce5-9391-e7ff9911e46d");
			
			public static readonly Guid DefaultFolderGuid = new Guid("797fea0a-846d-407e-83b4-0f90c81fb6a5");
			
			public static readonly Guid NomParametersMatching = new Guid("a80731b4-1115-410c-89c6-91e546d514d2");
			
			public static readonly Guid NomParametersMatchingClass = new Guid("1a24411c-25f6-4214-bfc5-8541c9e8cbfc");
			
			public static readonly Guid NomenclatureParameter = new Guid("8da55e73-e3f4-4a13-910f-06e7aff1b13e");
			
			public static readonly Guid LinkedReferenceParameter = new Guid("d445e8dc-70c1-45b7-9d2d-7a86921cfc46");

			/// <summary>
			/// These three are given to the link groups created for the documents, materials and
			/// electronic-components references.
			/// </summary>
			public static readonly Guid NomenclatureDocumentsLink = new Guid("97C3BE0A-9276-46D0-976A-9D68AD7D8D8E");

			public static readonly Guid NomenclatureMaterialsLink = new Guid("1D2D9274-411A-4D55-973A-7D725D3300E9");

			public static readonly Guid NomenclatureElectronicComponentsLink = new Guid("7B5F91A0-AE0E-4149-97D0-77FC09CA9516");
		}

		/// <summary>
		/// One row of the linked-class query, filled in stages. The reader sets the IDs, Guids,
		/// attributes and flag. Link group creation sets LinkToLinkedReferenceGuid, and the rules
		/// query fills NomenclatureRules, which stays null when there are no rules.
		/// </summary>
		private class LinkedTypeSettings
		{
			public int NomenclatureClassId;
			public Guid NomenclatureClassGuid;
			public string NomenclatureClassAttributes;
			public int LinkedReferenceId;
			public Guid LinkedReferenceGuid;
			public string LinkedReferenceName;
			public string LinkedReferenceCaption;
			public int LinkedClassId;
			public Guid LinkedClassGuid;
			public Guid LinkToLinkedReferenceGuid;
			public bool UseLinkedInheritClasses;
			public List<NomenclatureRule> NomenclatureRules;
		}

		/// <summary>
		/// These parameter descriptors are set in Run from the settings reference and are read only
		/// by AddParametersFromNomenclatureClassAttributes.
		/// </summary>
		private ParameterInfo _folderIsMacro;
		private ParameterInfo _defaultFolderMacro;
		private ParameterInfo _forbidSelectionFromOtherFolders;
		private ParameterInfo _showFolderDialog;
		private ParameterInfo _createUserSubfolders;
		private ParameterInfo _useBaseClassSettings;
		private ParameterInfo _defaultFolderGuid;

		/// <summary>
		/// Created at the start of Run and used for every parameter-group lookup and save that
		/// follows.
		/// </summary>
		private ParameterGroupsGateway _parameterGroupsGateway;
	}
}
