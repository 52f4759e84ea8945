/*
 * Reads an exchange file through a TextDataReader and writes its contents into the target database
 * through the gateways of the ImportGateway base. ImportAsync runs the sections in a fixed order,
 * and each section method consumes only its own part of the stream, so where one step leaves the
 * reader is where the next must start. The schema version from the header decides where the
 * structure and class steps copy values held as raw XML attributes or elements in older files into
 * typed properties. Structure import records source-to-target key mappings in the ImportContext,
 * which the class and reference-settings steps resolve through FindNewObject and FindNewGuid.
 */
using System;

namespace SelroLia.DOCs.DatabaseObjects.Import
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Xml;

	using System.Threading.Tasks;
	using Common;
	using Common.TextSerializers;
	using Data;
	using Gateways;
	using ParameterGroupVisibility = SelroLia.DOCs.Model.Structure.ParameterGroupVisibility;

	public partial class XmlImportGateway : ImportGateway
	{
		// Element names of the group headers, as the export writes them (ExportGateway.LinkedObjects).
		private const string _referenceHeaderElementName = "Reference";
		private const string _parameterGroupHeaderElementName = "ParameterGroup";

		/// <summary>
		/// The schema version of the file being read, from its header.
		/// </summary>
		private int _currentSchemaVersion;

		#region Import

		/// <summary>
		/// Handles each "Reference" object of the "References" array: it reads the header and
		/// catalog, then either a full "Structure", whose groups are created or merged, or a
		/// "StructureIdentify", which only registers keys. UpdateParameterGroupsLinks runs once
		/// after the loop, even when the array is absent.
		/// </summary>
		private async Task ImportStructure(TextDataReader reader, ImportContext context)
		{
			if (reader.ReadStartArray("References"))
			{
				while (reader.IsObject(_referenceHeaderElementName))
				{
					ObjectNameCollection captions = new ObjectNameCollection();

					Guid groupGuid;
					string caption;
					// With true, the header also yields a caption. Only a non-empty caption is
					// added, so a reference without one is not listed in the progress report.
					groupGuid = ReadGroupHeader(reader, true, out caption);
					if (!string.IsNullOrEmpty(caption))
					{
						captions.Add(groupGuid, caption, ReferenceImportType.Create);
					}

					// The catalog is read here because it comes before the structure in the
					// stream. It is used only if the group is created below.
					List<string> catalog = ReadCatalog(reader);

					// A name matching neither case reads nothing more, but the reference is still
					// reported and its object closed.
					switch (reader.GetNextName())
					{
						case "Structure":
							reader.ReadStartElement("Structure");

							ParameterGroupCollection sourceGroups = ReadParameterGroups(reader);

							// Hierarchy tables are registered before the settings filter runs, so
							// groups that the filter drops are still registered.
							context.RegisterImportingReferenceHierarchyTypes(sourceGroups.Where(x => x.GroupType == ParameterGroupType.HierarchyTable));

							// In by-settings mode, each setting whose ReferenceGuid matches a
							// source group adds that master group and the first Table group under
							// it. It then adds groups picked by guid from each of the setting's
							// lists, or every group of that kind when a list is null. For example,
							// with Links null and ObjectLists empty, all IsLink groups are added
							// and no object-list groups.
							if (context.IsBySettingsMode)
							{
								var filteredParameterGroup = new ParameterGroupCollection();

								foreach (var setting in context.Settings)
								{
									// A setting whose reference is not among the source groups
									// adds nothing.
									var masterGroup = sourceGroups.FirstOrDefault(gr => gr.Key.Guid == setting.ReferenceGuid);

									//Добавление Master группы 
									if (masterGroup != null)
									{
										filteredParameterGroup.Add(masterGroup);

										var modelGroup = sourceGroups.FirstOrDefault(gr => gr.MasterGroupId == masterGroup.Key.Id && gr.GroupType == ParameterGroupType.Table);
										if (modelGroup != null)
										{
											filteredParameterGroup.Add(modelGroup);
										}

										//Добавление Объектов
										if (setting.ParameterGroups != null)
											foreach (var parameterGroup in setting.ParameterGroups)
											{
												filteredParameterGroup.AddRange(sourceGroups.Where(gr => gr.Key.Guid == parameterGroup.Guid));
											}
										else
											filteredParameterGroup.AddRange(sourceGroups.Where(gr => gr.GroupType == ParameterGroupType.Table));

										//Добавление Вложений
										if (setting.Links != null)
											foreach (var link in setting.Links)
											{
												filteredParameterGroup.AddRange(sourceGroups.Where(gr => gr.Key.Guid == link.Guid));
											}
										else
											filteredParameterGroup.AddRange(sourceGroups.Where(gr => gr.IsLink));

										//Добавление Связей
										if (setting.ObjectLists != null)
											foreach (var objectList in setting.ObjectLists)
											{
												filteredParameterGroup.AddRange(sourceGroups.Where(gr => gr.Key.Guid == objectList.ReferenceGuid));
											}
										else
											filteredParameterGroup.AddRange(sourceGroups.Where(gr => gr.IsObjectsList));
									}
								}

								sourceGroups = filteredParameterGroup;

								// When the filter leaves no groups, the caption is dropped so the
								// reference is not reported as created. The empty collection still
								// goes through the steps below.
								if (sourceGroups.Count == 0)
								{
									captions.Remove(groupGuid);
								}
							}

							// The checks are nested. Below 30 only UserControl is copied from the
							// XML attribute, below 27 SchemeID and DefaultStageID are copied too,
							// and below 19 IsVisible is also read. For example, a version-18 file
							// goes through all of them, while a version-28 file only gets
							// UserControl.
							if (_currentSchemaVersion < 30)
							{
								foreach (ParameterGroup group in sourceGroups)
								{
									if (group.Parameters != null && group.Parameters.Count > 0)
									{
										foreach (ParameterInfo parameter in group.Parameters)
										{
											if (parameter.XAttributes != null && parameter.XAttributes.Length > 0)
											{
												var userControlAttribute = parameter.XAttributes.FirstOrDefault(a => a.Name == "UserControl");

												if (userControlAttribute != null)
												{
													parameter.UserControl = userControlAttribute.Value;
												}
											}
										}
									}

									if (group.XAttributes != null && group.XAttributes.Length > 0)
									{
										if (_currentSchemaVersion < 27)
										{
											if (_currentSchemaVersion < 19)
											{
												XmlAttribute visibleAttribute = group.XAttributes.FirstOrDefault(a => a.Name == "IsVisible");
												// Only an explicit false changes the visibility;
												// true or a missing attribute keeps the deserialized
												// value. Convert.ToBoolean throws FormatException on
												// any text other than true or false.
												if (visibleAttribute != null && !Convert.ToBoolean(visibleAttribute.Value))
												{
													group.Visibility = ParameterGroupVisibility.Invisible;
												}
											}

											XmlAttribute schemeAttribute = group.XAttributes.FirstOrDefault(a => a.Name == "SchemeID");
											if (schemeAttribute != null)
											{
												// Convert.ToInt32 throws on text that is not a
												// number, which ends the import here.
												group.SchemeId = Convert.ToInt32(schemeAttribute.Value);
											}

											XmlAttribute defaultStageAttribute = group.XAttributes.FirstOrDefault(a => a.Name == "DefaultStageID");
											if (defaultStageAttribute != null)
											{
												group.DefaultStageId = Convert.ToInt32(defaultStageAttribute.Value);
											}
										}
									}
								}
							}

							// Below this version the access flag exists only as an attribute. Only
							// a true value sets CheckAccess to 1; false leaves the deserialized
							// value.
							if (_currentSchemaVersion < 14000)
							{
								foreach (ParameterGroup group in sourceGroups)
								{
									if (group.XAttributes != null && group.XAttributes.Length > 0)
									{
										XmlAttribute checkAccessAttribute = group.XAttributes.FirstOrDefault(a => a.Name == "CheckAccess");
										if (checkAccessAttribute != null && Convert.ToBoolean(checkAccessAttribute.Value))
										{
											group.CheckAccess = 1;
										}
									}
								}
							}

							// Closes "Structure" before the older "ClassesStructure" block, which
							// follows it as a sibling.
							reader.ReadEndElement();

							// Older files carry a "ClassesStructure" block that must be consumed
							// to keep the reader aligned. From it, only one parameter is looked up
							// by fixed guids inside a fixed group. Its id goes into
							// context.FileExtensionParameterId, which the class import later reads
							// for Files classes of such files.
							if (_currentSchemaVersion < 26)
							{
								reader.ReadStartElement("ClassesStructure");
								ParameterGroupCollection groups = ReadParameterGroups(reader);
								reader.ReadEndElement();
								if (groups.Count > 0)
								{
									ParameterGroup fileGroup = groups.Find(new Guid("949DDCC0-3A58-4D70-88BC-CE18BA004BD0"));
									if (fileGroup != null)
									{
										ParameterInfo extensionParameter = fileGroup.Parameters.Find(new Guid("44FEA621-E788-48FE-A3A9-73B9F60F2C50"));
										if (extensionParameter != null)
										{
											context.FileExtensionParameterId = extensionParameter.Key.Id;
										}
									}
								}
							}

							// The context switch for the master group covers only catalog creation
							// and group import of this reference, and is disposed before the next
							// one.
							using (new ContextModeSwitch(context, sourceGroups.GetMasterGroup()))
							{
								// The catalog is created unless merge mode is on and a group with
								// this reference guid already exists. In that case the existing
								// group keeps its catalog.
								if (!context.IsMergeMode || ParameterGroupsGateway.GetParameterGroup(groupGuid, false) == null)
								{
									CreateGroupCatalog(groupGuid, catalog, context);
								}

								await ImportParameterGroups(sourceGroups, context, captions).ConfigureAwait(false);
							}

							break;

						case "StructureIdentify":
							// Only keys of groups, parameters, signatures and stages are read, so
							// later sections can map this reference's ids. Nothing is created, and
							// the reference is reported with type AddObjects.
							captions.SetType(groupGuid, ReferenceImportType.AddObjects);

							reader.ReadStartElement("StructureIdentify");
							ReadParameterGroupKeys("ParameterGroups", reader, context, IncludeObjects);
							ReadParameterInfoKeys("Parameters", reader, context);
							ReadSignatureKeys("Signatures", reader, context);
							ReadStageKeys("Stages", reader, context);
							reader.ReadEndElement();

							// A "ClassesStructureIdentify" sibling in older files is skipped
							// whole, since only the class keys read later are used.
							if (_currentSchemaVersion < 26 && reader.GetNextName() == "ClassesStructureIdentify")
							{
								reader.Skip();
							}

							break;
					}

					// Progress is reported once per reference, even when captions is empty.
					await OnProcess(captions, ImportPartObjectNames.References).ConfigureAwait(false);

					reader.ReadEndObject();
				}

				reader.ReadEndArray();
			}

			await UpdateParameterGroupsLinks(context).ConfigureAwait(false);
		}

		/// <summary>
		/// Signature types are imported first. Then the groups are created, and after that their
		/// parameters and the groups themselves are updated. Signing parameters come last and only
		/// when IncludeSigningParameters is set.
		/// </summary>
		private async Task ImportParameterGroups(ParameterGroupCollection sourceGroups, ImportContext context, ObjectNameCollection captions)
		{
			await ImportGroupsSignatureTypes(sourceGroups, context).ConfigureAwait(false);

			CreateParameterGroups(sourceGroups, context, captions);

			UpdateParameters(sourceGroups, context);

			UpdateParameterGroups(sourceGroups, context);

			if (IncludeSigningParameters)
				ImportSigningParameters(sourceGroups);
		}

		/// <summary>
		/// Files below version 22 keep table-group indexes under the master group. So each index's
		/// GroupId is overwritten with MasterGroupId, changing the index objects in place, before
		/// it is saved. Every other case uses the base behaviour.
		/// </summary>
		protected override void SaveParameterGroupIndexes(ImportContext context, ParameterGroup group)
		{
			if (_currentSchemaVersion < 22 && group.GroupType == ParameterGroupType.Table)
			{
				var indexesGateway = new IndexesGateway(this);

				foreach (var index in group.Indexes)
				{
					index.GroupId = group.MasterGroupId;
					indexesGateway.SaveIndex(index, context);
				}
			}
			else
			{
				base.SaveParameterGroupIndexes(context, group);
			}
		}

		/// <summary>
		/// Goes through each "Reference" of "ReferenceGroupSettings", collects its
		/// ClassGroupSettings and maps each GroupId to the target id. Only settings whose group is
		/// found in that reference's tree and is a link are saved. If the Guid attribute does not
		/// parse, the collected settings are discarded.
		/// </summary>
		private void ImportAdditionalReferenceSettings(TextDataReader reader, ImportContext context)
		{
			if (!reader.ReadStartArray("ReferenceGroupSettings"))
				return;

			var groupSettings = new List<ClassGroupSettings>();

			while (reader.IsObject(_referenceHeaderElementName))
			{
				string guidAttribute = null;
				reader.ReadStartObject(_referenceHeaderElementName, () => guidAttribute = reader.ReadStringAttribute("Guid"));

				if (reader.ReadStartArray("GroupSettings"))
				{
					while (reader.IsObject("ClassGroupSettings"))
					{
						ClassGroupSettings setting = reader.Deserialize<ClassGroupSettings>();
						groupSettings.Add(setting);
					}

					if (groupSettings.Count > 0 && Guid.TryParse(guidAttribute, out Guid guid))
					{
						ParameterGroupCollection groups = ParameterGroupsGateway.GetParameterGroupTree(guid, LoadChildParameterGroupsMode.ReferencesOnly, false);

						foreach (var setting in groupSettings)
						{
							// FindNewObject turns the source group id into the target id, using
							// mappings recorded during structure import.
							setting.GroupId = context.FindNewObject(setting.GroupId, ImportedObjectType.ParameterGroup);

							var group = groups.FirstOrDefault(x => x.Key.Id == setting.GroupId);

							// Settings whose group is missing from the tree or is not a link are
							// dropped without notice.
							if (group != null && group.IsLink)
							{
								group.GetMasterGroupId();

								ClassesGateway.SetClassGroupSettings(setting);
							}
						}
					}

					// The list is shared across references, so it is cleared after each one.
					groupSettings.Clear();
					reader.ReadEndArray();
				}

				reader.ReadEndElement();
			}

			reader.ReadEndArray();
		}

		/// <summary>
		/// For each "Reference", reads the header guid, the external linked node and the optional
		/// external key arrays. These arrays hold source keys of groups, parameters and classes
		/// outside the reference. It then reads either "Classes", which are imported, or an
		/// identify block, which only registers keys. A Nomenclature reference is held back and
		/// imported after the loop under its own context switch.
		/// </summary>
		private async Task ImportClasses(TextDataReader reader, ImportContext context)
		{
			if (!reader.ReadStartArray("ReferenceClasses"))
				return;

			ClassesStructure nomenclatureClasses = null;
			while (reader.IsObject(_referenceHeaderElementName))
			{
				var classesStructure = new ClassesStructure
				{
					UniqueIdentifier = ReadGroupHeader(reader, true)
				};

				ReadElementsFromExternalLinkedNode(reader, context, classesStructure.UniqueIdentifier);

				if (reader.ReadStartArray("ExternalParameterGroups"))
				{
					// Each array fills one slot of External, indexed by ExternalItemType. An
					// absent array leaves its slot unset.
					classesStructure.External[(int)ClassesStructure.ExternalItemType.ParameterGroups] = ReadKeys(reader, 100);
					reader.ReadEndArray();
				}

				if (reader.ReadStartArray("ExternalParameters"))
				{
					classesStructure.External[(int)ClassesStructure.ExternalItemType.Parameters] = ReadKeys(reader, 100);
					reader.ReadEndArray();
				}

				if (reader.ReadStartArray("ExternalClasses"))
				{
					classesStructure.External[(int)ClassesStructure.ExternalItemType.Classes] = ReadKeys(reader, 100);
					reader.ReadEndArray();
				}

				// The check keeps GetNextName from running when the object has no further element,
				// such as an end of object.
				if (reader.IsElement)
					switch (reader.GetNextName())
					{
						case "Classes":
							ReadClasses(reader, context, classesStructure, ref nomenclatureClasses);
							break;

						case "ClassesIdentify":
						case "SlaveGroupsClassesIdentify":
							ReadClassesIdentify(reader, context, classesStructure);
							break;
					}

				reader.ReadEndObject();
			}

			if (nomenclatureClasses != null)
			{
				using (new ContextModeSwitch(context, ParameterGroupsGateway.GetParameterGroup(context.FindNewGuid(nomenclatureClasses.UniqueIdentifier), true)))
				{
					ImportClasses(nomenclatureClasses, context);
				}
			}

			reader.ReadEndArray();
			// Progress is reported once after every reference, with no captions.
			await OnProcess().ConfigureAwait(false);
		}

		/// <summary>
		/// Runs under a context switch for the target group, found by mapping the source reference
		/// guid through FindNewGuid. It deserializes the reference's classes, then each slave
		/// group's classes paired with that group's guid. In files below 27 a second external
		/// linked node follows each slave group's data.
		/// </summary>
		private void ReadClasses(TextDataReader reader, ImportContext context, ClassesStructure classesStructure, ref ClassesStructure nomenclatureClasses)
		{
			using (new ContextModeSwitch(context, ParameterGroupsGateway.GetParameterGroup(context.FindNewGuid(classesStructure.UniqueIdentifier), true)))
			{
				reader.ReadStartElement("Classes");
				classesStructure.ClassesInfo = reader.Deserialize<ReferenceClassesInfo>();
				reader.ReadEndElement();

				if (reader.ReadStartArray("SlaveGroupsClasses"))
				{
					classesStructure.SlaveGroupsClasses = new List<KeyValuePair<Guid, ReferenceClassesInfo>>();
					while (reader.IsObject(_parameterGroupHeaderElementName))
					{
						Guid guid = ReadGroupHeader(reader, false);

						ReadElementsFromExternalLinkedNode(reader, context, classesStructure.UniqueIdentifier);

						classesStructure.SlaveGroupsClasses.Add(new KeyValuePair<Guid, ReferenceClassesInfo>(guid, reader.Deserialize<ReferenceClassesInfo>()));

						if (_currentSchemaVersion < 27)
						{
							ReadElementsFromExternalLinkedNode(reader, context, classesStructure.UniqueIdentifier);
						}

						reader.ReadEndObject();
					}
					reader.ReadEndArray();
				}

				if (classesStructure.UniqueIdentifier == SystemParameterGroups.Nomenclature)
				{
					nomenclatureClasses = classesStructure;
				}
				else
				{
					ImportClasses(classesStructure, context);
				}
			}
		}

		/// <summary>
		/// External keys are registered first, then the class keys of the reference and of each
		/// slave group. In JSON each slave group's keys sit in a "ClassesIdentify" array; in XML
		/// they follow the group header directly.
		/// </summary>
		private void ReadClassesIdentify(TextDataReader reader, ImportContext context, ClassesStructure classesStructure)
		{
			RegisterExternalGroups(classesStructure.External[(int)ClassesStructure.ExternalItemType.ParameterGroups], context, false);
			RegisterExternalParameters(classesStructure.External[(int)ClassesStructure.ExternalItemType.Parameters], context);
			RegisterExternalClasses(classesStructure.External[(int)ClassesStructure.ExternalItemType.Classes], context);

			if (reader.ReadStartArray("ClassesIdentify"))
			{
				ReadClassKeys(reader, context);
				reader.ReadEndArray();
			}

			if (reader.ReadStartArray("SlaveGroupsClassesIdentify"))
			{
				while (reader.IsObject(_parameterGroupHeaderElementName))
				{
					ReadGroupHeader(reader, false);
					if (!reader.IsJson || reader.ReadStartArray("ClassesIdentify"))
					{
						ReadClassKeys(reader, context);
						if (reader.IsJson)
							reader.ReadEndArray();
					}
					reader.ReadEndObject();
				}
				reader.ReadEndArray();
			}
		}

		/// <summary>
		/// Builds, for each External slot, a dictionary from source id to target id by matching
		/// guids against the target database, leaving out keys not found there. It then copies
		/// values from older files' raw elements and imports the reference's classes, group
		/// settings and signing parameters. After that it does the same for each slave group with
		/// the same key dictionaries.
		/// </summary>
		private void ImportClasses(ClassesStructure classesStructure, ImportContext context)
		{
			// A dictionary is made for every slot, with capacity 0 when the slot is null, so
			// indexing by ExternalItemType below is always valid.
			var classesKeys = classesStructure.External.Select(keys => new Dictionary<int, int>(keys?.Count ?? 0)).ToArray();

			if (classesStructure.External[(int)ClassesStructure.ExternalItemType.ParameterGroups] != null)
			{
				var backupGroups = classesStructure.External[(int)ClassesStructure.ExternalItemType.ParameterGroups];

				RegisterExternalGroups(backupGroups, context, false);
				var groups = ParameterGroupsGateway.GetParameterGroups(backupGroups.Select(key => key.Guid), false, false, true, true, false);
				foreach (GuidKey key in backupGroups)
				{
					ParameterGroup group = groups.Find(gr => gr.Key.Guid == key.Guid);
					// Dictionary.Add throws ArgumentException if two external keys share the same
					// source Id.
					if (group != null)
						classesKeys[(int)ClassesStructure.ExternalItemType.ParameterGroups].Add(key.Id, group.Key.Id);
				}
			}

			if (classesStructure.External[(int)ClassesStructure.ExternalItemType.Parameters] != null)
			{
				List<GuidKey> backupParameters = classesStructure.External[(int)ClassesStructure.ExternalItemType.Parameters];
				RegisterExternalParameters(backupParameters, context);
				ParameterInfoCollection parameters = ParametersGateway.GetParameters(backupParameters.Select(key => key.Guid));
				foreach (GuidKey key in backupParameters)
				{
					ParameterInfo parameter = parameters.Find(par => par.Key.Guid == key.Guid);
					if (parameter != null)
						classesKeys[(int)ClassesStructure.ExternalItemType.Parameters].Add(key.Id, parameter.Key.Id);
				}
			}

			if (classesStructure.External[(int)ClassesStructure.ExternalItemType.Classes] != null)
			{
				List<GuidKey> backupClasses = classesStructure.External[(int)ClassesStructure.ExternalItemType.Classes];
				RegisterExternalClasses(backupClasses, context);
				var classes = ClassesGateway.GetClassesKeys(backupClasses.Select(key => key.Guid).ToList());
				foreach (GuidKey key in backupClasses)
				{
					GuidKey cls = classes.Find(cl => cl.Guid == key.Guid);
					if (cls != null)
						classesKeys[(int)ClassesStructure.ExternalItemType.Classes].Add(key.Id, cls.Id);
				}
			}

			var classes_ = classesStructure.ClassesInfo;

			// Below 29 the unique index id is the text of the first "int" child of the "Indexes"
			// element. If that child is missing or is not a number, UniqueIndexId is left as
			// deserialized.
			if (_currentSchemaVersion < 29)
			{
				foreach (ClassObject cls in classes_.Classes)
				{
					XmlElement element = cls.XElements.FirstOrDefault(e => e.Name == "Indexes");
					if (element != null)
					{
						if (element.ChildNodes.Count > 0 && element.ChildNodes[0].Name == "int" && int.TryParse(element.ChildNodes[0].InnerText, out int index))
						{
							cls.UniqueIndexId = index;
						}
					}
				}
			}

			// Below 26 a file extension is held as an unused additional parameter, whose id the
			// structure step recorded; its value is moved in through SetFileExtension. The check
			// on FileExtensionParameterId > 0 limits this to imports where that id was found.
			if (_currentSchemaVersion < 26 && classesStructure.UniqueIdentifier == SystemParameterGroups.Files && context.FileExtensionParameterId > 0)
			{
				foreach (ClassObject cls in classes_.Classes)
				{
					if (cls.UnusedAdditionalParameters != null)
					{
						Parameter additionalParameter = cls.UnusedAdditionalParameters.Parameters.Find(p => p.ParameterId == context.FileExtensionParameterId);
						if (additionalParameter?.Value != null)
						{
							cls.SetFileExtension(additionalParameter.Value.ToString());
						}
					}
				}
			}

			bool fileImporting = classesStructure.UniqueIdentifier == SystemParameterGroups.Files;
			// FindNewObject gives the target id of the reference group, so the classes are saved
			// under it.
			int classGroupId = context.FindNewObject(classesStructure.UniqueIdentifier);

			ImportClasses(
				new GuidKey { Guid = classesStructure.UniqueIdentifier, Id = classGroupId },
				classes_,
				context,
				classesKeys,
				fileImporting);

			if (classes_.GroupSettings != null)
			{
				foreach (ClassGroupSettings settings in classes_.GroupSettings)
				{
					// Without ExternalData the settings are applied at once. Otherwise they are
					// collected under the reference guid in ExternalData.
					if (context.ExternalData == null)
					{
						UpdateClassGroupSettings(settings, context);
					}
					else
					{
						context.ExternalData[classesStructure.UniqueIdentifier].ClassGroupSettings.Add(settings);
					}
				}
			}

			if (IncludeSigningParameters)
			{
				ImportSigningParameters(classGroupId, classes_.Classes, context);
			}

			// Slave groups reuse the key dictionaries built above; the Files check is made again
			// for each slave group's guid.
			if (classesStructure.SlaveGroupsClasses != null)
			{
				foreach (var data in classesStructure.SlaveGroupsClasses)
				{
					classes_ = data.Value;
					fileImporting = data.Key == SystemParameterGroups.Files;
					int groupId = context.FindNewObject(data.Key);

					ImportClasses(
						new GuidKey { Guid = data.Key, Id = groupId },
						classes_,
						context,
						classesKeys,
						fileImporting);

					if (classes_.GroupSettings != null)
					{
						foreach (ClassGroupSettings settings in classes_.GroupSettings)
						{
							if (context.ExternalData == null)
							{
								UpdateClassGroupSettings(settings, context);
							}
							else
							{
								context.ExternalData[classesStructure.UniqueIdentifier].ClassGroupSettings.Add(settings);
							}
						}
					}

					if (IncludeSigningParameters)
					{
						ImportSigningParameters(groupId, classes_.Classes, context);
					}
				}
			}
		}
		#endregion

		public XmlImportGateway(SelroLia.DOCs.Database.DatabaseGateway database, ClientSessionData session)
			: base(database, session)
		{
		}

		/// <summary>
		/// The client asked for the structure. The structure section is read in any case, since
		/// objects, views and accesses are mapped to the target through its keys.
		/// </summary>
		public bool IncludeStructure { get; set; } = true;

		/// <summary>
		/// Objects of the "ReferenceObjects" section are imported.
		/// </summary>
		public bool IncludeObjects { get; set; } = true;

		/// <summary>
		/// View settings of the "ReferenceSettings" section are imported.
		/// </summary>
		public bool IncludeViews { get; set; } = true;

		/// <summary>
		/// Dialogs of the "ReferenceDialogs" section are imported.
		/// </summary>
		public bool IncludeDialogs { get; set; } = true;

		/// <summary>
		/// Accesses of the "ReferenceAccesses" section are imported; otherwise default accesses are set.
		/// </summary>
		public bool IncludeAccesses { get; set; }

		/// <summary>
		/// The client asked for the applications; the file's "Applications" section has no importer and is skipped.
		/// </summary>
		public bool IncludeApplications { get; set; }

		/// <summary>
		/// Signing parameters of the imported groups and classes are imported.
		/// </summary>
		public bool IncludeSigningParameters { get; set; }

		/// <summary>
		/// Version of the database before its last update (0 when unknown). Reference settings
		/// exported from a newer version are reset before the file's settings are loaded.
		/// </summary>
		public int OldDatabaseVersion { get; set; }

		/// <summary>
		/// Reads a whole exchange file in the order ExportGateway.ExportLinkedObjectsAsync writes it:
		/// header, structure, classes, views, dialogs, external linked objects, objects, catalogs,
		/// accesses, additional reference settings and applications.
		/// </summary>
		public async Task ImportAsync(TextDataReader reader, ImportContext context)
		{
			// ReadHeader runs first, since the schema version it reads from the header steers
			// every later step.
			reader.ReadStartDocument();
			reader.ReadStartElement("SelroLiaDOCsDataExchangeFile");
			ReadHeader(reader, context);

			await ImportStructure(reader, context).ConfigureAwait(false);
			await ImportClasses(reader, context).ConfigureAwait(false);
			await ImportViewSettings(reader, context).ConfigureAwait(false);
			await ImportDialogData(reader, context).ConfigureAwait(false);
			await ImportExternalLinkedObjects(reader, context).ConfigureAwait(false);
			await ImportObjectData(reader, context).ConfigureAwait(false);
			ImportCatalogs(reader, context);
			await ImportAccesses(reader, context).ConfigureAwait(false);
			ImportAdditionalReferenceSettings(reader, context);

			if (reader.IsElement && reader.GetNextName() == "Applications")
				reader.Skip();

			// Closes the root "SelroLiaDOCsDataExchangeFile" element opened at the start.
			reader.ReadEndElement();
		}
	}
}
