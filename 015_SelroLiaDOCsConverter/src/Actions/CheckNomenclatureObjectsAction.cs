/*
 * Compares the classes of legacy reference groups with the destination nomenclature classes, then
 * has the old database check the objects of classes that found no usable nomenclature match. Run
 * calls CheckNomenclatureObjects, which gets the group-to-classes map from the
 * CheckNomenclatureClasses overloads and passes it to OldDatabase.CheckNomenclatureObjects. The
 * groups compared come from the public NomenclatureLegacyGroups list, which must be filled before
 * Run; left empty, nothing is collected and the check returns true. Failures are reported through
 * RaiseMessage and an abort, retry or ignore dialog.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Windows.Forms;
using Microsoft.Win32.SafeHandles;

using static SelroLia.DOCs.Data.Settings;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Parameters;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.DatabaseToolkit;
using Microsoft.SqlServer.Server;
using System.Linq.Expressions;
using SelroLia.DOCs.ServerSetup.Actions;
using SelroLia.DOCs.Queries;
using SelroLia.DOCs.ServerSetup;
using SelroLia.DOCs.Converter.Legacy;
using static SelroLia.DOCs.Converter.Legacy.LegacyClasses;
using SelroLia.DOCs.Server.Queries;
using SelroLia.DOCs.Containers;
using static SelroLia.DOCs.Converter.Legacy.LegacyGroups;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Utils;
using SelroLia.DOCs.DatabaseObjects.Gateways.Queries;
using SelroLia.DOCs.Converter.OldDatabaseMetods;

namespace SelroLia.DOCs.Converter.Actions
{
	class CheckNomenclatureObjectsAction : SetupAction
	{
		/// <summary>
		/// Pairs a destination nomenclature class with the legacy class that matched it; collected
		/// in the out list of CheckNomenclatureClasses.
		/// </summary>
		public class NomenclatueOldClass
		{
			public NomenclatureClassObject NomenclatureClass { get; set; }
			public ClassDocs11 OldClass { get; set; }

			public NomenclatueOldClass(NomenclatureClassObject nomenclatureClass, ClassDocs11 oldClass)
			{
				this.NomenclatureClass = nomenclatureClass;
				this.OldClass = oldClass;
			}
		}
		/// <summary>
		/// Legacy source database; each constructor builds its own gateway on port 1433, and both
		/// checks wrap it in an OldDatabase.
		/// </summary>
		protected SqlDatabaseGateway _sourceDatabase;
		protected SelroLia.DOCs.DatabaseObjects.Import.ImportContext _context;
		/// <summary>
		/// When true, the per-group comparison is skipped, so no classes are collected and the
		/// check passes.
		/// </summary>
		protected bool CheckByHieracyTree;

		private string _sourceServerName { get; set; }
		private string _sourceDbName { get; set; }
		private string _sourceUserLogin { get; set; }
		private string _sourceUserPassword { get; set; }

		/// <summary>
		/// Constructors leave this empty; callers fill it before Run.
		/// </summary>
		public List<LegacyGroup> NomenclatureLegacyGroups = new List<LegacyGroup>();

		public CheckNomenclatureObjectsAction(ImportContext context, string sourceServerName, string sourceDbName, string sourceUserLogin, string sourceUserPassword, bool checkByHieracyTree)
		{
			this._context = context;

			this._sourceServerName = sourceServerName;
			this._sourceDbName = sourceDbName;
			this._sourceUserLogin = sourceUserLogin;
			this._sourceUserPassword = sourceUserPassword;
			_sourceDatabase = DatabaseGateway.CreateSqlGateway(_sourceServerName, _sourceDbName, _sourceUserLogin, _sourceUserPassword, 1433, 600);
			this.CheckByHieracyTree = checkByHieracyTree;
		}

		public CheckNomenclatureObjectsAction(ImportContext context, DatabaseGateway sourceDatabase, bool checkByHieracyTree)
		{
			this._context = context;

			this._sourceServerName = sourceDatabase.ServerName;
			this._sourceDbName = sourceDatabase.DatabaseName;
			this._sourceUserLogin = sourceDatabase.UserName;
			this._sourceUserPassword = sourceDatabase.Password;
			// A new gateway is built from the copied credentials rather than using the one passed
			// in.
			_sourceDatabase = DatabaseGateway.CreateSqlGateway(_sourceServerName, _sourceDbName, _sourceUserLogin, _sourceUserPassword, 1433, 600);
			this.CheckByHieracyTree = checkByHieracyTree;
		}

		public Dictionary<Int32, List<ClassDocs11>> CheckNomenclatureClasses(DatabaseSession destinationDatabaseSession)
		{
			List<NomenclatueOldClass> nomenclatueClassList;
			return CheckNomenclatureClasses(destinationDatabaseSession, out nomenclatueClassList);
		}

		public Dictionary<Int32, List<ClassDocs11>> CheckNomenclatureClasses(DatabaseSession destinationDatabaseSession, out List<NomenclatueOldClass> nomenclatueClassList)
		{
			// The three-argument overload calls Load again.
			LegacyGroups legacyGroups = new LegacyGroups(destinationDatabaseSession);
			legacyGroups.Load();
			return CheckNomenclatureClasses(destinationDatabaseSession, legacyGroups, out nomenclatueClassList);
		}

		/// <summary>
		/// Creates the list for a key on first use, so one key can gather several old classes.
		/// </summary>
		private void AddToDictionary(Dictionary<Int32, List<ClassDocs11>> classes, Int32 key, ClassDocs11 oldClass)
		{
			List<ClassDocs11> oldClasses;
			if (!classes.TryGetValue(key, out oldClasses))
			{
				oldClasses = new List<ClassDocs11>();
				oldClasses.Add(oldClass);
				classes.Add(key, oldClasses);
			}
			else
			{
				oldClasses.Add(oldClass);
			}
		}

		/// <summary>
		/// Returns, per legacy group PK, the old classes without a usable nomenclature match (null
		/// when there is no nomenclature tree), and outputs the matched pairs. An old class can
		/// also land in neither result: when its destination group or class is not found, or its
		/// nomenclature mapping is missing or skipped.
		/// </summary>
		public Dictionary<Int32, List<ClassDocs11>> CheckNomenclatureClasses(DatabaseSession destinationDatabaseSession, LegacyGroups legacyGroups, out List<NomenclatueOldClass> nomenclatueClassList)
		{

			ParameterGroupCache.Clear();
			ParameterGroupsGateway destinationParameterGroupsGateway = new ParameterGroupsGateway(destinationDatabaseSession.Database, DefaultSession);
			ClassesGateway destinationClassesGateway = new ClassesGateway(destinationDatabaseSession.Database, DefaultSession);

			OldDatabase oldDatabase = new OldDatabase(_sourceDatabase);

			List<NomenclatueOldClass> nomenclatueOldClasses = new List<NomenclatueOldClass>();

			SchemeStageGateway destinationSchemeStageGateway = new SchemeStageGateway(destinationDatabaseSession.Database, DefaultSession);

			legacyGroups.Load();

			List<NomenclatureClassObject> nomenclatureClasses = new List<NomenclatureClassObject>();
			Dictionary<Int32, List<ClassDocs11>> changeClasses = new Dictionary<Int32, List<ClassDocs11>>();
			Dictionary<Int32, List<ClassDocs11>> noChangeClasses = new Dictionary<Int32, List<ClassDocs11>>();

			Dictionary<Guid, ReferenceClassesInfo> referenceClasses = new Dictionary<Guid, ReferenceClassesInfo>();

			foreach (LegacyGroup legacyGroup in NomenclatureLegacyGroups)
			{
				// Destination tree of the group the legacy group was imported into, found by its
				// new GUID.
				ParameterGroupCollection oldTree = destinationParameterGroupsGateway.GetParameterGroupTree(new GuidKey(0, legacyGroup.NewGuid), LoadChildParameterGroupsMode.All, true, true);

				if (!this.CheckByHieracyTree)
				{
					ComareRefrence comareRefrence = new ComareRefrence(legacyGroup, _sourceDatabase, destinationDatabaseSession.Database, legacyGroups, true, 0);
					if (oldTree != null && oldTree.Count > 0)
					{
						comareRefrence.Prepare(true);
						ReferenceClassesInfo destinationClasses = destinationClassesGateway.GetReferenceClasses(oldTree.GetMasterGroup().Key.Id, true, false);
						// Only the first legacy group with a given PK contributes; its destination
						// classes are kept by NewGuid for the lookup below.
						if (!changeClasses.ContainsKey(legacyGroup.PK))
							changeClasses.Add(legacyGroup.PK, comareRefrence.PrepareClasses(oldTree.GetMasterGroup(), legacyGroups, legacyGroup, destinationClasses, false));
						if (!referenceClasses.ContainsKey(legacyGroup.NewGuid))
							referenceClasses.Add(legacyGroup.NewGuid, destinationClasses);
					}
				}
			}

			ParameterGroupCollection nomenclatureTree = destinationParameterGroupsGateway.GetParameterGroupTree(new GuidKey(0, SystemParameterGroups.Nomenclature), LoadChildParameterGroupsMode.All, true, true);

			// Nothing to match against; CheckNomenclatureObjects treats the null result as
			// success.
			if (nomenclatureTree == null)
			{
				nomenclatueClassList = nomenclatueOldClasses;
				return null;
			}

			List<SelroLia.DOCs.Converter.Legacy.LegacyClasses.LegacyClass> lClasses = legacyGroups.legacyClasses.GetAllClasses(SystemParameterGroups.Nomenclature);

			ReferenceClassesInfo nomenclatureClassesInfo = destinationClassesGateway.GetReferenceClasses(nomenclatureTree.GetMasterGroup().Key.Id, true, false);
			// Abstract classes are left out; every other class is cast to NomenclatureClassObject,
			// which throws for any other type.
			foreach (ClassObject classObject in nomenclatureClassesInfo.Classes)
			{
				if (!classObject.Abstract)
					nomenclatureClasses.Add((NomenclatureClassObject)classObject);
			}

			foreach (KeyValuePair<Int32, List<ClassDocs11>> kvp in changeClasses)
			{
				foreach (ClassDocs11 oldClass in kvp.Value)
				{
					// Old classes with these two node types are not checked.
					if (oldClass.NodeTypeID != 00000700 && oldClass.NodeTypeID != 00000900)
					{
						// Without a legacy mapping, or with one marked as skipped, the class has
						// no nomenclature counterpart and its objects go to the old-database
						// check.
						if (oldClass.legacyClass == null)
							AddToDictionary(noChangeClasses, kvp.Key, oldClass);
						else if (Legacy.SourceImport.Skip(oldClass.legacyClass.import))
							AddToDictionary(noChangeClasses, kvp.Key, oldClass);
						else
						{
							ClassObject existsClass = null;
							ReferenceClassesInfo classesInfo;
							// Destination classes of the group the class was imported into; a
							// group not gathered above leaves the class out.
							if (referenceClasses.TryGetValue(oldClass.legacyClass.destinaitionGroupGUID, out classesInfo))
							{
								if (classesInfo != null)
								{
									existsClass = classesInfo.Classes.Find(cl => cl.Key.Guid == oldClass.legacyClass.destinationClassGUID);
									if (existsClass != null)
									{


										SelroLia.DOCs.Converter.Legacy.LegacyClasses.LegacyClass nomenclatureLegacyClass = lClasses.Find(lc => lc.sourceClassGUID == oldClass.legacyClass.sourceClassGUID);

										if (nomenclatureLegacyClass != null && !(Legacy.SourceImport.Skip(nomenclatureLegacyClass.import)))
										{
											// Matches a nomenclature class built on the existing
											// class (ReferenceId equal to its group,
											// ReferenceClassId to its id) or one whose GUID the
											// mapping names, and it must have rules. Example:
											// existsClass in group 12 with id 34 matches a
											// nomenclature class with ReferenceId 12,
											// ReferenceClassId 34 and one rule.
											NomenclatureClassObject nomenclatureClass = nomenclatureClasses.Find(ncl => (ncl.ReferenceId == existsClass.GroupId && ncl.ReferenceClassId == existsClass.Key.Id || ncl.Key.Guid == nomenclatureLegacyClass.destinationClassGUID) && ncl.Rules.Count > 0);
											if (nomenclatureClass != null)
												nomenclatueOldClasses.Add(new NomenclatueOldClass(nomenclatureClass, oldClass));
											else
												AddToDictionary(noChangeClasses, kvp.Key, oldClass);

										}
									}
								}
								existsClass = null;
							}

						}
					}
				}
			}

			nomenclatueClassList = nomenclatueOldClasses;
			return noChangeClasses;
		}

		/// <summary>
		/// Passes true so a failed check prompts the user; the returned flag is not used.
		/// </summary>
		protected override void Run(DatabaseSession destinationDatabaseSession)
		{
			CheckNomenclatureObjects(destinationDatabaseSession, true);
		}

		public override string ToString()
		{
			return string.Format(Converter.Properties.Resources.CheckNomenclatureTypes);
		}

		/// <summary>
		/// Messages are attached to the event only when the list is not empty.
		/// </summary>
		public virtual void RaiseMessage(List<string> messages)
		{
			ActionEventArgs args = new ActionEventArgs(this);

			if (messages.Count != 0)
				args.Messages = messages.ToArray();

			OnRunning(args);
		}

		/// <summary>
		/// Returns true when nothing needs checking or the old-database check passes. On failure
		/// with throwException set, Abort throws with the joined messages, Retry reruns the whole
		/// method including the class comparison, and Ignore returns false.
		/// </summary>
		bool CheckNomenclatureObjects(DatabaseSession destinationDatabaseSession, bool throwException)
		{
			OldDatabase oldDatabase = new OldDatabase(_sourceDatabase);
			List<int> errorNodeIDs = new List<int>();
			List<string> errorMessages = new List<string>();
			Dictionary<Int32, List<ClassDocs11>> noChangeClasses = new Dictionary<Int32, List<ClassDocs11>>();

			// The class comparison runs in its own session, disposed before the old-database check
			// starts.
			using (DatabaseSession newDatabaseSession = new DatabaseSession(destinationDatabaseSession.Database))
			{
				noChangeClasses = CheckNomenclatureClasses(newDatabaseSession);
				if (noChangeClasses == null || noChangeClasses.Count == 0)
				{
					return true;
				}
			}

			bool isCheck = oldDatabase.CheckNomenclatureObjects(noChangeClasses, out errorNodeIDs, out errorMessages, NomenclatureLegacyGroups, destinationDatabaseSession.Database);
			if (!isCheck)
			{
				if (throwException)
				{
					string errorMessage = string.Empty;
					// The heading goes first so both the event and the dialog start with it; each
					// line is preceded by CR LF.
					errorMessages.Insert(0, Converter.Properties.Resources.CheckNomenklatuteObjects);
					foreach (string s in errorMessages)
					{
						errorMessage += "\r\n" + s;
					}
                    this.RaiseMessage(errorMessages);
                    DialogResult res = MessageBox.Show(errorMessage, Properties.Resources.CheckNomenclatureTypes.ToString(), MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
					if (res == DialogResult.Abort)
						throw new Exception(errorMessage);
					else if (res == DialogResult.Retry)
						return CheckNomenclatureObjects(destinationDatabaseSession, throwException);
				}
			}
			return isCheck;
		}
	}
}
