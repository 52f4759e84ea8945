/*
 * Imports classes from a legacy source database into the reference classifiers of the destination
 * database. Run goes through the references chosen for import and maps each one to new parameter
 * groups through LegacyGroups. ComareRefrence prepares the legacy classes, which become
 * ClassObject records with hierarchy links. Classes already recorded in the shared ImportContext
 * are dropped, and ImportGateway saves the rest. After all groups are done, nomenclature classes
 * still missing a linked reference are relinked through FindLinkedClass and saved again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Converter.Legacy;
using SelroLia.DOCs.Converter.OldDatabaseMetods;
using SelroLia.DOCs.Converter.Properties;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Stages;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.ServerSetup.Actions;

namespace SelroLia.DOCs.Converter.Actions
{
	/// <summary>
	/// Setup action run against an open destination session; the source connection is fixed when
	/// the action is constructed.
	/// </summary>
	class ImportClassesAction : SetupAction
	{
		private string _sourceServerName { get; set; }
		private string _sourceDbName { get; set; }
		private string _sourceUserLogin { get; set; }
		private string _sourceUserPassword { get; set; }
		/// <summary>
		/// Gateway to the legacy database, built once in the constructor and shared by every
		/// comparison in Run.
		/// </summary>
		private SqlDatabaseGateway _sourceDatabase;

		/// <summary>
		/// Shared map between old and new objects; it is read to skip duplicates and written as
		/// classes are registered or imported.
		/// </summary>
		private ImportContext _context;

		/// <summary>
		/// Decides which legacy references take part; only entries with import set are processed.
		/// </summary>
		private ImportedRefrenceList _refrenceList;

		public ImportClassesAction(ImportContext context, string sourceServerName, string sourceDbName,
			string sourceUserLogin, string sourceUserPassword, ImportedRefrenceList refrenceList)
		{
			_context = context;
			_sourceServerName = sourceServerName;
			_sourceDbName = sourceDbName;
			_sourceUserLogin = sourceUserLogin;
			_sourceUserPassword = sourceUserPassword;
			// Connects on port 1433; this gateway is reused for the whole run.
			_sourceDatabase = DatabaseGateway.CreateSqlGateway(_sourceServerName, _sourceDbName, sourceUserLogin, _sourceUserPassword, 1433, 600);
			_refrenceList = refrenceList;
		}

		protected override void Run(DatabaseSession destinationDatabaseSession)
		{
			// Empties the group cache so lookups in this run start fresh.
			ParameterGroupCache.Clear();

			ParameterGroupsGateway destenationGroupsGateway = new ParameterGroupsGateway(destinationDatabaseSession.Database, DefaultSession);
			LegacyGroups legacyGroups = new LegacyGroups(destinationDatabaseSession);
			// Must run before the FindNew, FindNewListAdd and FindOld calls below, which read the
			// loaded legacy data.
			legacyGroups.Load();
			


			// Nomenclature classes created in this run, keyed by destination class GUID, kept for
			// the relinking pass after the main loop.
			Dictionary<Guid, ClassDocs11> DefaultNomClasses = new Dictionary<Guid, ClassDocs11>();

			ClassesGateway destenationClassGateway = new ClassesGateway(destinationDatabaseSession.Database, DefaultSession);
			OldDatabase oldDb = new OldDatabase(_sourceDatabase);

			//выбор стадии тем классам, котрые их поддерживают

			var schemes = (new SchemeStageGateway(destinationDatabaseSession.Database, DefaultSession)).GetSchemes(null);
			// Either the scheme or the stage may be null; if the scheme is missing, no stage
			// fields are set on new classes.
			var defaultScheme = schemes.Schemes.FirstOrDefault(s => s.Key.Guid == OldObjectsGuid.DefaultOldStagesScheme);
			var defaultStage = schemes.Stages.FirstOrDefault(stg => stg.Key.Guid == new Guid("69648F33-CE9C-465C-B786-4950D2AF6637"));

			// Users, units, file servers and message info groups are excluded even when marked for
			// import.
			foreach (var refrence in _refrenceList.References.FindAll(@or => @or.import && 
			@or.rowguid != SystemParameterGroups.Users && 
			@or.rowguid != SystemParameterGroups.Units && 
			@or.rowguid != SystemParameterGroups.FileServers && 
			@or.rowguid != OldGroupsGuid.MessageInfo))
			{
				var newGrs = legacyGroups.FindNewListAdd(refrence.rowguid);
				// The Documents reference also brings in the Files group, so file classes are
				// imported with it.
				if (refrence.rowguid == SystemParameterGroups.Documents)
				{
					var filesGr = legacyGroups.FindNew(SystemParameterGroups.Files, SystemParameterGroups.Files);
					if (filesGr != null) newGrs.Add(filesGr);
				}
				foreach (var newGr in newGrs)
				{
					// Limits FindOld to legacy groups with one of these import modes.
					var importTypes = new List<SourceImportRec>
					{
						SourceImport.auto,
						SourceImport.intoExisting,
						SourceImport.convertToList
					};
					// A group set to convert to a list gets no classes when the group GUID allows
					// conversion and the old data passes the check.
					if (newGr != null && newGr.Import == SourceImport.convertToList)
					{
						if (OldGroupsGuid.ConvertibleToList(newGr.OldGuid) 
							&& oldDb.IsValidToListConversion(newGr, legacyGroups.legacyParameters))
						{
							continue;
						}
					}
					ParameterGroupCollection parameterGroups = destenationGroupsGateway.GetParameterGroupTree(new GuidKey(0, newGr.NewGuid), LoadChildParameterGroupsMode.All, true, true);
					ComareRefrence compareReference = new ComareRefrence(newGr, _sourceDatabase, destinationDatabaseSession.Database, legacyGroups, false, 0);
					// Prepare must run before MasterGroup and PrepareClasses are used; a null
					// master group means nothing can be compared for this group.
					compareReference.Prepare(true);
					if (compareReference.MasterGroup == null)
					{
						continue;
						
					}
					foreach (var parameterGroup in parameterGroups)
					{
						int nodeTypeId = parameterGroup.Key.Id;
						ReferenceClassesInfo referenceClasses = destenationClassGateway.GetReferenceClasses(parameterGroup.Key.Id, true, false);
						ParameterGroupCollection childParameterGroups = destenationGroupsGateway.GetParameterGroupTree(new GuidKey(nodeTypeId, Guid.Empty), LoadChildParameterGroupsMode.All, false, true);
						var oldGrs = legacyGroups.FindOld(parameterGroup.Key.Guid, newGr.NewGuid, importTypes);
						ClassObject defaultClass = null;
						// Only nomenclature and files have a default class; it becomes the base of
						// every new class in that group, and other groups get base 0.
						if (parameterGroup.Key.Guid == SystemParameterGroups.Nomenclature)
						{
							defaultClass = referenceClasses.Classes.Find(cl => cl.Key.Guid == new Guid("7688D7FC-5524-4B5F-9BEA-F02AD1E8E0A7"));
						}
						else if (parameterGroup.Key.Guid == SystemParameterGroups.Files)
						{
							defaultClass = referenceClasses.Classes.Find(ClassObject =>
							ClassObject.Key.Guid == new Guid("4731E1B6-B27E-4895-BE2F-B8140316BFC0"));
						}
						foreach (LegacyGroups.LegacyGroup oldGr in oldGrs)
						{
							ReferenceClassesInfo toClasses = new ReferenceClassesInfo();
							ReferenceClassesInfo newClasses = new ReferenceClassesInfo();
							List<ClassDocs11> oldClasses = compareReference.PrepareClasses(parameterGroup, legacyGroups, oldGr, referenceClasses, true);
							List<GuidKey> classesHierarchy = new List<GuidKey>();
							foreach(var oldClass in oldClasses)
							{
								if (oldClass.legacyClass != null)
								{
									// A legacy class with no target GUID gets a new one, saved
									// back so later passes and runs reuse the same GUID.
									if (oldClass.legacyClass.destinationClassGUID == Guid.Empty)
									{
										oldClass.legacyClass.destinationClassGUID = Guid.NewGuid();
										legacyGroups.legacyClasses.InsertOrUpdate(oldClass.legacyClass);
									}
									//проверка на наличие данного типа связи вынесена в сравнение
									if (SourceImport.Skip(oldClass.legacyClass.import))
									{
										continue;
									}
									//чтобы узнать класс-источник ищем класс в целевом классификаторе по guid источника
									ClassObject destinationClass = referenceClasses.Classes.Find(ClassObject =>
													ClassObject.Key.Guid == oldClass.legacyClass.destinationClassGUID);
									//если целевого класса нет (заранее не создан), то ищем по guid класса источника
									if (destinationClass == null)
									{
										destinationClass = referenceClasses.Classes.Find(ClassObject =>
													ClassObject.Key.Guid == oldClass.legacyClass.sourceClassGUID);									
									}
									// An existing class is not created again; its mapping is
									// registered only when neither the new nor the old side is in
									// the context yet.
									if (destinationClass != null)
									{
										if (oldClass.NodeTypeID > 0)
										{
											if (_context.FindNewObject(oldClass.NodeTypeID, -destinationClass.GroupId, SelroLia.DOCs.Data.ImportedObjectType.Class) == 0)
											{
												if (_context.FindOldObject(oldClass.s_Guid) == 0)
												{
													_context.RegisterCompleteImportedObject(new GuidKey(oldClass.NodeTypeID, oldClass.s_Guid), -destinationClass.GroupId,
														destinationClass.Key.Id, SelroLia.DOCs.Data.ImportedObjectType.Class);
												}
											}
										}
										continue;
									}
									ClassObject classObject = new ClassObject();

									// Source classes that are node types get Id 0; others keep the
									// legacy node type id.
									classObject.Key.Id = OldObjectsGuid.IsNodeType(oldClass.legacyClass.sourceClassGUID) ? 0 : oldClass.NodeTypeID;
									classObject.Key.Guid = oldClass.legacyClass.destinationClassGUID;
									classObject.Name = oldClass.s_Name;
									classObject.Description = oldClass.NodeComment;
									classObject.CanCreateInRoot = oldClass.Root;
									if (oldClass.Icon != null)
									{
										classObject.Icon = IconConverter.ConvertLegacyIcon(oldClass.Icon);
									}
									//Положим в список информацию о иерархии

									classesHierarchy.Add(new GuidKey(oldClass.s_ClassID, classObject.Key.Guid));

									// Group ids are stored as negative values: 15 or -15 both give
									// -15.
									classObject.GroupId = -Math.Abs(parameterGroup.Key.Id);
									classObject.Abstract = false;//не нужно, кроме nullable пост.ошибке 706
									classObject.UseBaseClassIcon = false;//не нужно, кроме nullable пост.ошибке 706
									classObject.BaseClassId = 0;//не нужно, кроме nullable пост.ошибке 706
									classObject.Sealed = true;
									// Replaces the 0 set two lines above with the negated default
									// class id, or leaves 0 when there is no default class.
									classObject.BaseClassId = defaultClass != null ? -Math.Abs(defaultClass.Key.Id) : 0;
									if (!string.IsNullOrEmpty(oldClass.FileExtension))
									{
										classObject.SetFileExtension(oldClass.FileExtension);
									}
									// Attaches each other group in the tree whose master is this
									// group, or whose slave is this group and is visible Anywhere
									// or SlaveOnly.
									foreach (var childGroup in childParameterGroups)
									{
										if (parameterGroup.Key.Guid != childGroup.Key.Guid)
										{
											if (childGroup.MasterGroupId == parameterGroup.Key.Id || (childGroup.SlaveGroupId == parameterGroup.Key.Id &&
												(childGroup.LinkVisibility == LinkVisibility.Anywhere || childGroup.LinkVisibility == LinkVisibility.SlaveOnly)))
											{
												classObject.ParameterGroups.Add(childGroup.Key.Guid);
											}
										}
									}
									// Stage settings apply only to groups that support stages; the
									// default stage is optional even when the scheme exists.
									if (parameterGroup.SupportsStages && defaultScheme != null)
									{
										if(defaultStage != null) classObject.DefaultStageId = -Math.Abs(defaultStage.Key.Id);
										classObject.SchemeId = -Math.Abs(defaultScheme.Key.Id);
									}
									if (parameterGroup.Key.Guid == SystemParameterGroups.Nomenclature)
									{
										int _outReferenceClassId;
										int _outReferenceId;
										if (!FindLinkedClass(legacyGroups, oldClass, destenationGroupsGateway, destenationClassGateway, out _outReferenceClassId, out _outReferenceId))
										{
											// A nomenclature class with no linked class is
											// dropped, and the hierarchy entry added for it just
											// above is removed from the end of the list.
											classesHierarchy.RemoveAt(classesHierarchy.Count - 1);
											continue;
										}
										// Only the first legacy class seen for a destination GUID
										// is kept for relinking.
										if (!DefaultNomClasses.ContainsKey(classObject.Key.Guid))
										{
											DefaultNomClasses.Add(classObject.Key.Guid, oldClass);
										}
									}

									newClasses.Classes.Add(classObject);									
								}
							}
							// Hierarchy codes decide child classes. For entries (1,A),(2,B),(0,C):
							// A gets A, B and C; B gets B and C, because code 1 entries are left
							// out; C gets none.
							if(classesHierarchy.Count > 0)
							{
								foreach(var nc in newClasses.Classes)
								{
									var ReferenceClass = nc;
									var cInfo = classesHierarchy.Find(GuidKey => GuidKey.Guid == ReferenceClass.Key.Guid);
									if (cInfo != null )
									{
										switch (cInfo.Id)
										{
											case 1://если класс является абстрактным
												ReferenceClass.ChildObjectClasses.AddRange(classesHierarchy.Select(gk => gk.Guid));
												break;											
												case 2://родительский
												ReferenceClass.ChildObjectClasses.AddRange(classesHierarchy.FindAll(GuidKey => GuidKey.Id != 1).Select(gk => gk.Guid));
												break;											
												case 0://классы могут быть с разными параметрами классификатора, это уже учтено в прошлом цикле
												break;					
										}
									}
									// Every new class goes to toClasses, whether or not it matched
									// a hierarchy entry.
									toClasses.Classes.Add(ReferenceClass);
								}
							}
							else
							{
								toClasses.Classes.AddRange(newClasses.Classes);
							}
							

							if (toClasses.Classes.Count == 0) continue;

							// newClasses is reused to hold only classes whose GUID the context
							// does not know, so a group reached through several references is not
							// imported twice.
							newClasses.Classes.Clear();

							foreach (var tc in toClasses.Classes)
							{
								if (_context.FindNewObject(tc.Key.Guid) == 0) newClasses.Classes.Add(tc);
							}
							ImportGateway importGateway = new ImportGateway(destenationGroupsGateway);
							importGateway.ImportClasses(parameterGroup.Key, newClasses, _context);
						}
					}
				}
			}
			// A second pass after all imports, so linked reference classes created later in the
			// loop can be found.
			if (DefaultNomClasses.Count > 0)
			{
				ParameterGroupCollection rootGroupCollection;
				List<NomenclatureClassObject> referNomClasses = new List<NomenclatureClassObject>();
				//Перелинковка для классов иерархии наменклатуры

				rootGroupCollection = destenationGroupsGateway.GetParameterGroupTree(new GuidKey(0, SystemParameterGroups.Nomenclature), LoadChildParameterGroupsMode.All, true, true);
				if (rootGroupCollection != null)
				{
					foreach (var nc in destenationClassGateway.GetReferenceClasses(rootGroupCollection.GetMasterGroup().Key.Id, true, false).Classes)
					{
						// The cast throws if a nomenclature class is not a
						// NomenclatureClassObject.
						referNomClasses.Add((NomenclatureClassObject)nc);
					}
					foreach (var oldNommenClass in DefaultNomClasses)
					{
						var nomClass = referNomClasses.Find(nc => nc.Key.Guid == oldNommenClass.Key);
						// Only classes that still have no reference and no reference class are
						// relinked; LinkedClassId is set to the reference class id.
						if (nomClass != null && nomClass.ReferenceId == 0 && nomClass.ReferenceClassId == 0)
						{
							int _referenceClassId;
							int _referenceId;
							if(FindLinkedClass(legacyGroups, oldNommenClass.Value, destenationGroupsGateway, destenationClassGateway, out _referenceClassId, out _referenceId))
							{
								nomClass.ReferenceId = _referenceId;
								nomClass.ReferenceClassId = _referenceClassId;
								nomClass.LinkedClassId = _referenceClassId;					
								//обновим объект в БД перелинковываемым справочником
								destenationClassGateway.SaveClassObject(nomClass, new ClassObjectChanges(), _context, false);
							}
						}
					}
				}
			}

			// Leaves the destination database with a session open if none remains after the
			// import.
			if (destinationDatabaseSession.Database.SessionCount == 0)
			{
				destinationDatabaseSession.Database.BeginSession();
			}
		}

		/// <summary>
		/// Finds the same legacy source class in a group other than nomenclature, then loads that
		/// group's destination tree. referenceId is the tree's master group id, and
		/// referenceClassId is the class there with the matching destination GUID. It returns true
		/// only when both ids are nonzero; on false, referenceId may still be set, but callers
		/// ignore it.
		/// </summary>
		private bool FindLinkedClass(LegacyGroups legacyGroups, ClassDocs11 oldClass, ParameterGroupsGateway groupsGateway, ClassesGateway classesGateway, out int referenceClassId, out int referenceId)
		{
			referenceClassId = 0;
			referenceId = 0;
			LegacyClasses.LegacyClass baseReferenceLegacyClass =
							legacyGroups.legacyClasses.FindClassExcludeGroup(
							oldClass.legacyClass.sourceClassGUID, oldClass.legacyClass.sourceGroupGUID,
							SystemParameterGroups.Nomenclature);
			if (baseReferenceLegacyClass != null)
			{
				ParameterGroupCollection groupCollection =
					groupsGateway.GetParameterGroupTree(new GuidKey(0, baseReferenceLegacyClass.destinaitionGroupGUID),
					LoadChildParameterGroupsMode.All, true, true);
				if (groupCollection != null && groupCollection.Count > 0)
				{
					referenceId = groupCollection.GetMasterGroup().Key.Id;
					ClassObject baseReferenceClassObject = classesGateway.GetReferenceClasses(groupCollection.GetMasterGroup().Key.Id, true, false).
							Classes.Find(cl => cl.Key.Guid == baseReferenceLegacyClass.destinationClassGUID);
					referenceClassId = baseReferenceClassObject == null ? 0 : baseReferenceClassObject.Key.Id;
				}
			}
			return referenceClassId != 0 && referenceId != 0;
		}

		public override string ToString()
		{
			// Returns the resource text used as this action's display name.
			return string.Format(Properties.Resources.TypesImpot);
		}
	}
}
