/*
 * Binds the application-server and auto-update pages of the setup wizard to controls on the owning
 * form, and turns what the user entered into a SetupConfiguration. Each page fills its controls
 * from the current server configuration in Initialize, checks input when the user leaves the page
 * in AfterShow or BeforeShow, and copies control values into the setup settings in SaveSettings.
 * The page properties read and write the form's controls directly, so the controls themselves hold
 * all page state. The application-server page also decides whether the existing Windows service
 * must be reinstalled and whether mail attachment storage has to move. The auto-update page writes
 * a JSON manifest of the client packages it finds in the chosen folder.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Security.Principal;
using System.ServiceProcess;
using System.Collections.Generic;
using System.IO;
using DevExpress.XtraEditors;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraWizard;
using Microsoft.Win32;
using NLog;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Configuration;
using SelroLia.DOCs.Common.DataSerializers;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Common.Tools;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.DatabaseToolkit.Helpers;
using SelroLia.DOCs.DatabaseToolkit.Helpers.DirectoryServices;
using SelroLia.DOCs.Databases;
using UserAccount = SelroLia.DOCs.DatabaseToolkit.Helpers.DirectoryServices.UserAccount;
using DirectoryServices = SelroLia.DOCs.DatabaseToolkit.Helpers.DirectoryServices.DirectoryServices;
using FileSystemAccessRights = SelroLia.DOCs.DatabaseToolkit.Helpers.DirectoryServices.FileSystemAccessRights;
using ServerConfiguration = SelroLia.DOCs.ServerConfig.ServerConfiguration;
using SelroLia.DOCs.EventServiceConfig;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Caching;
using SelroLia.DOCs.Model.DataTypes;
using SelroLia.DOCs.Model.DataTypes.Sql;
using SelroLia.DOCs.Model.InstanceFinder;
using SelroLia.DOCs.Model.Internal;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Server.Common;
using SelroLia.DOCs.ServerConfig;
using SelroLia.DOCs.ServerResources.Strings;
using SelroLia.DOCs.ServerSetup.Actions;
using SelroLia.DOCs.ServerSetup.Configuration;
using SelroLia.DOCs.ServerSetup.Tasks;
using SelroLia.DOCs.ServerSetup.UI;
using SelroLia.DOCs.ServerSetup.Options;
using SelroLia.DOCs.Queries;

namespace SelroLia.DOCs.ServerSetup
{
    public sealed partial class MainForm : XtraForm, IMainForm
    {
        private partial class CachingFileServerPage : SetupWizardPage
        {
            /// <summary>
            /// Passes the owning form to the base page and sets up no state of its own.
            /// </summary>
            public CachingFileServerPage(MainForm owner) : base(owner) { }
        }
        /// <summary>
        /// Wizard page for the application server, its Windows service, mail attachments, admin
        /// account and full-text search. None of the properties below has a backing field: each one
        /// reads or writes a MainForm control, so a value set in Initialize lasts until the user
        /// edits that control.
        /// </summary>
        private class ApplicationServerPage : SetupWizardPage
        {
            public ApplicationServerPage(MainForm owner) : base(owner)
            { }

            /// <summary>
            /// Loads the saved server configuration into the controls. Later steps depend on
            /// earlier ones: the password edits are enabled from SetAdminPassword, so that check
            /// box has to be set first.
            /// </summary>
            public override void Initialize()
            {
                Instance = ServerConfiguration.InstanceName;
                Port = ServerConfig.Port;
                StartMode = ServerConfig.StartMode;
                // The default-port box is ticked only when the configured port equals the constant
                // 21321; any other port leaves it unticked.
                DefaultPort = ServerConfig.Port == 21321;

                HttpEnabled = ServerConfig.HttpEnabled;
                HttpPort = ServerConfig.HttpPort;

                NetworkDiscovery = ServerConfig.NetworkDiscovery;
                QueryTimeout = ServerConfig.QueryTimeout;

                SaveMailAttachmentsOnDisk = ServerConfig.SaveMailFileAttachmentsOnDisk;

                // When attachments are not kept on disk, the folder box still gets a starting path
                // under the common application data folder joined with
                // ProductConfiguration.ProductKey, so the user has a ready path if they switch
                // disk storage on.
                if (ServerConfig.SaveMailFileAttachmentsOnDisk)
                    MailAttachmentsFolder = ServerConfig.MailFileAttachmentsFolder;
                else
                    MailAttachmentsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ProductConfiguration.ProductKey);

                ClearOldMailAttachments = ServerConfig.ClearOldMailAttachments;

                // When clearing is off, the date shown defaults to 1826 days before now with the
                // time removed. For example, running at 14:30 gives that earlier day at 00:00.
                if (ClearOldMailAttachments)
                    OldMailAttachmentsDate = ServerConfig.OldMailAttachmentsDate.Date;
                else
                    OldMailAttachmentsDate = (DateTime.Now - TimeSpan.FromDays(1826)).Date;
                
                // The check box is ticked exactly when a stored password is non-null and
                // non-empty. The AdminPassword setter fills both password boxes, so they match
                // after loading.
                SetAdminPassword = !string.IsNullOrEmpty(ServerConfig.AdminPassword);
                AdminPassword = ServerConfig.AdminPassword;
                
                MainForm._asSetAdminPasswordCheck.Enabled = MainForm._asLinkAdminCheck.Enabled = Pages.Welcome.SetupDatabase;
                MainForm._asAdminPasswordEdit.Enabled = MainForm._asAdminPasswordConfirmEdit.Enabled = SetAdminPassword && Pages.Welcome.SetupDatabase;
                
                // Loads the service account settings into the authorization control. SaveSettings
                // later uses this control's IsModified result as one reason to reinstall the
                // service.
                MainForm._asAuthorizationSettings.SetSettings(ServerConfig.AuthorizationSettings);

                FullTextSearchingEnabled = ServerConfig.FullTextSearchingEnabled;
                FullTextSearchConnectionSettingsView.SetSettings(ServerConfig.FullTextSearchConnectionSettings);
            }

            /// <summary>
            /// The wizard page control that this wrapper stands for.
            /// </summary>
            public override BaseWizardPage Page => MainForm._wpApplicationServer;

            public override MainForm.PageType Type => MainForm.PageType.ApplicationServer;

            public string Instance
            {
                get { return MainForm._asInstanceEdit.Text; }
                set { MainForm._asInstanceEdit.Text = value; }
            }
            
            public bool HttpEnabled
            {
                get { return MainForm._asEnableHttpCheck.Checked; }
                set { MainForm._asEnableHttpCheck.Checked = value; }
            }

            public int HttpPort
            {
                // The spin editor's Value is cast to int here and in the other numeric properties,
                // so the editor's value type stays hidden from callers.
                get { return (int)MainForm._asEnableHttpPortEdit.Value; }
                set { MainForm._asEnableHttpPortEdit.Value = value; }
            }

            public bool NetworkDiscovery
            {
                get { return MainForm._asDiscoveryCheck.Checked; }
                set { MainForm._asDiscoveryCheck.Checked = value; }
            }

            public int Port
            {
                get { return (int)MainForm._asPortEdit.Value; }
                set { MainForm._asPortEdit.Value = value; }
            }

            public bool DefaultPort
            {
                get { return MainForm._asDefaultPortCheck.Checked; }
                set { MainForm._asDefaultPortCheck.Checked = value; }
            }

            /// <summary>
            /// The combo box stores only an index. GetStartMode and GetSelectedIndex convert
            /// between that index and the start-mode enum in both directions.
            /// </summary>
            public SelroLia.DOCs.Common.Enums.ServiceStartMode StartMode
            {
                get { return GetStartMode(MainForm._asStartModeSelect.SelectedIndex); }
                set { MainForm._asStartModeSelect.SelectedIndex = GetSelectedIndex(value); }
            }

            public int QueryTimeout
            {
                get { return (int)MainForm._asQueryTimeoutEdit.Value; }
                set { MainForm._asQueryTimeoutEdit.Value = value; }
            }

            public bool LinkAdmin
            {
                get { return MainForm._asLinkAdminCheck.Checked; }
                set { MainForm._asLinkAdminCheck.Checked = value; }
            }
            
            public bool SetAdminPassword
            {
                get { return MainForm._asSetAdminPasswordCheck.Checked; }
                set { MainForm._asSetAdminPasswordCheck.Checked = value; }
            }

            /// <summary>
            /// The setter writes the same text into the password and confirm boxes, but the getter
            /// reads only the first box. AfterShow compares this value with AdminPasswordConfirm to
            /// catch typing differences.
            /// </summary>
            public string AdminPassword
            {
                get { return MainForm._asAdminPasswordEdit.Text; }
                set { MainForm._asAdminPasswordEdit.Text = value; MainForm._asAdminPasswordConfirmEdit.Text = value; }
            }

            public string AdminPasswordConfirm
            {
                get { return MainForm._asAdminPasswordConfirmEdit.Text; }
                set { MainForm._asAdminPasswordConfirmEdit.Text = value; }
            }

            public bool SaveMailAttachmentsOnDisk
            {
                get { return MainForm._asSaveAttachmentsOnDiskCheckEdit.Checked; }
                set { MainForm._asSaveAttachmentsOnDiskCheckEdit.Checked = value; }
            }

            public string MailAttachmentsFolder
            {
                get { return MainForm._asAttachmentsFolderButtonEdit.Text; }
                set { MainForm._asAttachmentsFolderButtonEdit.Text = value; }
            }

            public bool ClearOldMailAttachments
            {
                get { return MainForm._asClearOldAttachmentsCheckEdit.Checked; }
                set { MainForm._asClearOldAttachmentsCheckEdit.Checked = value; }
            }

            /// <summary>
            /// The time of day is removed on both read and write, so only whole dates reach the
            /// configuration.
            /// </summary>
            public DateTime OldMailAttachmentsDate
            {
                get { return MainForm._asOldAttachmentsDateButtonEdit.DateTime.Date; }
                set { MainForm._asOldAttachmentsDateButtonEdit.DateTime = value.Date; }
            }

            public bool FullTextSearchingEnabled
            {
                get { return MainForm._asEnableFullTextSearching.Checked; }
                set { MainForm._asEnableFullTextSearching.Checked = value; }
            }

            /// <summary>
            /// The full-text search settings are read and written through this control's
            /// SetSettings, GetSettings and ValidateFields.
            /// </summary>
            public FullTextSearchConnectionSettingsControl FullTextSearchConnectionSettingsView => MainForm._asFullTextSearchConnectionSettingsControl;

            /// <summary>
            /// Reads the stored "LinkAccount" value. The current check state is passed to GetValue
            /// as its last argument.
            /// </summary>
            public override void LoadSettings(RegistryKey settingsKey)
            {
                LinkAdmin = GetValue(settingsKey, "LinkAccount", LinkAdmin);
            }

            public override void SaveSettings(RegistryKey settingsKey)
            {
                // RegistryKey.SetValue stores a bool as its string form, because it is neither an
                // int nor a long.
                settingsKey.SetValue("LinkAccount", LinkAdmin);
            }

            /// <summary>
            /// Takes the link flag from the setup configuration's switches rather than from the
            /// registry.
            /// </summary>
            public override void LoadSettings(SetupConfiguration settings)
            {
                LinkAdmin = settings.Switches.LinkAdmin;
            }

            /// <summary>
            /// Turns the page state into service install, uninstall and start flags and copies the
            /// field values. Order matters: the old StartMode, SaveMailFileAttachmentsOnDisk,
            /// MailFileAttachmentsFolder and AuthorizationSettings in settings are compared before
            /// they are overwritten further down, so moving those assignments up would hide every
            /// change.
            /// </summary>
            public override void SaveSettings(SetupConfiguration settings)
            {
                SetupLogger.NLog.Info(" * Сохранение настроек сервера приложений");

                bool setupApplicationServer = settings.Switches.SetupApplicationServer;

                // These are the defaults when no service is installed: install if the server is
                // being set up, start only if services should also start, and never uninstall.
                settings.AppServerConfig.StartServer = settings.Switches.StartServices && setupApplicationServer;
                settings.AppServerConfig.InstallServer = setupApplicationServer;
                settings.AppServerConfig.UninstallServer = false;

                // Looks up an existing service by the server's service name. Lookup errors go to
                // the log through the callback instead of stopping the save.
                var appServerService = WinServicesHelper.GetService(ServerConfiguration.ServiceName, ex => SetupLogger.NLog.Error(ex));
                if (appServerService != null)
                {
                    appServerService.TraceLogger = text => SetupLogger.NLog.Trace(text);

                    SetupLogger.NLog.Info("  - " + $"Сервис '{EventServiceConfiguration.ServiceName}' найден");
                    SetupLogger.NLog.Info("  - " + $"настройка сервиса файлов:     {settings.Switches.SetupApplicationServer.AsReadable()}");
                    SetupLogger.NLog.Info("  - " + $"текущее имя сервиса:          '{Instance}'");
                    SetupLogger.NLog.Info("  - " + $"текущий режим запуска:        {StartMode}");
                    SetupLogger.NLog.Info("  - " + $"предыдущее имя экземпляра:       '{ServerConfiguration.InstanceName}'");
                    SetupLogger.NLog.Info("  - " + $"предыдущий режим запуска:     {settings.AppServerConfig.StartMode}");

                    settings.AppServerConfig.UninstallServer =
                        !settings.Switches.SetupApplicationServer ||
                        ServerConfiguration.InstanceName != Instance ||
                        settings.AppServerConfig.StartMode != StartMode ||
                        !appServerService.IsCurrentVersion() ||
                        MainForm._asAuthorizationSettings.IsModified(settings.AppServerConfig.AuthorizationSettings);

                    // When the service can stay, it is not reinstalled unless the form runs in
                    // editor-only mode, and it is always started. For example, with the same name,
                    // start mode, version and account and StartServices off, the result is install
                    // false, uninstall false and start true.
                    if (!settings.AppServerConfig.UninstallServer)
                    {
                        if (!MainForm.EditorModeOnly)
                            settings.AppServerConfig.InstallServer = false;
                        settings.AppServerConfig.StartServer = true;
                    }
                }

                SetupLogger.NLog.Info("  - " + $"установка сервиса:            {settings.AppServerConfig.InstallServer.AsReadable()}");
                SetupLogger.NLog.Info("  - " + $"удаление сервиса:             {settings.AppServerConfig.UninstallServer.AsReadable()}");
                SetupLogger.NLog.Info("  - " + $"запуск сервиса:               {settings.AppServerConfig.StartServer.AsReadable()}");

                settings.AppServerConfig.Port = Port;
                settings.AppServerConfig.StartMode = StartMode;

                settings.AppServerConfig.HttpEnabled = HttpEnabled;
                settings.AppServerConfig.HttpPort = HttpPort;

                settings.AppServerConfig.NetworkDiscovery = NetworkDiscovery;
                settings.AppServerConfig.QueryTimeout = QueryTimeout;
                settings.AppServerConfig.ClearOldMailAttachments = ClearOldMailAttachments;

                // The cutoff date is written only when clearing is on. Otherwise whatever date
                // settings already held is left as it was.
                if (ClearOldMailAttachments)
                    settings.AppServerConfig.OldMailAttachmentsDate = OldMailAttachmentsDate;

                settings.Switches.LinkAdmin = LinkAdmin;
                // The admin account is set up only when both the database and application-server
                // boxes on the welcome page are ticked and at least one of the link or
                // set-password boxes is ticked. This line reads the controls directly.
                settings.Switches.SetupAdminAccount = MainForm._wSetupDatabaseCheck.Checked && MainForm._wAppServerCheck.Checked &&
                    (MainForm._asLinkAdminCheck.Checked || MainForm._asSetAdminPasswordCheck.Checked);

                settings.AppServerConfig.SetAdminPassword = SetAdminPassword;
                // The password text is copied whether or not SetAdminPassword is ticked. The flag
                // written just above travels with it.
                settings.AppServerConfig.AdminPassword = MainForm._asAdminPasswordEdit.Text;
                settings.Context.AdminPassword = settings.AppServerConfig.AdminPassword;
                
                // Resets the migration request on every save, so an earlier call cannot leave a
                // stale folder path or flag behind.
                settings.Context.OldMailAttachmentsFolderPath = null;
                settings.Context.NeedToChangeMailAttachmentsStorage = false;

                // Moving attachment storage is considered only in a non-custom setup that installs
                // both the application server and the database.
                if (!settings.Switches.IsCustomSetup && settings.Switches.SetupApplicationServer && settings.Switches.SetupDatabase)
                {
                    // The storage mode changed. Moving from disk to database records the folder
                    // currently shown as the old location. Moving from database to disk sets only
                    // the flag and records no old folder.
                    if (settings.AppServerConfig.SaveMailFileAttachmentsOnDisk != SaveMailAttachmentsOnDisk)
                    {
                        settings.Context.NeedToChangeMailAttachmentsStorage = true;

                        if (!SaveMailAttachmentsOnDisk)
                            settings.Context.OldMailAttachmentsFolderPath = MailAttachmentsFolder;
                    }
                    else if (SaveMailAttachmentsOnDisk && settings.AppServerConfig.MailFileAttachmentsFolder != MailAttachmentsFolder)
                    {
                        settings.Context.NeedToChangeMailAttachmentsStorage = true;
                        settings.Context.OldMailAttachmentsFolderPath = settings.AppServerConfig.MailFileAttachmentsFolder;
                    }
                }

                // Written only after the comparisons above. When disk storage is off, the folder
                // is stored as an empty string.
                settings.AppServerConfig.SaveMailFileAttachmentsOnDisk = SaveMailAttachmentsOnDisk;
                if (SaveMailAttachmentsOnDisk)
                    settings.AppServerConfig.MailFileAttachmentsFolder = MailAttachmentsFolder;
                else
                    settings.AppServerConfig.MailFileAttachmentsFolder = string.Empty;

                MainForm._asAuthorizationSettings.FillSettings(settings.AppServerConfig.AuthorizationSettings);

                settings.AppServerConfig.FullTextSearchingEnabled = FullTextSearchingEnabled;
                settings.AppServerConfig.FullTextSearchConnectionSettings = FullTextSearchConnectionSettingsView.GetSettings();
            }

            /// <summary>
            /// Shown only in a non-custom setup where the welcome page chose to set up the
            /// application server.
            /// </summary>
            public override bool Visible => !MainForm.CustomSetup && Pages.Welcome.SetupApplicationServer;

            /// <summary>
            /// Runs the checks in a fixed order. The first one that fails shows a message and
            /// returns false. The HTTP flag is copied to the file server pages partway through, so
            /// it is applied even if a later check fails.
            /// </summary>
            public override bool AfterShow()
            {
                // Rejects a port outside PortNumberValidator's range. The message shows both range
                // limits.
                if (!PortNumberValidator.CheckPortInRangeOfPossibleValues(Port))
                {
                    var message = string.Format(Properties.Resources.PortOutOfRange, PortNumberValidator.MinPortNumber, PortNumberValidator.MaxPortNumber);
                    XtraMessageBox.Show(MainForm, message, MainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
                
                // Whether the port is busy matters only if services will be started. A busy port
                // is still accepted when PortBusyItself reports that this application-server
                // instance already holds it.
                if (Pages.Welcome.StartServices)
                {
                    if (ApplicationPorts.PortBusy(Port))
                    {
                        if (!ApplicationPorts.PortBusyItself(ProductConfiguration.GetDefaultProductName(), Instance, Port, ServerConfigurationTypes.ApplicationServer))
                        {
                            string message = string.Format(Properties.Resources.SelectedPortBusy, Port);
                            XtraMessageBox.Show(MainForm, message, MainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return false;
                        }
                    }
                }
                
                // Passwords are compared only when the set-password box is ticked. Otherwise a
                // mismatch is ignored.
                if (SetAdminPassword && AdminPassword != AdminPasswordConfirm)
                {
                    XtraMessageBox.Show(MainForm, Properties.Resources.PasswordsNotMatch, MainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return false;
                }

                Pages.FileServer.HttpEnabled = HttpEnabled;
                Pages.CachingFileServer.HttpEnabled = HttpEnabled;
                
                // An empty folder only produces an information message and does not return false.
                // The next block checks only non-empty folders.
                if (SaveMailAttachmentsOnDisk && string.IsNullOrEmpty(MailAttachmentsFolder))
                    XtraMessageBox.Show(MainForm, Texts.MailAttachmentsFolderNotSet, MainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                
                // An existing folder must be writable by the LocalSystem account, and a folder
                // that does not exist stops the page. The folder is never created here.
                if (SaveMailAttachmentsOnDisk && !string.IsNullOrEmpty(MailAttachmentsFolder))
                {
                    if (Directory.Exists(MailAttachmentsFolder))
                    {
                        if (!FileSystemAccessRights.HasWriteAccess(MailAttachmentsFolder, ServiceAccount.LocalSystem))
                        {
                            XtraMessageBox.Show(MainForm, string.Format(Texts.MailAttachmentsFolderNonWritable, MailAttachmentsFolder), MainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return false;
                        }
                    }
                    else
                    {
                        XtraMessageBox.Show(MainForm, string.Format(Texts.MailAttachmentsFolderNotExists, MailAttachmentsFolder), MainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return false;
                    }
                }
                
                // ValidateFields returns an error message, or null or empty when the fields are
                // valid. The settings are checked only when full-text search is on.
                if (FullTextSearchingEnabled)
                {
                    var errorMessage = FullTextSearchConnectionSettingsView.ValidateFields();

                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        XtraMessageBox.Show(MainForm, errorMessage, MainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return false;
                    }
                }

                // When every earlier check passed, the page result is whatever the authorization
                // control's username check returns.
                return MainForm._asAuthorizationSettings.ValidateUsername();
            }

            public override bool BeforeShow() => true;
        }
        /// <summary>
        /// Wizard page for automatic client updates: where the update packages are, the account
        /// used to install them, and whether the user is asked before installing.
        /// </summary>
        private class AutoUpdatePage : SetupWizardPage
        {
            public AutoUpdatePage(MainForm owner)
                : base(owner) { }

            public override void Initialize()
            {
                AutoUpdateEnabled = ServerConfig.AutoUpdate.Enabled;

                // The stored path can name a folder or a file. A file is reduced to its folder. If
                // GetAttributes throws, for example because the path is missing, the box is
                // cleared. An empty stored path leaves the box as it is.
                if (!ServerConfig.AutoUpdate.PackagePath.IsNullOrEmpty())
                {
                    try
                    {
                        var fileAttributes = File.GetAttributes(ServerConfig.AutoUpdate.PackagePath);

                        if (fileAttributes.HasFlag(FileAttributes.Directory))
                            InstallPackagePath = ServerConfig.AutoUpdate.PackagePath;
                        else
                            InstallPackagePath = Path.GetDirectoryName(ServerConfig.AutoUpdate.PackagePath);
                    }
                    catch
                    {
                        InstallPackagePath = string.Empty;
                    }
                }

                // The install account box is ticked only when a user name is stored. The user and
                // password are loaded only in that case.
                InstallAccountEnabled = !string.IsNullOrEmpty(ServerConfig.AutoUpdate.InstallAccountUser);
                if (InstallAccountEnabled)
                {
                    InstallAccountUser = ServerConfig.AutoUpdate.InstallAccountUser;
                    InstallAccountPassword = ServerConfig.AutoUpdate.InstallAccountPassword;
                }

                InstallRequestEnabled = ServerConfig.AutoUpdate.ShowRequest;

                MainForm._auAutoUpdateCheck.CheckedChanged += OnAutoUpdateEnabledChanged;
                MainForm._auInstallAccountCheck.CheckedChanged += OnInstallAccountEnabledChanged;
                MainForm._auPackageEdit.ButtonClick += OnPackageSelect;
                MainForm._auInstallAccountUserEdit.ButtonClick += OnUserSelect;

                OnAutoUpdateEnabledChanged(this, EventArgs.Empty);
            }

            /// <summary>
            /// Nothing is restored from a saved setup configuration for this page.
            /// </summary>
            public override void LoadSettings(SetupConfiguration settings)
            {
            }

            /// <summary>
            /// The account user and password are saved as empty strings when the account box is
            /// unticked, even if text remains in the edits.
            /// </summary>
            public override void SaveSettings(SetupConfiguration settings)
            {
                settings.AppServerConfig.AutoUpdate.Enabled = AutoUpdateEnabled;
                settings.AppServerConfig.AutoUpdate.PackagePath = InstallPackagePath;
                settings.AppServerConfig.AutoUpdate.InstallAccountUser = InstallAccountEnabled ? InstallAccountUser : string.Empty;
                settings.AppServerConfig.AutoUpdate.InstallAccountPassword = InstallAccountEnabled ? InstallAccountPassword : string.Empty;
                settings.AppServerConfig.AutoUpdate.ShowRequest = InstallRequestEnabled;
            }

            public override BaseWizardPage Page => MainForm._wpAutoUpdate;

            public override MainForm.PageType Type => MainForm.PageType.AutoUpdate;

            public override bool Visible => !MainForm.CustomSetup && Pages.Welcome.SetupApplicationServer;

            public bool AutoUpdateEnabled
            {
                get { return MainForm._auAutoUpdateCheck.Checked; }
                set { MainForm._auAutoUpdateCheck.Checked = value; }
            }

            public string InstallPackagePath
            {
                get { return MainForm._auPackageEdit.Text; }
                set { MainForm._auPackageEdit.Text = value; }
            }

            public bool InstallAccountEnabled
            {
                get { return MainForm._auInstallAccountCheck.Checked; }
                set { MainForm._auInstallAccountCheck.Checked = value; }
            }

            public string InstallAccountUser
            {
                get { return MainForm._auInstallAccountUserEdit.Text; }
                set { MainForm._auInstallAccountUserEdit.Text = value; }
            }

            public string InstallAccountPassword
            {
                get { return MainForm._auInstallAccountPasswordEdit.Text; }
                set { MainForm._auInstallAccountPasswordEdit.Text = value; }
            }

            public bool InstallRequestEnabled
            {
                get { return MainForm._auInstallRequestCheck.Checked; }
                set { MainForm._auInstallRequestCheck.Checked = value; }
            }
            
            /// <summary>
            /// Enables or disables every direct child of the page except the master check box. When
            /// auto-update is on, it re-applies the account box's state, because the loop would
            /// otherwise leave the user and password edits enabled regardless of it.
            /// </summary>
            private void OnAutoUpdateEnabledChanged(object sender, EventArgs e)
            {
                foreach (Control control in Page.Controls)
                {
                    if (control != MainForm._auAutoUpdateCheck)
                        control.Enabled = AutoUpdateEnabled;
                }

                if (AutoUpdateEnabled)
                    OnInstallAccountEnabledChanged(sender, e);
            }

            private void OnInstallAccountEnabledChanged(object sender, EventArgs e)
            {
                MainForm._auInstallAccountUserEdit.Enabled = InstallAccountEnabled;
                MainForm._auInstallAccountPasswordEdit.Enabled = InstallAccountEnabled;
            }

            /// <summary>
            /// Opens a folder picker that starts at the parent of the current path, one level above
            /// a folder path. Path.GetDirectoryName can throw ArgumentException for an invalid
            /// path; in that case the dialog opens at its default location.
            /// </summary>
            private void OnPackageSelect(object sender, ButtonPressedEventArgs e)
            {
                using (var folderBrowserDialog = new FolderBrowserDialog())
                {
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(InstallPackagePath))
                            folderBrowserDialog.SelectedPath = Path.GetDirectoryName(InstallPackagePath);
                    }
                    catch (ArgumentException)
                    {
                        // ignore
                    }

                    if (folderBrowserDialog.ShowDialog(MainForm) == DialogResult.OK)
                    {
                        InstallPackagePath = folderBrowserDialog.SelectedPath;
                    }
                }
            }

            private void OnUserSelect(object sender, ButtonPressedEventArgs e)
            {
                using (var selectUserDialog = new ActiveDirectory.DirectoryObjectPickerDialog())
                {
                    selectUserDialog.AllowedObjectTypes =
                        ActiveDirectory.ObjectTypes.Users;

                    selectUserDialog.DefaultObjectTypes =
                        ActiveDirectory.ObjectTypes.Users;

                    selectUserDialog.AllowedLocations =
                        ActiveDirectory.Locations.LocalComputer |
                        ActiveDirectory.Locations.JoinedDomain |
                        ActiveDirectory.Locations.EntrepriseDomain |
                        ActiveDirectory.Locations.GlobalCatalog |
                        ActiveDirectory.Locations.ExternalUpLevelDomain |
                        ActiveDirectory.Locations.ExternalDownLevelDomain |
                        ActiveDirectory.Locations.Workgroup;

                    selectUserDialog.DefaultLocations =
                        ActiveDirectory.Locations.JoinedDomain;

                    selectUserDialog.MultiSelect = false;

                    if (selectUserDialog.ShowDialog(MainForm) == DialogResult.OK)
                    {
                        var users = selectUserDialog.SelectedObjects;
                        // Takes the result only when exactly one object was returned.
                        if (users != null && users.Length == 1)
                        {
                            InstallAccountUser = new SecurityIdentifier(users[0].Sid).
                                Translate(typeof(NTAccount)).Value;
                        }
                    }
                }
            }

            /// <summary>
            /// When auto-update is on, builds the application server's account from the
            /// authorization control and checks whether that account can write to the database
            /// folder. A failed write check only logs a warning and shows it, and the method still
            /// returns the base result.
            /// </summary>
            public override bool BeforeShow()
            {
                if (AutoUpdateEnabled)
                {
                    var applicationServerAccountSettings = new ServiceAuthorizationSettings();
                    MainForm._asAuthorizationSettings.FillSettings(applicationServerAccountSettings);

                    var applicationServerAccount = DirectoryServices.ImpersonateAccount(
                        (ServiceAccount)applicationServerAccountSettings.AccountType,
                        applicationServerAccountSettings.UserName,
                        applicationServerAccountSettings.Password);
                    

                    // When CanReadFilesFromDbFolder returns false, the method returns at once and
                    // skips creating the folder and checking write access.
                    if (!CanReadFilesFromDbFolder(applicationServerAccount, MainForm._pages.DatabaseServer.DatabaseInfo))
                        return base.BeforeShow();

                        
                    try
                    {
                        // Creates the database folder before the access check. If creating it
                        // fails, the error is logged and the check runs anyway.
                        Directory.CreateDirectory(MainForm._dbDatabasePathEdit.Text);
                    }
                    catch (Exception ex)
                    {
                        SetupLogger.NLog.Error(ex);
                    }

                    if (!FileSystemAccessRights.HasWriteAccess(MainForm._dbDatabasePathEdit.Text, applicationServerAccount))
                    {
                        var message = string.Format(Texts.AccessDeniedBackup, applicationServerAccount.UserName, MainForm._dbDatabasePathEdit.Text);
                        SetupLogger.NLog.Warn(message);

                        XtraMessageBox.Show(message, Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }

                return base.BeforeShow();
            }

            /// <summary>
            /// With auto-update on, looks for the known client package names in the chosen folder.
            /// If any are found, it writes a manifest there and succeeds. If none are found, it
            /// shows an error and returns false.
            /// </summary>
            public override bool AfterShow()
            {
                if (!AutoUpdateEnabled)
                    return true;

                // The platform tag is the first three letters of the lower-cased enum name:
                // Windows gives "windows" and then "win". The Linux tag keeps the enum name
                // exactly. The version tag is the text before the first dot, so "19.2.1" would
                // give "19".
                var platformOs = OperatingSystems.Windows.ToString().ToLower().Substring(0, 3);
                var universalOs = OperatingSystems.Linux.ToString();
                var version = ProductDetails.Version.Split(".")[0];

                // Each tuple holds a client type, an OS tag and an expected file name. Some names
                // use only the major version and others the full version, and they must match the
                // files put in the folder exactly.
                var updatingFiles = new List<(string, string, string)>
                {
                    ("client", platformOs, $"T-FLEX DOCs {version}.msi"),
                    ("client-net8", platformOs, $"T-FLEX DOCs {version} (net8).msi"),

                    ("uni-client", platformOs, $"t-flex-docs-universal-win-{ProductDetails.Version}.zip"),
                    ("uni-client", universalOs, $"t-flex-docs-universal-linux-{ProductDetails.Version}.tar.gz")
                };

                var clientFiles = new List<ClientUpdateInfo>();
                foreach (var (type, os, fileName) in updatingFiles)
                {
                    if (File.Exists(Path.Combine(InstallPackagePath, fileName)))
                        clientFiles.Add(new ClientUpdateInfo(type, os, fileName));
                }

                // The manifest is named by GetUpdateClientConfigurationFileName and lists only the
                // packages that exist in the folder, along with the full version.
                if (clientFiles.Count > 0)
                {
                    var updateVersionInfo = new VersionUpdateInfo(ProductDetails.Version, clientFiles);
                    JsonDataSerializer.SerializeToFile<VersionUpdateInfo>(updateVersionInfo, Path.Combine(InstallPackagePath, ProductConfiguration.GetUpdateClientConfigurationFileName()));

                    return true;
                }

                XtraMessageBox.Show(MainForm, Texts.NoUpdatePackagesInFolder, MainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            /// <summary>
            /// Throws when databaseInfo is null. Otherwise it returns true only when the welcome
            /// page chose database setup, the database server is local and an account was obtained.
            /// It does not open or read any file itself.
            /// </summary>
            private bool CanReadFilesFromDbFolder(UserAccount appServerAccount, DatabaseInfo databaseInfo)
            {
                if (databaseInfo == null)
                    throw new ArgumentNullException(nameof(databaseInfo));

                if (!MainForm._pages.Welcome.SetupDatabase)
                    return false;

                if (!databaseInfo.IsServerLocal)
                    return false;

                if (appServerAccount == null) 
                    return false;

                return true;
            }
        }

    }
}
