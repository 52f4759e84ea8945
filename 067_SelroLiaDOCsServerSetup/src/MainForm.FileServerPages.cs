/*
 * Wizard pages for setting up a file server and its storages. FileServerPage moves the service
 * options between FileServerConfig, the form's controls and SetupConfiguration, and decides
 * whether the service is installed, removed or started. FileServerStoragesPage edits the list of
 * storages on the server. FileReferenceStoragesPage builds the file reference storages, taking
 * them from an existing database or deriving them from the server storages. The pages reach each
 * other through Pages: removing a server storage first makes sure the reference list is filled and
 * refuses storages still referenced on this machine. FinishPage and ProcessPage carry no settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraWizard;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Enums;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.FileServerConfig;
using SelroLia.DOCs.ServerSetup.Actions;
using SelroLia.DOCs.ServerSetup.Properties;
using SelroLia.DOCs.ServerSetup.UI;
using static SelroLia.DOCs.ServerSetup.ApplicationPorts;

namespace SelroLia.DOCs.ServerSetup
{
    using Resources = SelroLia.DOCs.ServerSetup.Properties.Resources;

    public sealed partial class MainForm : XtraForm, IMainForm
    {
        private partial class FileReferenceStoragesPage : SetupWizardPage
        {
            /// <summary>
            /// Rebuilds Storages from exactly one source, picked in order. An existing database
            /// that is not being dropped supplies its own storages. If the file server is being set
            /// up and the database is new or dropped, each file server storage gets one reference
            /// pointing at this machine. Otherwise a single default entry named Main is used.
            /// Duplicates, as judged by Contains, are skipped in every branch.
            /// </summary>
            public void FillStorages()
            {
                // The address is the bare machine name when the port is 21322, the value
                // Initialize also uses to tick the default-port box; otherwise the port is
                // appended, so port 21400 gives "HOST:21400". OnGridViewShownEditor compares rows
                // against this value.
                _fileServerAddress = Pages.FileServer.Port == 21322 ? Environment.MachineName : string.Format("{0}:{1}", Environment.MachineName, Pages.FileServer.Port);

                // Clearing first makes repeated calls replace the list instead of appending to it.
                Storages.Clear();
                // The null check comes first, because Exists and the drop flag mean nothing
                // without database info.
                if (Pages.DatabaseServer.DatabaseInfo != null && Pages.DatabaseServer.DatabaseInfo.Exists && !Pages.Database.DropDatabase)
                {
                    foreach (var fileStorage in Pages.DatabaseServer.DatabaseInfo.GetFileStorages())
                    {
                        if (Storages.Contains(fileStorage))
                        {
                            continue;
                        }
                        Storages.Add(fileStorage);
                        SetupLogger.NLog.Trace(" Добавлен раздел:                 '" + fileStorage.Name + "' ('" + fileStorage.FileServerStorage + "')");
                    }
                }
                else if (Pages.Welcome.SetupFileServer && (!Pages.Database.SelectedDatabaseExists || Pages.Database.DropDatabase))
                {
                    foreach (var fileServerStorage in Pages.FileServerStorages.Storages)
                    {
                        // Name and FileServerStorage both take the server storage's name, and the
                        // server storage's General flag becomes IsDefault.
                        FileReferenceStorage storage = new FileReferenceStorage()
                        {
                            Name = fileServerStorage.Name,
                            FileServerAddress = _fileServerAddress,
                            FileServerStorage = fileServerStorage.Name,
                            IsDefault = fileServerStorage.General
                        };
                        if (Storages.Contains(storage))
                        {
                            continue;
                        }
                        Storages.Add(storage);
                        SetupLogger.NLog.Trace(" Добавлен раздел:                 '" + storage.Name + "' ('" + storage.FileServerStorage + "')");
                    }
                }
                else
                {
                    // The fallback entry is added only if an equal item is not already present,
                    // which cannot happen right after Clear but keeps the same duplicate rule.
                    FileReferenceStorage storageItem = new FileReferenceStorage()
                    {
                        Name = Resources.Main,
                        FileServerAddress = _fileServerAddress,
                        FileServerStorage = Resources.Main,
                        IsDefault = true
                    };
                    if (!Storages.Contains(storageItem))
                    {
                        Storages.Add(storageItem);
                    }
                }
                // The flag is cleared even when the chosen source yielded nothing, for example an
                // existing database with no storages. FileServerStoragesPage.OnRemoveButtonClick
                // calls FillStorages only while this flag is still set.
                StoragesEmpty = false;
            }

            /// <summary>
            /// Checks run in order and the first failure shows its message and returns false: the
            /// list must be non-empty, every row needs a non-blank address and storage name, and at
            /// most one row may be default. Having no default row at all passes.
            /// </summary>
            public override bool AfterShow()
            {
                if (Storages.Count == 0)
                {
                    XtraMessageBox.Show(MainForm, Resources.FileReferenceSectionMustBeSpecified, MainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return false;
                }
                if (Storages.Any(storageItem => string.IsNullOrWhiteSpace(storageItem.FileServerAddress)) ||
                    Storages.Any(storageItem => string.IsNullOrWhiteSpace(storageItem.FileServerStorage)))
                {
                    XtraMessageBox.Show(MainForm, Resources.MustSpecifyFileStoragePath, MainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return false;
                }
                if (Storages.Count(s => s.IsDefault) > 1)
                {
                    XtraMessageBox.Show(MainForm, Resources.MoreThanOneDefaultFileStorageSpecified, MainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return false;
                }
                return true;
            }

            internal void OnRemoveButtonClick()
            {
                // Grid row handles are turned into their bound objects, and OfType drops any row
                // that is not a FileReferenceStorage.
                FileReferenceStorage[] selectedStorages = MainForm._frsGridView.GetSelectedRows().Select(h => MainForm._frsGridView.GetRow(h)).OfType<FileReferenceStorage>().ToArray();
                // Only rows with a positive Id trigger the confirmation, so removing only rows
                // with Id 0 or less asks nothing here.
                int countItemsExist = selectedStorages.Count(s => s.Id > 0);
                if (countItemsExist > 0)
                {
                    // The plural or singular warning is chosen by count: two or more such rows use
                    // the plural text. Environment.NewLine fills the format placeholder.
                    string message = countItemsExist > 1
                        ? string.Format(Resources.RemoveFileReferenceStoragesWarning, Environment.NewLine)
                        : string.Format(Resources.RemoveFileReferenceStorageWarning, Environment.NewLine);

                    // One answer covers the whole selection: anything but Yes cancels the removal
                    // of every selected row.
                    if (MessageBox.Show(MainForm, message, Resources.Warning, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                    {
                        return;
                    }
                }
                foreach (FileReferenceStorage storage in selectedStorages)
                {
                    // When the database exists, each storage is checked separately: its file names
                    // are read through a fresh gateway and administrator session, both disposed
                    // before the dialog opens. The storage is kept unless the user answers Yes.
                    if (Pages.DatabaseServer.DatabaseInfo.Exists)
                    {
                        // Connection parameters are set from the database info before the default
                        // gateway and the administrator session are created.
                        SetDefaultConnectionParameters(Pages.DatabaseServer.DatabaseInfo);
                        List<string> files;
                        using (DatabaseGateway gw = DatabaseGateway.CreateDefaultGateway())
                        using (ClientSessionData session = ClientSessionData.CreateAdministratorSession())
                        {
                            files = new FileReferenceGateway(gw, session).GetStorageFilesNames(storage.Id);
                        }
                        if (FilesExistsInStorageDialog.ShowDialog(files) != DialogResult.Yes)
                        {
                            continue;
                        }
                    }
                    // Rows are removed from the bound collection only. Storages skipped by the
                    // per-storage dialog stay in the grid.
                    SetupLogger.NLog.Trace(" Удален раздел:                 '" + storage.Name + "' ('" + storage.FileServerStorage + "')");
                    Storages.Remove(storage);
                }
            }

            /// <summary>
            /// Fills the storage-name combo only when every condition holds: the editor is a
            /// ComboBoxEdit, it belongs to the FileServerStorage column, server storages are
            /// loaded, a row is focused, and the row's address resolves to this machine's address.
            /// In every other case the combo keeps whatever items it already had.
            /// </summary>
            internal void OnGridViewShownEditor(object sender)
            {
                GridView view = (GridView)sender;
                ComboBoxEdit comboEdit;
                FileReferenceStorage storage;
                if (view.FocusedColumn != MainForm._frsFileServerStorage || (comboEdit = view.ActiveEditor as ComboBoxEdit) == null ||
                    Pages.FileServerStorages.Storages == null || (storage = view.GetFocusedRow() as FileReferenceStorage) == null)
                {
                    return;
                }
                string address = storage.FileServerAddress;
                ResolveAddress(ref address);
                if (!string.Equals(address, _fileServerAddress, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                comboEdit.Properties.Items.Clear();
                ComboBoxItemCollection items = comboEdit.Properties.Items;
                items.AddRange(Pages.FileServerStorages.Storages.Select(s => s.Name).ToArray());
            }

            /// <summary>
            /// Rewrites an "ip:port" string in place into "shorthost:port". Null, a string with no
            /// colon or starting with one, and a text before the first colon that is not an IP
            /// address are all returned unchanged, so a bare IP without a port is never rewritten.
            /// </summary>
            private static void ResolveAddress(ref string endPointString)
            {
                if (endPointString == null)
                {
                    return;
                }

                int colonIndex = endPointString.IndexOf(':');
                if (colonIndex <= 0 || !System.Net.IPAddress.TryParse(endPointString.Substring(0, colonIndex), out var address))
                {
                    return;
                }

                // The port part keeps its leading colon, so appending it to the host name rebuilds
                // "host:port".
                string portPart = endPointString.Substring(colonIndex);
                try
                {
                    string hostName = System.Net.Dns.GetHostEntry(address).HostName;
                    // The host name is cut at its first dot, so "srv.example.local" becomes "srv"
                    // to match the short machine name. The variable holding the colon index is
                    // reused for the dot position.
                    colonIndex = hostName.IndexOf('.');
                    if (colonIndex > 0)
                    {
                        hostName = hostName.Substring(0, colonIndex);
                    }
                    // Any DNS failure lands in the empty catch and leaves the string as it was.
                    endPointString = hostName + portPart;
                }
                catch
                {
                    // Игнорируем исключения, при преобразовании IP-адреса в DNS-имя
                }
            }
        }

        private class FileServerPage : SetupWizardPage
        {
            public FileServerPage(MainForm owner)
                : base(owner)
            {

            }
            /// <summary>
            /// Copies the current file server configuration into the page's controls. Instance
            /// comes from FileServerConfiguration.InstanceName, and the default-port box is ticked
            /// only when the configured port is 21322.
            /// </summary>
            public override void Initialize()
            {
                Instance = FileServerConfiguration.InstanceName;
                Port = FileServerConfig.Port;
                StartMode = FileServerConfig.StartMode;
                HttpEnabled = FileServerConfig.HttpEnabled;
                DefaultPort = FileServerConfig.Port == 21322;
                FullTextSearchIndexingEnabled = FileServerConfig.FullTextSearchIndexingEnabled;
                FullTextSearchConnectionSettingsView.SetSettings(FileServerConfig.FullTextSearchConnectionSettings);
                MainForm._fsAuthorizationSettings.SetSettings(FileServerConfig.AuthorizationSettings);
            }

            public override void LoadSettings(SetupConfiguration settings)
            {

            }

            /// <summary>
            /// Starting values: install follows the setup-file-server switch, start also needs the
            /// start-services switch, and uninstall is off. When the service already exists these
            /// can be overridden. Any single change triggers uninstall: the switch turned off, a
            /// new instance name, a new start mode, a service that is not the current version, or
            /// edited authorization settings. When uninstall is not needed, the existing service is
            /// started, and install is cleared unless the form is in editor-only mode.
            /// </summary>
            public override void SaveSettings(SetupConfiguration settings)
            {
                SetupLogger.NLog.Info(" * Сохранение настроек сервера файлов");
                bool setupFileServer = settings.Switches.SetupFileServer;
                settings.FileServerConfig.StartServer = settings.Switches.StartServices && setupFileServer;
                settings.FileServerConfig.InstallServer = setupFileServer;
                settings.FileServerConfig.UninstallServer = false;

                // Errors raised while looking up the service are only logged, and a null result
                // skips the whole reinstall decision.
                var service = WinServicesHelper.GetService(FileServerConfiguration.ServiceName, ex => SetupLogger.NLog.Error(ex));
                if (service != null)
                {
                    service.TraceLogger = text => SetupLogger.NLog.Trace(text);
                    SetupLogger.NLog.Info("  - Сервис '" + FileServerConfiguration.ServiceName + "' найден");
                    SetupLogger.NLog.Info("  - настройка сервиса файлов:     " + settings.Switches.SetupFileServer.AsReadable());
                    SetupLogger.NLog.Info("  - текущее имя сервиса:          '" + Instance + "'");
                    SetupLogger.NLog.Info($"  - текущий режим запуска:        {StartMode}");
                    SetupLogger.NLog.Info("  - предыдущее имя сервиса:       '" + FileServerConfiguration.InstanceName + "'");
                    // settings.FileServerConfig still holds the previous values at this point. The
                    // comparisons below rely on that, because the page's values are written into
                    // it only afterwards.
                    SetupLogger.NLog.Info($"  - предыдущий режим запуска:     {settings.FileServerConfig.StartMode}");

                    settings.FileServerConfig.UninstallServer = !settings.Switches.SetupFileServer ||
                                                                (FileServerConfiguration.InstanceName != Instance) ||
                                                                (settings.FileServerConfig.StartMode != StartMode) ||
                                                                (!service.IsCurrentVersion()) ||
                                                                (MainForm._fsAuthorizationSettings.IsModified(settings.FileServerConfig.AuthorizationSettings));

                    if (!settings.FileServerConfig.UninstallServer)
                    {
                        if (!MainForm.EditorModeOnly)
                        {
                            settings.FileServerConfig.InstallServer = false;
                        }
                        // Start is forced on here even when the start-services switch is off.
                        settings.FileServerConfig.StartServer = true;
                    }
                }

                SetupLogger.NLog.Info("  - установка сервиса:            " + settings.FileServerConfig.InstallServer.AsReadable());
                SetupLogger.NLog.Info("  - удаление сервиса:             " + settings.FileServerConfig.UninstallServer.AsReadable());
                SetupLogger.NLog.Info("  - запуск сервиса:               " + settings.FileServerConfig.StartServer.AsReadable());

                // Page values overwrite the configuration only after the install, uninstall and
                // start decision, so that decision compares old values against new ones.
                settings.FileServerConfig.Port = Port;
                settings.FileServerConfig.StartMode = StartMode;
                settings.FileServerConfig.HttpEnabled = HttpEnabled;
                settings.FileServerConfig.FullTextSearchIndexingEnabled = FullTextSearchIndexingEnabled;
                settings.FileServerConfig.FullTextSearchConnectionSettings = FullTextSearchConnectionSettingsView.GetSettings();
                // Authorization settings are written into the existing settings object rather than
                // replaced.
                MainForm._fsAuthorizationSettings.FillSettings(settings.FileServerConfig.AuthorizationSettings);
            }

            public override BaseWizardPage Page => MainForm._wpFileServer;
            public override PageType Type => PageType.FileServer;
            public string Instance
            {
                get { return MainForm._fsInstanceEdit.Text; }
                set { MainForm._fsInstanceEdit.Text = value; }
            }
            public bool HttpEnabled
            {
                get { return MainForm._fsEnableHttpCheck.Checked; }
                set { MainForm._fsEnableHttpCheck.Checked = value; }
            }
            public int Port
            {
                get { return (int)MainForm._fsPortEdit.Value; }
                set { MainForm._fsPortEdit.Value = value; }
            }
            public bool DefaultPort
            {
                get { return MainForm._fsDefaultPortCheck.Checked; }
                set { MainForm._fsDefaultPortCheck.Checked = value; }
            }
            /// <summary>
            /// The start mode is converted between the combo's selected index and ServiceStartMode
            /// in both directions.
            /// </summary>
            public ServiceStartMode StartMode
            {
                get { return GetStartMode(MainForm._fsStartModeSelect.SelectedIndex); }
                set { MainForm._fsStartModeSelect.SelectedIndex = GetSelectedIndex(value); }
            }
            public bool FullTextSearchIndexingEnabled
            {
                get { return MainForm._fsEnableFullTextSearchIndexing.Checked; }
                set { MainForm._fsEnableFullTextSearchIndexing.Checked = value; }
            }
            public FullTextSearchConnectionSettingsControl FullTextSearchConnectionSettingsView => MainForm._fsFullTextSearchConnectionSettingsControl;
            /// <summary>
            /// The page appears only in a non-custom setup where the file server is being set up.
            /// </summary>
            public override bool Visible => !MainForm.CustomSetup && Pages.Welcome.SetupFileServer;

            /// <summary>
            /// Checks run in order and return false after a warning. The port must lie within
            /// PortNumberValidator's range. The port must be free, a test made only when services
            /// will be started, and a busy port is accepted if this same file server instance holds
            /// it. Search connection fields are validated only when full-text indexing is on. The
            /// final result comes from the authorization username validation.
            /// </summary>
            public override bool AfterShow()
            {
                if (!PortNumberValidator.CheckPortInRangeOfPossibleValues(Port))
                {
                    string message = string.Format(Resources.PortOutOfRange, PortNumberValidator.MinPortNumber, PortNumberValidator.MaxPortNumber);
                    XtraMessageBox.Show(MainForm, message, MainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }

                if (Pages.Welcome.StartServices && PortBusy(Port) && !PortBusyItself(ProductConfiguration.GetDefaultProductName(), Instance, Port, SelroLia.DOCs.Model.InstanceFinder.ServerConfigurationTypes.FileServer))
                {
                    string message = string.Format(Resources.SelectedPortBusy, Port);
                    XtraMessageBox.Show(MainForm, message, MainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }

                if (FullTextSearchIndexingEnabled)
                {
                    string message = FullTextSearchConnectionSettingsView.ValidateFields();
                    if (!string.IsNullOrEmpty(message))
                    {
                        XtraMessageBox.Show(MainForm, message, MainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return false;
                    }
                }
                return MainForm._fsAuthorizationSettings.ValidateUsername();
            }

            public override bool BeforeShow()
            {
                // The HTTP checkbox can be edited only when the application server is not being
                // set up in the same run.
                MainForm._fsEnableHttpCheck.Enabled = !Pages.Welcome.SetupApplicationServer;
                return base.BeforeShow();
            }
        }

        private class FileServerStoragesPage : SetupWizardPage
        {
            public FileServerStoragesPage(MainForm owner)
                : base(owner)
            {
            }

            /// <summary>
            /// Binds the grid to a new collection built from the configuration's storages, each run
            /// through Clone and then Distinct, so duplicates are dropped by the storages' own
            /// equality.
            /// </summary>
            public override void Initialize()
            {
                Storages = new StorageCollection(FileServerConfig.Storages.Select(s => s.Clone()).Distinct());
                SetupLogger.NLog.Trace($" Количество хранилищ:             {Storages.Count}");
                MainForm._fssStoragesGrid.DataSource = Storages;
            }

            public override void LoadSettings(SetupConfiguration settings)
            {
                // Replaces the page's contents with the loaded storages, keeping the first of any
                // duplicates. Items are added as given, not cloned.
                Storages.Clear();
                foreach (var storage in settings.FileServerConfig.Storages)
                {
                    if (Storages.Contains(storage))
                    {
                        continue;
                    }

                    Storages.Add(storage);
                    SetupLogger.NLog.Trace(" Добавлено хранилище:             '" + storage.Name + "' ('" + storage.Path + "')");
                }
            }

            public override void SaveSettings(SetupConfiguration settings)
            {
                // Distinct is applied again on save, because grid edits can make two rows equal
                // after load.
                settings.FileServerConfig.Storages = Storages.Distinct().ToList();
            }

            public override BaseWizardPage Page => MainForm._wpFileServerStorages;
            public override PageType Type => PageType.FileServerStorages;
            public override bool Visible => !MainForm.CustomSetup && Pages.Welcome.SetupFileServer;
            public StorageCollection Storages { get; set; }

            /// <summary>
            /// When an existing DOCs database is kept, the original server storages are restored
            /// and rebound. Every storage name the database references but the server lacks is then
            /// added as a placeholder with an empty path. For example, if the database references
            /// "Main" and "Archive" and the server has only "Main", "Archive" is added. Because its
            /// path is empty, AfterShow will not pass until the user fills it in.
            /// </summary>
            public override bool BeforeShow()
            {
                if (Pages.Welcome.SetupDatabase && !Pages.Database.DropDatabase && Pages.Database.SelectedDatabaseExists && Pages.DatabaseServer.DatabaseInfo.IsDOCsDatabase)
                {
                    try
                    {
                        MainForm.Settings.FileServerConfig.Storages = new StorageCollection(MainForm.OriginalFileStorages);
                        Initialize();
                        var oldFileReferenceStorages =
                            Pages.DatabaseServer.DatabaseInfo
                                .GetFileStorages().Select(s => s.FileServerStorage).ToList()
                                .Where(name => Storages.FirstOrDefault(st => st.Name == name) == null)
                                .Select(name => new Storage(name, string.Empty, false)).ToArray();

                        // The list-changed notification is raised once, after all placeholders are
                        // added, and the grid is refreshed only when something was added.
                        if (oldFileReferenceStorages.Length > 0)
                        {
                            foreach (var oldFileReferenceStorage in oldFileReferenceStorages)
                            {
                                if (Storages.Contains(oldFileReferenceStorage))
                                {
                                    continue;
                                }
                                Storages.Add(oldFileReferenceStorage);
                                SetupLogger.NLog.Trace(" Добавлено хранилище:             '" + oldFileReferenceStorage.Name + "' ('" + oldFileReferenceStorage.Path + "')");
                            }
                            Storages.OnListChanged(new ListChangedEventArgs(ListChangedType.ItemAdded, 0));
                            MainForm._fssStoragesGridView.RefreshData();
                        }
                    }
                    catch (Exception ex)
                    {
                        SetupLogger.NLog.Error(ex);

                        XtraMessageBox.Show(
                            MainForm,
                            Resources.ErrorConnectToServer + ex.Message,
                            MainForm.Text,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error
                            );
                        return false;
                    }
                }
                else
                {
                    // Without database setup, the original storages are restored if there are any.
                    // Otherwise the whole file server configuration is replaced with a fresh
                    // FileServerConfiguration, not only its storage list.
                    if (!Pages.Welcome.SetupDatabase && MainForm.OriginalFileStorages != null)
                    {
                        MainForm.Settings.FileServerConfig.Storages = new StorageCollection(MainForm.OriginalFileStorages);
                    }
                    else
                    {
                        MainForm.Settings.FileServerConfig = new FileServerConfiguration();
                    }
                    Initialize();
                }
                return true;
            }

            /// <summary>
            /// Requires at least one storage and a non-blank path on every storage, which also
            /// catches placeholders added in BeforeShow.
            /// </summary>
            public override bool AfterShow()
            {
                if (Storages.Count == 0)
                {
                    XtraMessageBox.Show(MainForm, Resources.StorageWasNotCreated, MainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return false;
                }

                if (Storages.Any(storageItem => string.IsNullOrWhiteSpace(storageItem.Path)))
                {
                    XtraMessageBox.Show(MainForm, Resources.MustSpecifyFileStoragePath, MainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return false;
                }
                return true;
            }

            internal void OnRemoveButtonClick()
            {
                bool isModified = false;
                // The reference list is built on demand, so the in-use check below works even if
                // the reference page has not been visited yet.
                if (Pages.FileReferenceStorages.StoragesEmpty)
                {
                    Pages.FileReferenceStorages.FillStorages();
                }
                List<FileReferenceStorage> fileReferenceStorages = Pages.FileReferenceStorages.Storages.ToList();

                // Row handles are processed from highest to lowest, so deleting a row does not
                // shift the handles of rows still to be processed.
                foreach (var rowHandle in MainForm._fssStoragesGridView.GetSelectedRows().OrderByDescending(h => h))
                {
                    if (MainForm._fssStoragesGridView.GetRow(rowHandle) is Storage storage)
                    {
                        var machineName = Environment.MachineName;
                        // A storage counts as in use when a reference names it and the reference's
                        // address contains this machine's name as a substring. "HOST" therefore
                        // also matches "HOST:21400" or "HOST2". A blocked storage gets its own
                        // message, and the loop goes on with the other selected rows.
                        if (fileReferenceStorages.Exists(s => s.FileServerStorage == storage.Name && !string.IsNullOrEmpty(s.FileServerAddress) && s.FileServerAddress.Contains(machineName)))
                        {
                            XtraMessageBox.Show(MainForm, string.Format(Resources.FileStorageInUseError, storage.Name), MainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        }
                        else
                        {
                            // The row is deleted from the grid view and also removed from the
                            // collection.
                            MainForm._fssStoragesGridView.DeleteRow(rowHandle);
                            Storages.Remove(storage);
                            SetupLogger.NLog.Trace(" Удалено хранилище:             '" + storage.Name + "' ('" + storage.Path + "')");
                            isModified = true;
                        }
                    }
                }
                if (isModified)
                {
                    // One deletion notification is raised after the loop, and only if at least one
                    // storage was removed.
                    Storages.OnListChanged(new ListChangedEventArgs(ListChangedType.ItemDeleted, 0));
                }
            }
        }

        /// <summary>
        /// The last wizard page. It has no settings to load or save, and BeforeShow always lets it
        /// be shown.
        /// </summary>
        private class FinishPage : SetupWizardPage
        {
            public FinishPage(MainForm owner)
                : base(owner)
            {
            }

            public override void Initialize()
            {
            }

            public override void LoadSettings(SetupConfiguration settings)
            {
             
            }

            public override void SaveSettings(SetupConfiguration settings)
            {
            }

            public override BaseWizardPage Page => MainForm._wpFinish;

            public override PageType Type => PageType.Finish;

            public override bool BeforeShow()
            {
                return true;
            }
        }

        private partial class ProcessPage : SetupWizardPage
        {
            public ProcessPage(MainForm owner)
                : base(owner)
            {
            }

            public override void Initialize()
            {
            }

            public override void LoadSettings(SetupConfiguration settings)
            {
                
            }

            public override void SaveSettings(SetupConfiguration settings)
            {
            }

            /// <summary>
            /// The page is tied to the form's process wizard page. Its initialize, load and save
            /// steps do nothing.
            /// </summary>
            public override BaseWizardPage Page => MainForm._wpProcess;

            public override PageType Type => PageType.Process;
        }

    }
}
