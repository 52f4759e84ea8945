/*
 * Copies the folder tree of the Folders reference into the navigation panel reference as a setup
 * action that is not shown to the user. Run resolves the gateways and parameter groups that every
 * helper reads, loads the users' left action bar settings, and then reads folder records in pages.
 * Within each page, the common folder and the desktop folders are roots. Each folder becomes a
 * navigation panel group, its shortcuts become shortcut records carrying an XML data string, and
 * its child folders are handled the same way under the new group. Folders that hold personal page
 * data also produce a saved working page and a shortcut to it.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Xml.Linq;

using SelroLia.DOCs.Utils;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Dialogs;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Connections;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.SQLite;
using SelroLia.DOCs.Database.Update;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Cache.References;
using SelroLia.DOCs.DatabaseObjects.Classifier;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.DatabaseObjects.Managers;
using SelroLia.DOCs.DatabaseObjects.Managers.Implementations;
using SelroLia.DOCs.DatabaseObjects.RootObjects;
using SelroLia.DOCs.DatabaseObjects.Tools;
using SelroLia.DOCs.DatabaseObjects.Tools.Configurator;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.Diagnostics;
using SelroLia.DOCs.Localization;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classifier;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Administration;
using SelroLia.DOCs.Model.References.Authentication;
using SelroLia.DOCs.Model.References.XmlElements;
using SelroLia.DOCs.RuntimeEnvironment;
using SelroLia.DOCs.Server.Common;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;
using AccessRightsMode = SelroLia.DOCs.DatabaseObjects.AccessRightsMode;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class ConvertNavigationPanelAction : SetupAction
    {
        /// <summary>
        /// Guids of the Folders parameter groups whose parameters are read besides those of the
        /// Folders group itself: shortcut settings, desktop page data, and the link from a shortcut
        /// to the object it points at.
        /// </summary>
        private static readonly Guid _foldersShortcutParametersParameterGroup = new Guid("5fb65781-b538-464a-b7e0-98c511ee36b1");
        private static readonly Guid _foldersDesktopControlParameterGroup = new Guid("3a8a36c7-2d1f-4223-a886-50224b6f5a4f");
        private static readonly Guid _foldersLinkedObjectLink = new Guid("9656573a-c63c-40d2-9996-619d69248d98");

        /// <summary>
        /// Guids of the Folders classes for plain folders, desktops and shortcuts; GetClassID turns
        /// each into the numeric class id that records carry.
        /// </summary>
        private static readonly Guid _foldersFolderClass = new Guid("c7ab1677-a601-49c8-8bb2-f921f2ef90c6");
        private static readonly Guid _foldersDesktopClass = new Guid("3d244db8-08db-40f9-9126-6d9a5de96551");
        private static readonly Guid _foldersShortcutClass = new Guid("d31a3c5f-7356-4b62-93e7-177d47848fb5");

        /// <summary>
        /// Guid of the common folder record; it becomes a root, and shortcuts whose linked object
        /// has this guid are dropped.
        /// </summary>
        private static readonly Guid _foldersCommonFolderGuid = new Guid("b4d1667d-b784-4d3b-8980-655c7b54f4ca");

        /// <summary>
        /// Guids on the navigation panel side: the group and shortcut classes, the common folder
        /// record that parents groups without an owner, and the group used as a fallback source for
        /// the "Data" parameter.
        /// </summary>
        private static readonly Guid _navPanelGroupClass = new Guid("01d3a18e-b5ff-4573-a9f0-4369000262ef");
        private static readonly Guid _navPanelShortcutClass = new Guid("e81b71dc-1585-4db5-876c-576b1d395ebe");
        private static readonly Guid _navPanelCommonFolderGuid = new Guid("6b44ad8d-b427-470d-8d28-4a30cd36ed45");
        private static readonly Guid _navPanelShortcutParametersGroupGuid = new Guid("cf45b63a-f052-4b76-a113-40a90c00d107");

        /// <summary>
        /// Set by Run and read by GetClassID and by ConvertShortcutToDataString to look up classes.
        /// </summary>
        private ClassesGateway ClassesGateway { get; set; }
        /// <summary>
        /// Holds the "UserPageData" parameter that GetFolder copies from a folder record.
        /// </summary>
        private ParameterGroup FoldersDesktopControlParameterGroup { get; set; }
        /// <summary>
        /// Holds the ReferenceGuid, Filter, MacroGuid and MacroName parameters that GetShortcuts
        /// reads.
        /// </summary>
        private ParameterGroup FolderShortcutParametersParameterGroup { get; set; }
        /// <summary>
        /// Its key id selects the reference links of a shortcut that point to a linked object.
        /// </summary>
        private ParameterGroup FoldersLinkedObjectLinkParameterGroup { get; set; }
        /// <summary>
        /// The source reference group; its "Name", "Type" and "Icon" parameters are looked up by
        /// name on every record read.
        /// </summary>
        private ParameterGroup FoldersParameterGroup { get; set; }
        // (userId, leftActionsString).
        private List<Tuple<int, string>> FoldersSettings { get; set; }
        /// <summary>
        /// The target reference group; every new group and shortcut record is added through a
        /// gateway built on it.
        /// </summary>
        private ParameterGroup NavigationPanelParameterGroup { get; set; }
        /// <summary>
        /// Created first in Run; every other gateway here is built from it.
        /// </summary>
        private ParameterGroupsGateway ParameterGroupsGateway { get; set; }

        /// <summary>
        /// The order of steps matters. FoldersSettings must be filled before folders are
        /// enumerated, because GetDesktopFolders calls GetDesktopSettings, which reads it while
        /// each root is produced.
        /// </summary>
        protected override void Run(DatabaseSession session)
        {
            ParameterGroupsGateway = new ParameterGroupsGateway(Database, DefaultSession);
            ClassesGateway = new ClassesGateway(ParameterGroupsGateway);

            // When the Folders group cannot be found, the action returns at once and creates
            // nothing.
            FoldersParameterGroup = ParameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Folders, true, true, true, true);
            if (FoldersParameterGroup == null)
                return;

            NavigationPanelParameterGroup = ParameterGroupsGateway.GetParameterGroup(SystemParameterGroups.NavigationPanel, true, true, true, true);

            FolderShortcutParametersParameterGroup = ParameterGroupsGateway.GetParameterGroup(_foldersShortcutParametersParameterGroup, true, true, true, true);
            FoldersLinkedObjectLinkParameterGroup = ParameterGroupsGateway.GetParameterGroup(_foldersLinkedObjectLink, true, true, true, true);
            FoldersDesktopControlParameterGroup = ParameterGroupsGateway.GetParameterGroup(_foldersDesktopControlParameterGroup, true, true, true, true);
            LoadFoldersSettings();
            LoadFolderReferenceObjects();
        }

        /// <summary>
        /// Reads folder, desktop and shortcut records in pages of 500 and builds navigation panel
        /// objects from the roots of each page. Children and shortcuts are matched only inside the
        /// collection of the current page.
        /// </summary>
        private void LoadFolderReferenceObjects()
        {
            // Подгружаем все необходимые параметроки и справочники.
            List<Guid> groupGuids = new List<Guid>
            {
                _foldersShortcutParametersParameterGroup,
                _foldersDesktopControlParameterGroup,
                _foldersLinkedObjectLink,
                FoldersParameterGroup.Key.Guid,
            };
            // The loaded groups form the parameter set of each record, so the lookups by parameter
            // id in the other methods find their values.
            ParameterGroupCollection parameterGroups = ParameterGroupsGateway.GetParameterGroups(groupGuids, false, false, true, true, false);

            // Грузим папки и рабочие столы.
            ReferenceGateway referenceGateway = new ReferenceGateway(ParameterGroupsGateway, FoldersParameterGroup);

            // Records in the private folder state are loaded too; these are the personal desktops
            // that GetDesktopFolders turns into roots.
            List<ReferenceDataObject.States> states = new List<ReferenceDataObject.States>
            {
                ReferenceDataObject.States.Normal,
                ReferenceDataObject.States.PrivateFolder
            };

            DataLoadSettings dataLoadSettings = new DataLoadSettings(parameterGroups)
            {
                States = states,
                PageSize = 500
            };

            // Paging example: with 1200 records the pages hold 500, 500 and 200, and the loop
            // stops after the short third page. With exactly 1000 records a third request returns
            // 0 and the loop stops before any work is done.
            while (true)
            {
                // Offset grows by the count of each page, so each request continues where the
                // previous page ended.
                ReferenceDataObjectCollection folders = referenceGateway.GetReferenceData(dataLoadSettings);

                if (folders.Count == 0)
                    break;

                // GetRootFolders is lazy. Saving working pages and reading desktop icons happen as
                // this loop pulls each root.
                foreach (Folder rootFolder in GetRootFolders(folders))
                    CreateNavigationPanelObjects(rootFolder, folders);

                if (folders.Count < dataLoadSettings.PageSize)
                    break;

                dataLoadSettings.Offset += folders.Count;

                // Forces collection of the previous page's objects before the next page is
                // requested.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Yields the common folder first when the page contains it, then each desktop folder.
        /// Derived classes may override it to choose other roots.
        /// </summary>
        protected virtual IEnumerable<Folder> GetRootFolders(ReferenceDataObjectCollection folders)
        {
            Folder commonFolder = GetCommonFolder(folders);
            if (commonFolder != null)
                yield return commonFolder;

            foreach (Folder desktopFolder in GetDesktopFolders(folders))
                yield return desktopFolder;

        }

        /// <summary>
        /// Returns null when the page lacks the common folder record. The name is read from its
        /// "Name" parameter, and the owner id is copied from PrivateFolderOwnerId.
        /// </summary>
        protected Folder GetCommonFolder(ReferenceDataObjectCollection folders)
        {
            ReferenceDataObject commonFolderObject = folders.FirstOrDefault(obj => obj.Key.Guid == _foldersCommonFolderGuid);
            if (commonFolderObject == null)
                return null;

            return new Folder
            {
                ObjectId = commonFolderObject.Key.Id,
                OwnerId = commonFolderObject.PrivateFolderOwnerId,
                Name = commonFolderObject.Parameters.FirstOrDefault(p => FoldersParameterGroup.Parameters.Find("Name").Key.Id == p.ParameterId).Value.ToString()
            };
        }

        /// <summary>
        /// Adds a group for the folder and its shortcuts, then recurses into child folders. Each
        /// child is parented to the group id just created, so the nesting of the source tree is
        /// kept.
        /// </summary>
        private void CreateNavigationPanelObjects(Folder folder, ReferenceDataObjectCollection folders, int parentGroupId = 0)
        {
            // A parentGroupId of 0 marks a root; CreateNavigationPanelGroup then picks the parent
            // from the folder's owner.
            int folderGroupId = CreateNavigationPanelGroup(folder, parentGroupId);

            foreach (Shortcut shortcut in GetShortcuts(folders, folder))
                CreateNavigationPanelShortcut(shortcut, folderGroupId);

            IEnumerable<ReferenceDataObject> childFolders = GetChildFolders(folder.ObjectId, folders);
            foreach (ReferenceDataObject folderObject in childFolders)
            {
                Folder childFolder = GetFolder(folderObject);

                CreateNavigationPanelObjects(childFolder, folders, folderGroupId);
            }
        }

        /// <summary>
        /// Children are records of the plain folder class whose ParentId equals the given object id
        /// and whose "Type" value is 0 or more. The cast to int requires that the parameter is
        /// present and numeric.
        /// </summary>
        private IEnumerable<ReferenceDataObject> GetChildFolders(int parentId, ReferenceDataObjectCollection folders)
        {
            int folderClassId = GetClassID(FoldersParameterGroup.Key.Id, _foldersFolderClass);
            return folders.Where(obj => obj.ClassId == folderClassId && obj.ParentId == parentId && (int)obj.Parameters.FirstOrDefault(p => FoldersParameterGroup.Parameters.Find("Type").Key.Id == p.ParameterId).Value >= 0);
        }

        /// <summary>
        /// Candidates are desktop or plain folder records with a "Type" of at least 0 and an owner
        /// id above 0.
        /// </summary>
        private IEnumerable<Folder> GetDesktopFolders(ReferenceDataObjectCollection folders)
        {
            int folderClassId = GetClassID(FoldersParameterGroup.Key.Id, _foldersFolderClass);
            int desktopClassId = GetClassID(FoldersParameterGroup.Key.Id, _foldersDesktopClass);

            IEnumerable<ReferenceDataObject> desktopObjects = folders.Where(obj => (obj.ClassId == desktopClassId || obj.ClassId == folderClassId) && (int)obj.Parameters.FirstOrDefault(p => FoldersParameterGroup.Parameters.Find("Type").Key.Id == p.ParameterId).Value >= 0 && obj.PrivateFolderOwnerId > 0);
            foreach (ReferenceDataObject desktopObject in desktopObjects)
            {
                // Desktop class records always pass. A plain folder passes only when it is marked
                // as a private folder.
                if (!desktopObject.IsPrivateFolder && desktopObject.ClassId != desktopClassId)
                    continue;

                Folder desktopFolder = GetFolder(desktopObject);
                // Fills folder.Icon from the owner's left action bar settings when a matching
                // image is stored there.
                GetDesktopSettings(desktopFolder);

                yield return desktopFolder;
            }
        }

        /// <summary>
        /// Builds a Folder from a record: id, owner, name and optional page data. Icon is left
        /// unset here.
        /// </summary>
        private Folder GetFolder(ReferenceDataObject folderObject)
        {
            Folder folder = new Folder
            {
                ObjectId = folderObject.Key.Id,
                OwnerId = folderObject.PrivateFolderOwnerId
            };
            // Private folder records get the localized desktop text with the suffix as written
            // instead of their stored name.
            if (folderObject.State == ReferenceDataObject.States.PrivateFolder)
                folder.Name = Strings.Texts.Desktop + " (14)";
            else
                folder.Name = folderObject.Parameters.FirstOrDefault(p => FoldersParameterGroup.Parameters.Find("Name").Key.Id == p.ParameterId).Value.ToString();

            // A missing UserPageData parameter leaves UserPageData null, and GetShortcuts then
            // adds no working page shortcut.
            Parameter userPageParameter = folderObject.Parameters.FirstOrDefault(p => FoldersDesktopControlParameterGroup.Parameters.Find("UserPageData").Key.Id == p.ParameterId);
            if (userPageParameter != null)
                folder.UserPageData = userPageParameter.Value;

            return folder;
        }

        /// <summary>
        /// Adds one navigation panel group for the folder and returns its id for use as the parent
        /// of nested objects.
        /// </summary>
        protected int CreateNavigationPanelGroup(Folder folder, int parentGroupId = 0)
        {
            ReferenceGateway navigationPanelGateway = new ReferenceGateway(ParameterGroupsGateway, NavigationPanelParameterGroup);

            ReferenceDataObject navigationPanelGroup = new ReferenceDataObject();
            // Parent choice: a given parent group id wins; otherwise a folder with an owner goes
            // under that user's private folder in the navigation panel; otherwise it goes under
            // the navigation panel common folder.
            if (parentGroupId != 0)
                navigationPanelGroup.ParentId = parentGroupId;
            else if (folder.OwnerId > 0)
            {
                ReferenceDataObject parentDesktop = navigationPanelGateway.GetPrivateFolder(folder.OwnerId, new DataLoadSettings());
                navigationPanelGroup.ParentId = parentDesktop.Key.Id;
            }
            else
            {
                ReferenceDataObject parentCommonFolder = navigationPanelGateway
                    .GetRecord(
                        new GuidKey(_navPanelCommonFolderGuid),
                        new DataLoadSettings(),
                        false,
                        AccessRightsMode.ReadObjects);

                navigationPanelGroup.ParentId = parentCommonFolder.Key.Id;
            }

            // GetClassID yields 0 when the group class guid is not found in the navigation panel
            // classes.
            navigationPanelGroup.ClassId = GetClassID(NavigationPanelParameterGroup.Key.Id, _navPanelGroupClass);
            navigationPanelGroup.Parameters.Add(new Parameter(NavigationPanelParameterGroup.Parameters.Find("Name").Key.Id, folder.Name));
            // The icon parameter is written only when GetDesktopSettings found an image, so only
            // desktops can carry one here.
            if (folder.Icon != null)
                navigationPanelGroup.Parameters.Add(new Parameter(NavigationPanelParameterGroup.Parameters.Find("Icon").Key.Id, folder.Icon));

            navigationPanelGateway.AddRecord(navigationPanelGroup, null, null, null, true, false);

            // The id is read from the record's key after AddRecord; CreateNavigationPanelObjects
            // uses it as the parent of shortcuts and child groups.
            return navigationPanelGroup.Key.Id;
        }

        /// <summary>
        /// Yields the shortcut records directly under the folder, then one working page shortcut
        /// when the folder has page data. Being lazy, the working page is saved only when the
        /// enumeration reaches that point.
        /// </summary>
        private IEnumerable<Shortcut> GetShortcuts(ReferenceDataObjectCollection folders, Folder parentFolder)
        {
            int shortcutClassId = GetClassID(FoldersParameterGroup.Key.Id, _foldersShortcutClass);
            IEnumerable<ReferenceDataObject> shortcutObjects = folders.Where(obj => obj.ClassId == shortcutClassId && obj.ParentId == parentFolder.ObjectId);

            foreach (ReferenceDataObject shortcutObject in shortcutObjects)
            {
                // Name, Icon and Type come from the Folders group; the casts require "Name" to be
                // a string and "Type" an int when present.
                if (shortcutObject.ClassId == shortcutClassId)
                {
                    Shortcut shortcut = new Shortcut
                    {
                        Name = (string)shortcutObject.Parameters.FirstOrDefault(p => FoldersParameterGroup.Parameters.Find("Name").Key.Id == p.ParameterId).Value,
                        Icon = shortcutObject.Parameters.FirstOrDefault(p => FoldersParameterGroup.Parameters.Find("Icon").Key.Id == p.ParameterId).Value,
                        Type = (int)shortcutObject.Parameters.FirstOrDefault(p => FoldersParameterGroup.Parameters.Find("Type").Key.Id == p.ParameterId).Value
                    };

                    // Each optional shortcut setting is copied only when its parameter exists, so
                    // absent ones keep the default Guid or null.
                    Parameter parameter = shortcutObject.Parameters.FirstOrDefault(p => FolderShortcutParametersParameterGroup.Parameters.Find("ReferenceGuid").Key.Id == p.ParameterId);
                    if (parameter != null)
                        shortcut.ReferenceGuid = (Guid)parameter.Value;

                    parameter = shortcutObject.Parameters.FirstOrDefault(p => FolderShortcutParametersParameterGroup.Parameters.Find("Filter").Key.Id == p.ParameterId);
                    if (parameter != null)
                        shortcut.Filter = (string)parameter.Value;

                    parameter = shortcutObject.Parameters.FirstOrDefault(p => FolderShortcutParametersParameterGroup.Parameters.Find("MacroGuid").Key.Id == p.ParameterId);
                    if (parameter != null)
                        shortcut.MacroGuid = (Guid)parameter.Value;

                    parameter = shortcutObject.Parameters.FirstOrDefault(p => FolderShortcutParametersParameterGroup.Parameters.Find("MacroName").Key.Id == p.ParameterId);
                    if (parameter != null)
                        shortcut.MacroName = (string)parameter.Value;

                    // Only the first reference link in the linked object group is followed. Its
                    // group is loaded and the record is fetched by object id, with read rights
                    // checked.
                    AnyReferenceLink folderShortcutObjectLink = shortcutObject.GetAnyReferenceLinks(FoldersLinkedObjectLinkParameterGroup.Key.Id)?.FirstOrDefault();
                    if (folderShortcutObjectLink != null)
                    {
                        ParameterGroup folderShortcutObjectParameterGroup = ParameterGroupsGateway.GetParameterGroup(folderShortcutObjectLink.GroupId, true, true, true);
                        if (folderShortcutObjectParameterGroup != null)
                        {
                            ReferenceGateway folderShortcutObjectReferenceGateway = new ReferenceGateway(ParameterGroupsGateway, folderShortcutObjectParameterGroup);
                            List<ParameterGroup> folderShortcutObjectParameterGroups = new List<ParameterGroup>
                                {
                                    folderShortcutObjectParameterGroup
                                };

                            ReferenceDataObject folderShortcutObjectActual = folderShortcutObjectReferenceGateway
                                .GetRecord(
                                    new GuidKey(folderShortcutObjectLink.ObjectId, Guid.Empty),
                                    new DataLoadSettings(folderShortcutObjectParameterGroups),
                                    false,
                                    AccessRightsMode.ReadObjects);

                            shortcut.FolderShortcutObject = folderShortcutObjectActual;
                        }
                    }

                    // Shortcuts whose linked object is the common folder are skipped, since the
                    // common folder already becomes a root group.
                    if (shortcut.FolderShortcutObject == null || shortcut.FolderShortcutObject.Key.Guid != _foldersCommonFolderGuid)
                        yield return shortcut;
                }
            }

            // Saves the folder's page data as a working page owned by the folder owner. A shortcut
            // of type -4 then refers to it by putting the page guid into MacroGuid, which
            // ConvertShortcutToDataString writes as WorkingPageGuid.
            if (parentFolder.UserPageData != null)
            {
                WorkingPagesGateway workingPagesGateway = new WorkingPagesGateway(ParameterGroupsGateway);

                WorkingPage workingPage = new WorkingPage
                {
                    UserId = parentFolder.OwnerId,
                    Name = parentFolder.Name,
                    Data = (byte[])parentFolder.UserPageData,
                    Icon = (byte[])parentFolder.Icon
                };
                GuidKey workingPageKey = workingPagesGateway.SavePage(workingPage);

                Shortcut userPageShortcut = new Shortcut
                {
                    Name = workingPage.Name,
                    Icon = parentFolder.Icon,
                    Type = -4,
                    MacroGuid = workingPageKey.Guid
                };
                yield return userPageShortcut;
            }
        }

        /// <summary>
        /// Adds one navigation panel shortcut record under the given group, with name, icon and an
        /// XML data string built from the source shortcut.
        /// </summary>
        private void CreateNavigationPanelShortcut(Shortcut waShortcut, int parentGroupId)
        {
            ReferenceGateway navigationPanelGateway = new ReferenceGateway(ParameterGroupsGateway, NavigationPanelParameterGroup);

            ReferenceDataObject navigationPanelShortcut = new ReferenceDataObject
            {
                ParentId = parentGroupId,
                ClassId = GetClassID(NavigationPanelParameterGroup.Key.Id, _navPanelShortcutClass)
            };

            navigationPanelShortcut.Parameters.Add(new Parameter(NavigationPanelParameterGroup.Parameters.Find("Name").Key.Id, waShortcut.Name));
            navigationPanelShortcut.Parameters.Add(new Parameter(NavigationPanelParameterGroup.Parameters.Find("Icon").Key.Id, waShortcut.Icon));

            // When the navigation panel group has no "Data" parameter, the definition is taken
            // from the shortcut parameters group instead.
            ParameterInfo dataParameterInfo = NavigationPanelParameterGroup.Parameters.Find("Data");
            if (dataParameterInfo == null)
                dataParameterInfo = ParameterGroupsGateway.GetParameterGroup(_navPanelShortcutParametersGroupGuid, true, true, true, true).Parameters.Find("Data");
            navigationPanelShortcut.Parameters.Add(new Parameter(dataParameterInfo.Key.Id, ConvertShortcutToDataString(waShortcut)));

            navigationPanelGateway.AddRecord(navigationPanelShortcut, null, null, null, true, false);
        }

        /// <summary>
        /// Serializes a shortcut into a Root element holding one "Par" element per setting, each
        /// with a single attribute. The branch is chosen by Type. For example, a macro shortcut
        /// (-3) yields three Par elements: ShortcutType="Macro", MacroGuid and MacroEntryPoint.
        /// Types that match no branch, such as -1, and -2 without a linked object, yield an empty
        /// Root.
        /// </summary>
        private string ConvertShortcutToDataString(Shortcut waShortcut)
        {
            XDocument doc = new XDocument("");
            doc.Add(new XElement("Root"));

            // Ссылка системный.
            if (waShortcut.Type > 1)
            {
                // Any type above 1 counts as a system window; 16 and 3 are checked within this
                // branch, because it runs before the other comparisons.
                XElement element = new XElement("Par");
                element.SetAttributeValue("ShortcutType", "SystemWindow");
                doc.Root.Add(element);

                element = new XElement("Par");
                // Types 16 and 3 get fixed descriptions, and every other system type embeds its
                // number in the MdiType attribute. The values are written as given, and
                // SetAttributeValue escapes them again on output.
                if (waShortcut.Type == 16)
                    element.SetAttributeValue("MdiDescription", "&lt;MdiCalendarDescription/&gt;");
                else if (waShortcut.Type == 3)
                    element.SetAttributeValue("MdiDescription", "&lt;MdiDesktopDescription/&gt;");
                else
                    element.SetAttributeValue("MdiDescription", $"&lt;MdiWindow14Description MdiType=&quot;{waShortcut.Type}&quot; /&gt;");
                doc.Root.Add(element);
            }
            //Ссылка на справочник или иерархический список.
            else if (waShortcut.Type == 1 || waShortcut.Type == 0)
            {
                // Types 0 and 1 write the reference guid and the filter taken from the shortcut
                // settings.
                XElement element = new XElement("Par");
                element.SetAttributeValue("ShortcutType", "Reference");
                doc.Root.Add(element);

                element = new XElement("Par");
                element.SetAttributeValue("ReferenceGuid", waShortcut.ReferenceGuid.ToString());
                doc.Root.Add(element);

                element = new XElement("Par");
                element.SetAttributeValue("Filter", waShortcut.Filter);
                doc.Root.Add(element);
            }
            // Папка.
            else if (waShortcut.Type == -2)
            {
                if (waShortcut.FolderShortcutObject != null)
                {
                    // Определим, относится ли объект к иерархическому списку
                    List<int> nvClassObjectCollection = ClassesGateway.GetFolderClasses(waShortcut.FolderShortcutObject.GroupId);
                    // When the linked object's class is among the folder classes of its group, the
                    // shortcut opens the reference rooted at that object; otherwise it opens the
                    // object itself.
                    if (nvClassObjectCollection.Contains(waShortcut.FolderShortcutObject.ClassId))
                    {
                        XElement element1 = new XElement("Par");
                        element1.SetAttributeValue("ShortcutType", "Reference");
                        doc.Root.Add(element1);
                        XElement element2 = new XElement("Par");
                        element2.SetAttributeValue("ReferenceGuid", waShortcut.ReferenceGuid);
                        doc.Root.Add(element2);
                        XElement element3 = new XElement("Par");
                        element3.SetAttributeValue("RootObjectGuid", waShortcut.FolderShortcutObject.Key.Guid);
                        doc.Root.Add(element3);
                        XElement element4 = new XElement("Par");
                        element4.SetAttributeValue("Filter", waShortcut.Filter);
                        doc.Root.Add(element4);
                    }
                    else
                    {
                        XElement element1 = new XElement("Par");
                        element1.SetAttributeValue("ShortcutType", "ReferenceObject");
                        doc.Root.Add(element1);
                        XElement element2 = new XElement("Par");
                        element2.SetAttributeValue("ReferenceGuid", waShortcut.ReferenceGuid);
                        doc.Root.Add(element2);
                        XElement element3 = new XElement("Par");
                        element3.SetAttributeValue("ReferenceObjectGuid", waShortcut.FolderShortcutObject.Key.Guid);
                        doc.Root.Add(element3);
                    }
                }
            }
            // Макрос.
            else if (waShortcut.Type == -3)
            {
                // Macro shortcuts carry the macro guid and MacroName as the entry point.
                XElement element1 = new XElement("Par");
                element1.SetAttributeValue("ShortcutType", "Macro");
                doc.Root.Add(element1);
                XElement element2 = new XElement("Par");
                element2.SetAttributeValue("MacroGuid", waShortcut.MacroGuid);
                doc.Root.Add(element2);
                XElement element3 = new XElement("Par");
                element3.SetAttributeValue("MacroEntryPoint", waShortcut.MacroName);
                doc.Root.Add(element3);
            }
            // Личная страница.
            else if (waShortcut.Type == -4)
            {
                // The MacroGuid field holds the working page guid set in GetShortcuts.
                XElement element1 = new XElement("Par");
                element1.SetAttributeValue("ShortcutType", "WorkingPage");
                doc.Root.Add(element1);
                XElement element2 = new XElement("Par");
                element2.SetAttributeValue("WorkingPageGuid", waShortcut.MacroGuid);
                doc.Root.Add(element2);
            }
            else if (waShortcut.Type == -5)
            {
                // Search query shortcuts take the query guid from ReferenceGuid.
                XElement element1 = new XElement("Par");
                element1.SetAttributeValue("ShortcutType", "SearchQuery");
                doc.Root.Add(element1);
                XElement element2 = new XElement("Par");
                element2.SetAttributeValue("SearchQueryGuid", waShortcut.ReferenceGuid);
                doc.Root.Add(element2);
            }
            return doc.ToString();
        }

        /// <summary>
        /// Loads every settings row whose Data contains "LeftActionBarSettings" as (user id, data)
        /// pairs; GetDesktopSettings later looks up desktop icons in them.
        /// </summary>
        private void LoadFoldersSettings()
        {
            FoldersSettings = new List<Tuple<int, string>>();

            SelectQueryBuilder queryBuilder = SelectQueryBuilder.Create(SystemTables.Settings, Database);

            queryBuilder.AddField(DatabaseObjects.Fields.Settings.UserID);
            queryBuilder.AddField(DatabaseObjects.Fields.Settings.Data);

            // The pattern is passed as a quoted literal, so the database does the text match and
            // only candidate rows are read.
            queryBuilder.Where.AddTerm(DatabaseObjects.Fields.Settings.Data, "like", "'%LeftActionBarSettings%'");

            using (DbDataReader reader = queryBuilder.ExecuteReader())
            {
                while (reader.Read())
                {
                    // Column order follows the AddField calls: 0 is the user id and 1 is the data
                    // text.
                    FoldersSettings.Add(new Tuple<int, string>(reader.GetInt32(0), reader.GetString(1)));
                }
            }
        }

        /// <summary>
        /// Searches the owner's settings for an ActionGroups element whose RootObjectId equals the
        /// folder id, and decodes its Image child from base64 into folder.Icon. Every matching row
        /// is tried, so a later match replaces an earlier icon.
        /// </summary>
        private void GetDesktopSettings(Folder folder)
        {
           foreach (Tuple<int, string> dataString in FoldersSettings)
            {
                if (folder.OwnerId == dataString.Item1)
                {
                    try
                    {
                        // Only the first ActionGroups element with a matching RootObjectId is used
                        // from each settings row.
                        XElement ActionGroupsElement = XDocument.Parse(dataString.Item2)
                            .Descendants("ActionGroups")
                            .OfType<XElement>()
                            .Where(e => e.Attribute("RootObjectId") != null && e.Attribute("RootObjectId").Value == folder.ObjectId.ToString()).FirstOrDefault();
                        
                        // Rows without a matching group or image are skipped, and the icon stays
                        // as it was.
                        if (ActionGroupsElement == null)
                            continue;

                        XElement desktopImageElement = ActionGroupsElement.Elements("Image").FirstOrDefault();
                        if (desktopImageElement == null)
                            continue;
                        // An empty image leaves the icon unchanged. Parse or base64 errors are
                        // caught by the empty catch, so that row is ignored.
                        if (!string.IsNullOrEmpty(desktopImageElement.Value))
                        {
                            folder.Icon = global::System.Convert.FromBase64String(desktopImageElement.Value);
                        }
                    }
                    catch { };
                }
            }
        }

        /// <summary>
        /// Finds the numeric id of a class by its guid within a parameter group, asking
        /// ClassesGateway again on each call. The result is 0 when the class is missing or Find
        /// throws ArgumentNullException, so records then match or receive class id 0.
        /// </summary>
        protected int GetClassID(int groupId, Guid classGuid)
        {
            int classID = 0;
            ReferenceClassesInfo referenceClasses = ClassesGateway.GetReferenceClasses(groupId, false, false);

            try
            {
                ClassObject classObject = referenceClasses.Classes.Find(ClassObject => ClassObject.Key.Guid == classGuid);
                if (classObject != null)
                {
                    classID = classObject.Key.Id;
                }
            }
            catch (ArgumentNullException)
            {
                classID = 0;
            }
            return classID;
        }

        /// <summary>
        /// Признак видимости.
        /// </summary>
        public override bool Visible => false;

        /// <summary>
        /// Сообщение выводимое перед выполнением программы.
        /// </summary>
        public override string ActionComment => Strings.Texts.ConvertNavigationPanelAction;

        /// <summary>
        /// Carries what the conversion needs from a folder record. OwnerId above 0 marks a user's
        /// desktop; Icon is set only from settings; UserPageData, when present, triggers a working
        /// page.
        /// </summary>
        protected class Folder
        {
            public int ObjectId { get; set; }
            public int OwnerId { get; set; }
            public string Name { get; set; }
            public object Icon { get; set; }
            public object UserPageData { get; set; }
        }

        /// <summary>
        /// Carries the settings of one source shortcut. Type selects the branch in
        /// ConvertShortcutToDataString; FolderShortcutObject is the linked record fetched in
        /// GetShortcuts, or null.
        /// </summary>
        protected class Shortcut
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
    }
}
