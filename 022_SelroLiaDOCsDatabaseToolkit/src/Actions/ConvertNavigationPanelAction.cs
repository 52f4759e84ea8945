/*
 * Converts records from the Folders parameter group (desktops, private folders, nested folders and
 * shortcuts) into navigation-panel groups and shortcut records. Run resolves the parameter groups
 * into fields that every helper reads, loads users' LeftActionBarSettings rows, and then pages
 * through folder records. For each page, each desktop or private folder becomes a navigation-panel
 * group, and the shortcuts beneath it become shortcut records whose Data parameter holds XML built
 * by ConvertShortcutToDataString. LoadFoldersSettings must run before any desktop is enumerated,
 * because GetDesktopSettings reads _foldersSettings while the lazy desktop sequence is being
 * consumed.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Xml.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Import;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	/// <summary>
	/// A setup action that stays hidden from listings because Visible returns false; all of its
	/// work happens in Run.
	/// </summary>
	public class ConvertNavigationPanelAction : SetupAction
	{
		/// <summary>
		/// Guids of the Folders-side parameter groups for shortcut parameters, desktop controls and
		/// linked-object links; Run resolves them into the ParameterGroup fields below.
		/// </summary>
		private readonly static Guid _foldersShortcutParametersParameterGroup = new Guid("5fb65781-b538-464a-b7e0-98c511ee36b1");
		private readonly static Guid _foldersDesktopControlParameterGroup = new Guid("3a8a36c7-2d1f-4223-a886-50224b6f5a4f");
		private readonly static Guid _foldersLinkedObjectLink = new Guid("9656573a-c63c-40d2-9996-619d69248d98");

		/// <summary>
		/// Class guids within the Folders group; GetClassID turns them into numeric class ids for
		/// comparison with ClassId.
		/// </summary>
		private readonly static Guid _foldersFolderClass = new Guid("c7ab1677-a601-49c8-8bb2-f921f2ef90c6");
		private readonly static Guid _foldersDesktopClass = new Guid("3d244db8-08db-40f9-9126-6d9a5de96551");
		private readonly static Guid _foldersShortcutClass = new Guid("d31a3c5f-7356-4b62-93e7-177d47848fb5");
		private readonly static Guid _foldersCommonFolderGuid = new Guid("b4d1667d-b784-4d3b-8980-655c7b54f4ca");

		/// <summary>
		/// Navigation-panel class and folder guids, plus a fallback group used when the
		/// navigation-panel group itself has no "Data" parameter.
		/// </summary>
		private readonly static Guid _navPanelGroupClass = new Guid("01d3a18e-b5ff-4573-a9f0-4369000262ef");
		private readonly static Guid _navPanelShortcutClass = new Guid("e81b71dc-1585-4db5-876c-576b1d395ebe");
		private readonly static Guid _navPanelCommonFolderGuid = new Guid("6b44ad8d-b427-470d-8d28-4a30cd36ed45");
		private readonly static Guid _navPanelShortcutParametersGroupGuid = new Guid("cf45b63a-f052-4b76-a113-40a90c00d107");

		/// <summary>
		/// Set once in Run and then shared by every helper, so no helper may be called before Run
		/// has filled them.
		/// </summary>
		private ParameterGroup _folderShortcutParametersParameterGroup;
		private ParameterGroup _foldersDesktopControlGroup;
		private ParameterGroup _foldersLinkedObjectLinkParameterGroup;
		private ParameterGroup _foldersParameterGroup;
		/// <summary>
		/// Owner id paired with that owner's raw settings XML; scanned by GetDesktopSettings to
		/// find desktop icons.
		/// </summary>
		private List<Tuple<int, string>> _foldersSettings;
		private ParameterGroup _navigationPanelParameterGroup;
		private ParameterGroupsGateway _parameterGroupsGateway;
		private ClassesGateway _classesGateway;

		/// <summary>
		/// In-memory form of a desktop, private folder or common folder. Icon comes from the
		/// owner's settings XML, and UserPageData comes from the desktop-control group.
		/// </summary>
		private class WorkingAreaFolder
		{
			public int ObjectId { get; set; }
			public int OwnerId { get; set; }
			public string Name { get; set; }
			public object Icon { get; set; }
			public object UserPageData { get; set; }
		}

		/// <summary>
		/// In-memory form of a shortcut; Type selects the branch in ConvertShortcutToDataString,
		/// and MacroGuid also carries the working-page guid for type -4.
		/// </summary>
		private class WorkingAreaShortcut
		{
			public int ParentId { get; set; }
			public int OwnerId { get; set; }
			public string Name { get; set; }
			public object Icon { get; set; }
			public int Type { get; set; }
			public Guid ReferenceGuid { get; set; }
			public string Filter { get; set; }
			public Guid MacroGuid { get; set; }
			public string MacroName { get; set; }
			public ReferenceDataObject FolderShortcutObject { get; set; }
		}

		public ConvertNavigationPanelAction() : base()
		{
		}

		#region Implementation

		/// <summary>
		/// Returns without converting anything when the Folders group cannot be resolved; the
		/// navigation-panel group is used later without a null check.
		/// </summary>
		protected override void Run(SelroLia.DOCs.Database.DatabaseSession session)
		{
			_parameterGroupsGateway = new ParameterGroupsGateway(Database, DefaultSession);
			_classesGateway = new ClassesGateway(_parameterGroupsGateway);

			_foldersParameterGroup = _parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Folders, true, true);
			if (_foldersParameterGroup == null)
				return;
			_navigationPanelParameterGroup = _parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.NavigationPanel, true, true);

			_folderShortcutParametersParameterGroup = _parameterGroupsGateway.GetParameterGroup(_foldersShortcutParametersParameterGroup, true, true);
			_foldersLinkedObjectLinkParameterGroup = _parameterGroupsGateway.GetParameterGroup(_foldersLinkedObjectLink, true, true);
			_foldersDesktopControlGroup = _parameterGroupsGateway.GetParameterGroup(_foldersDesktopControlParameterGroup, true, true);

			// Must come first: the desktop enumeration below calls GetDesktopSettings, which reads
			// the list filled here.
			LoadFoldersSettings();

			LoadFolderReferenceObjects();
		}

		private void LoadFolderReferenceObjects() 
		{
			// Loading these groups with each record makes the shortcut, link, desktop-control and
			// folder parameters available in Parameters.
			var parameterGroups = _parameterGroupsGateway.GetParameterGroups(
				new List<Guid>() { _foldersShortcutParametersParameterGroup, _foldersDesktopControlParameterGroup, _foldersLinkedObjectLink, _foldersParameterGroup.Key.Guid }, 
				false);
			var folderReferenceGateway = new ReferenceGateway(_parameterGroupsGateway, _foldersParameterGroup);
			var settings = new DataLoadSettings(parameterGroups);
			// Records in the passive existence state are included too; GetWorkingAreaDesktops
			// gives such desktops a generic resource name instead of their stored one.
			settings.States = new List<ReferenceDataObject.States>()
			{ 
				ReferenceDataObject.States.Existing,
				ReferenceDataObject.States.ExistencePassive
			};
			// Paging example: 1200 records arrive as pages of 500, 500 and 200, and the 200 < 500
			// test ends the loop. With exactly 1000 records, a third query returns 0 and the Count
			// check breaks instead.
			settings.PageSize = 500;
			while (true)
			{
				var folders = folderReferenceGateway.GetReferenceData(settings);

				if (folders.Count == 0)
					break;

				// Child shortcuts are searched only among the records of the current page.
				foreach (var folder in GetWorkingAreaDesktops(folders))
				{
					var groupId = CreateNavigationPanelGroup(folder);

					foreach (var shortcut in GetWorkingAreaShortcuts(folders, folder))
						CreateNavigationPanelShortcut(shortcut, groupId);
				}

				if (folders.Count < settings.PageSize)
					break;
				settings.Offset += folders.Count;

				// Reclaims the finished page's objects and runs pending finalizers before the next
				// page is loaded.
				GC.Collect();
				GC.WaitForPendingFinalizers();
			}
		}

		/// <summary>
		/// Keeps folder- or desktop-class records whose Type is at least 0 and whose OwnerId is
		/// positive, and yields those that are private folders or desktops. It then appends the
		/// common folder if it is on this page. The method is an iterator, so settings lookup and
		/// name reading happen only as the caller enumerates.
		/// </summary>
		private IEnumerable<WorkingAreaFolder> GetWorkingAreaDesktops(ReferenceDataObjectCollection folders)
		{
			var folderClassId = GetClassID(_foldersParameterGroup.Key.Id, _foldersFolderClass);
			var desktopClassId = GetClassID(_foldersParameterGroup.Key.Id, _foldersDesktopClass);
			foreach (var folder in folders.Where(obj => (obj.ClassId == desktopClassId || obj.ClassId == folderClassId) && (int)obj.Parameters.FirstOrDefault(p => _foldersParameterGroup.Parameters.Find("Type").Key.Id == p.ParameterId).Value >= 0 && obj.OwnerId > 0))
			{
				if (folder.IsPrivateFolder || folder.ClassId == desktopClassId)
				{
					var desktop = new WorkingAreaFolder();
					desktop.ObjectId = folder.Key.Id;
					desktop.OwnerId = folder.OwnerId;
					// A passive desktop is named from the Desktop resource instead of its stored
					// Name parameter.
					if (folder.State == ReferenceDataObject.States.ExistencePassive)
						desktop.Name = string.Format("{0} (14)", Properties.Resources.Desktop);
					else
						desktop.Name = folder.Parameters.FirstOrDefault(p => _foldersParameterGroup.Parameters.Find("Name").Key.Id == p.ParameterId).Value.ToString();

					// A non-null value here later causes GetWorkingAreaShortcuts to save a working
					// page and add a type -4 shortcut.
					var object3DParameter = folder.Parameters.FirstOrDefault(p => _foldersDesktopControlGroup.Parameters.Find("UserPageData").Key.Id == p.ParameterId);
					if (object3DParameter != null)
						desktop.UserPageData = object3DParameter.Value;

					GetDesktopSettings(desktop);
					yield return desktop;
				}
			}

			// The common folder is yielded without Icon or UserPageData, so no working page is
			// created for it.
			var commonFolder = folders.FirstOrDefault(obj => obj.Key.Guid == _foldersCommonFolderGuid);
			if (commonFolder != null)
				yield return new WorkingAreaFolder() { ObjectId = commonFolder.Key.Id, OwnerId = commonFolder.OwnerId, Name = commonFolder.Parameters.FirstOrDefault(p => _foldersParameterGroup.Parameters.Find("Name").Key.Id == p.ParameterId).Value.ToString() };
		}

		/// <summary>
		/// Creates one navigation-panel group record and returns the id that AddRecord assigns. A
		/// positive OwnerId places the group under that owner's private folder; zero or negative
		/// places it under the navigation-panel common folder.
		/// </summary>
		private int CreateNavigationPanelGroup(WorkingAreaFolder waFolder)
		{
			var referenceGateway = new ReferenceGateway(_parameterGroupsGateway, _navigationPanelParameterGroup);

			var newRecord = new ReferenceDataObject();
			if (waFolder.OwnerId > 0)
			{
				newRecord.ParentId = referenceGateway.GetPrivateFolder(waFolder.OwnerId, new DataLoadSettings()).Key.Id;
			}
			else
			{
				newRecord.ParentId = referenceGateway.GetRecord(new GuidKey(_navPanelCommonFolderGuid), new DataLoadSettings()).Key.Id;
			}
			// Looks the class id up again on every call; if the class guid is absent, GetClassID
			// yields 0.
			newRecord.ClassId = GetClassID(_navigationPanelParameterGroup.Key.Id, _navPanelGroupClass);

			newRecord.Parameters.Add(new Parameter(_navigationPanelParameterGroup.Parameters.Find("Name").Key.Id, waFolder.Name));
			if (waFolder.Icon != null)
				newRecord.Parameters.Add(new Parameter(_navigationPanelParameterGroup.Parameters.Find("Icon").Key.Id, waFolder.Icon));

			referenceGateway.AddRecord(newRecord);

			return newRecord.Key.Id;
		}	


		/// <summary>
		/// Collects the shortcuts directly under the parent and recurses into plain folder records,
		/// so nested shortcuts end up in one flat list under the desktop's group. A recursive call
		/// passes a folder with only ObjectId set, so it adds no working-page shortcut.
		/// </summary>
		private IEnumerable<WorkingAreaShortcut> GetWorkingAreaShortcuts(ReferenceDataObjectCollection folders, WorkingAreaFolder parentWaFolder)
		{
			List<WorkingAreaShortcut> waShortcuts = new List<WorkingAreaShortcut>();
			var shortcutClassId = GetClassID(_foldersParameterGroup.Key.Id, _foldersShortcutClass);
			var folderClassId = GetClassID(_foldersParameterGroup.Key.Id, _foldersFolderClass);
			foreach (var folder in folders.Where(obj => (obj.ClassId == shortcutClassId || obj.ClassId == folderClassId) && obj.ParentId == parentWaFolder.ObjectId))
			{
				if (folder.ClassId == shortcutClassId)
				{
					var waShortcut = new WorkingAreaShortcut();
					waShortcut.Name = (string)folder.Parameters.FirstOrDefault(p => _foldersParameterGroup.Parameters.Find("Name").Key.Id == p.ParameterId).Value;
					waShortcut.Icon = folder.Parameters.FirstOrDefault(p => _foldersParameterGroup.Parameters.Find("Icon").Key.Id == p.ParameterId).Value;

					waShortcut.Type = (int)folder.Parameters.FirstOrDefault(p => _foldersParameterGroup.Parameters.Find("Type").Key.Id == p.ParameterId).Value;
					Parameter foolderShortcutParameter;
					foolderShortcutParameter = folder.Parameters.FirstOrDefault(p => _folderShortcutParametersParameterGroup.Parameters.Find("ReferenceGuid").Key.Id == p.ParameterId);
					if (foolderShortcutParameter != null)
						waShortcut.ReferenceGuid = (Guid)foolderShortcutParameter.Value;
					foolderShortcutParameter = folder.Parameters.FirstOrDefault(p => _folderShortcutParametersParameterGroup.Parameters.Find("Filter").Key.Id == p.ParameterId);
					if (foolderShortcutParameter != null)
						waShortcut.Filter = (string)foolderShortcutParameter.Value;
					foolderShortcutParameter = folder.Parameters.FirstOrDefault(p => _folderShortcutParametersParameterGroup.Parameters.Find("MacroGuid").Key.Id == p.ParameterId);
					if (foolderShortcutParameter != null)
						waShortcut.MacroGuid = (Guid)foolderShortcutParameter.Value;
					foolderShortcutParameter = folder.Parameters.FirstOrDefault(p => _folderShortcutParametersParameterGroup.Parameters.Find("MacroName").Key.Id == p.ParameterId);
					if (foolderShortcutParameter != null)
						waShortcut.MacroName = (string)foolderShortcutParameter.Value;

					// Only the first linked-object link is used; its target record is loaded
					// through a gateway for that link's own parameter group.
					var links = folder.GetAnyReferenceLinks(_foldersLinkedObjectLinkParameterGroup.Key.Id);
					var link = links == null ? null : links.FirstOrDefault();
					if (link != null)
					{
						var group = _parameterGroupsGateway.GetParameterGroup(link.GroupId);
						if (group != null)
						{
							var referenceGateway = new ReferenceGateway(_parameterGroupsGateway, group);
							// The key is built from the link's numeric object id with an empty
							// guid, so the lookup relies on the id.
							waShortcut.FolderShortcutObject = referenceGateway.GetRecord(new GuidKey(link.ObjectId, Guid.Empty), new DataLoadSettings(new List<ParameterGroup>() { group }));
						}
					}
					// Shortcuts whose linked object is the Folders common folder are dropped;
					// shortcuts without a linked object are kept.
					if (!((waShortcut.FolderShortcutObject != null) && waShortcut.FolderShortcutObject.Key.Guid == _foldersCommonFolderGuid))
						waShortcuts.Add(waShortcut);
				}
				else if (folder.ClassId == folderClassId)
				{
					waShortcuts.AddRange(GetWorkingAreaShortcuts(folders, new WorkingAreaFolder() { ObjectId = folder.Key.Id }));
				}
			}

			// A desktop carrying user page data is saved as a working page for its owner. It then
			// gets one extra shortcut of type -4, appended after all other shortcuts, whose
			// MacroGuid holds the saved page's guid.
			if (parentWaFolder.UserPageData != null)
			{
				var workingPagesGateway = new WorkingPagesGateway(_parameterGroupsGateway);
				var userPage = new SelroLia.DOCs.Data.Dialogs.WorkingPage();
				userPage.UserId = parentWaFolder.OwnerId;
				userPage.Name = parentWaFolder.Name;
				// UserPageData and Icon are cast to byte arrays; Icon is either null or the array
				// decoded from base64 in GetDesktopSettings.
				userPage.Data = (byte[])parentWaFolder.UserPageData;
				userPage.Icon = (byte[])parentWaFolder.Icon;

				var workingPageKey = workingPagesGateway.SavePage(userPage);

				var waShortcut = new WorkingAreaShortcut();
				waShortcut.Name = userPage.Name;
				waShortcut.Icon = parentWaFolder.Icon;
				waShortcut.Type = -4;
				waShortcut.MacroGuid = workingPageKey.Guid;

				waShortcuts.Add(waShortcut);
			}

			return waShortcuts;
		}

		/// <summary>
		/// Writes one navigation-panel shortcut record under parentGroupId, with Name, Icon (added
		/// even when null) and the XML Data string.
		/// </summary>
		private void CreateNavigationPanelShortcut(WorkingAreaShortcut waShortcut, int parentGroupId)
		{
			var referenceGateway = new ReferenceGateway(_parameterGroupsGateway, _navigationPanelParameterGroup);

			var newRecord = new ReferenceDataObject();
			newRecord.ParentId = parentGroupId;
			newRecord.ClassId = GetClassID(_navigationPanelParameterGroup.Key.Id, _navPanelShortcutClass);

			newRecord.Parameters.Add(new Parameter(_navigationPanelParameterGroup.Parameters.Find("Name").Key.Id, waShortcut.Name));
			newRecord.Parameters.Add(new Parameter(_navigationPanelParameterGroup.Parameters.Find("Icon").Key.Id, waShortcut.Icon));

			// When the navigation-panel group lacks a "Data" parameter, it is taken from the group
			// identified by _navPanelShortcutParametersGroupGuid.
			var dataParameter = _navigationPanelParameterGroup.Parameters.Find("Data");
			if (dataParameter == null)
			{
				dataParameter = _parameterGroupsGateway.GetParameterGroup(_navPanelShortcutParametersGroupGuid, true, true).Parameters.Find("Data");
			}
			newRecord.Parameters.Add(new Parameter(dataParameter.Key.Id, ConvertShortcutToDataString(waShortcut)));

			referenceGateway.AddRecord(newRecord);
		}

		/// <summary>
		/// Builds a Root element of Par children, each carrying one attribute. Example: Type 5
		/// gives ShortcutType=SystemWindow and an MdiDescription whose MdiType is 5. A Type with no
		/// matching branch, such as -1, returns an empty Root.
		/// </summary>
		private string ConvertShortcutToDataString(WorkingAreaShortcut waShortcut)
		{
			var document = new XDocument("");
			document.Add(new XElement("Root"));
			// Checked first, so types 3 and 16 take this branch and only then receive their
			// specific descriptions.
			if (waShortcut.Type > 1)
			{
				var par = new XElement("Par");
				par.SetAttributeValue("ShortcutType", "SystemWindow");
				document.Root.Add(par);

				par = new XElement("Par");
				if (waShortcut.Type == 16)
					par.SetAttributeValue("MdiDescription", "&lt;MdiCalendarDescription/&gt;");
				else if (waShortcut.Type == 3)
					par.SetAttributeValue("MdiDescription", "&lt;MdiDesktopDescription/&gt;");
				else
				{
					par.SetAttributeValue("MdiDescription", string.Format("&lt;MdiWindow14Description MdiType=&quot;{0}&quot; /&gt;", waShortcut.Type));
				}
				document.Root.Add(par);
			}
			else if (waShortcut.Type == 1 || waShortcut.Type == 0)
			{
				var par = new XElement("Par");
				par.SetAttributeValue("ShortcutType", "Reference");
				document.Root.Add(par);

				par = new XElement("Par");
				par.SetAttributeValue("ReferenceGuid", waShortcut.ReferenceGuid.ToString());
				document.Root.Add(par);

				par = new XElement("Par");
				par.SetAttributeValue("Filter", waShortcut.Filter);
				document.Root.Add(par);
			}
			else if (waShortcut.Type == -2)
			{
				// A type -2 shortcut without a resolved linked object produces an empty Root.
				if (waShortcut.FolderShortcutObject != null)
				{
					// If the linked object's class is one of its group's folder classes, the
					// shortcut opens the reference rooted at that folder; otherwise it points at
					// the single object.
					if (_classesGateway.GetFolderClasses(waShortcut.FolderShortcutObject.GroupId).Contains(waShortcut.FolderShortcutObject.ClassId))
					{
						var par = new XElement("Par");
						par.SetAttributeValue("ShortcutType", "Reference");
						document.Root.Add(par);

						par = new XElement("Par");
						par.SetAttributeValue("ReferenceGuid", waShortcut.ReferenceGuid);
						document.Root.Add(par);

						par = new XElement("Par");
						par.SetAttributeValue("RootObjectGuid", waShortcut.FolderShortcutObject.Key.Guid);
						document.Root.Add(par);

						par = new XElement("Par");
						par.SetAttributeValue("Filter", waShortcut.Filter);
						document.Root.Add(par);
					}
					else
					{
						var par = new XElement("Par");
						par.SetAttributeValue("ShortcutType", "ReferenceObject");
						document.Root.Add(par);

						par = new XElement("Par");
						par.SetAttributeValue("ReferenceGuid", waShortcut.ReferenceGuid);
						document.Root.Add(par);

						par = new XElement("Par");
						par.SetAttributeValue("ReferenceObjectGuid", waShortcut.FolderShortcutObject.Key.Guid);
						document.Root.Add(par);

					}
				}
			}
			else if (waShortcut.Type == -3)
			{
				var par = new XElement("Par");
				par.SetAttributeValue("ShortcutType", "Macro");
				document.Root.Add(par);

				par = new XElement("Par");
				par.SetAttributeValue("MacroGuid", waShortcut.MacroGuid);
				document.Root.Add(par);

				par = new XElement("Par");
				par.SetAttributeValue("MacroEntryPoint", waShortcut.MacroName);
				document.Root.Add(par);
			}
			else if (waShortcut.Type == -4)
			{
				var par = new XElement("Par");
				par.SetAttributeValue("ShortcutType", "WorkingPage");
				document.Root.Add(par);

				par = new XElement("Par");
				par.SetAttributeValue("WorkingPageGuid", waShortcut.MacroGuid);
				document.Root.Add(par);
			}
			else if (waShortcut.Type == -5)
			{
				var par = new XElement("Par");
				par.SetAttributeValue("ShortcutType", "SearchQuery");
				document.Root.Add(par);

				par = new XElement("Par");
				par.SetAttributeValue("SearchQueryGuid", waShortcut.ReferenceGuid);
				document.Root.Add(par);
			}
			return document.ToString();
		}

		/// <summary>
		/// Reads owner id and Data from user custom settings whose Data contains
		/// LeftActionBarSettings. Column indexes 0 and 1 follow the AddField order.
		/// </summary>
		private void LoadFoldersSettings()
		{
			_foldersSettings = new List<Tuple<int, string>>();
			SelectQueryBuilder selectQueryBuilder = SelectQueryBuilder.Create(SystemTables.UserCustomSettings, Database);
			selectQueryBuilder.AddField(Settings.OwnerId);
			selectQueryBuilder.AddField(Settings.Data);
			selectQueryBuilder.Where.AddTerm(Settings.Data, "like", "'%LeftActionBarSettings%'");
			using (var reader = selectQueryBuilder.ExecuteReader())
				while (reader.Read())
				{
					_foldersSettings.Add(new Tuple<int, string>(reader.GetInt32(0), reader.GetString(1)));
				}
		}

		/// <summary>
		/// For every settings row of the folder's owner, finds the first ActionGroups element whose
		/// RootObjectId equals the folder id and decodes its Image text from base64 into Icon. If
		/// several rows match, the last one sets the icon.
		/// </summary>
		private void GetDesktopSettings(WorkingAreaFolder folder)
		{
			foreach (var item in _foldersSettings)
			{
				if (folder.OwnerId == item.Item1)
				{
					XDocument doc = XDocument.Parse(item.Item2);
					var controlId = doc.Descendants("ActionGroups").OfType<XElement>()
						.Where(e => e.Attribute("RootObjectId") != null && e.Attribute("RootObjectId").Value == folder.ObjectId.ToString())
						.FirstOrDefault();

					if (controlId != null)
					{
						var image = controlId.Elements("Image").FirstOrDefault();
						if (image != null && !string.IsNullOrEmpty(image.Value))
						{
							folder.Icon = Convert.FromBase64String(image.Value);
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the numeric id of the class with classGuid in the given group, or 0 when no such
		/// class is found or Find throws ArgumentNullException.
		/// </summary>
		protected int GetClassID(int groupId, Guid classGuid)
		{
			int classId = 0;
			var classInfo = _classesGateway.GetReferenceClasses(groupId);
			try
			{
				ClassObject folderClass = classInfo.Classes.Find(ClassObject => (ClassObject.Key.Guid == classGuid));
				if (folderClass != null)
					classId = folderClass.Key.Id;
			}
			catch (ArgumentNullException)
			{
				classId = 0;
			}

			return classId;
		}

		/// <summary>
		/// Keeps this action hidden from listings of available setup actions.
		/// </summary>
		public override bool Visible => false;

		#endregion
	}
}
