/*
 * Main window of the server setup wizard. It builds the wizard's page wrappers and loads settings
 * from one of three sources, chosen by the constructor: a settings file, the registry key of an
 * earlier install being updated or reconfigured, or the configuration already present on the
 * machine. OnLoad finishes the registry-based and machine-based loading and sets _initialized so
 * no source is loaded twice. Page navigation asks each SetupWizardPage whether it may be left
 * (AfterShow) or entered (BeforeShow), and skips pages whose Visible is false. The form refuses to
 * close until _finished is true.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraWizard;
using Microsoft.Win32;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Log;
using SelroLia.DOCs.EventServiceConfig;
using SelroLia.DOCs.FileConversionServiceConfig;
using SelroLia.DOCs.FileServerConfig;
using SelroLia.DOCs.ServerConfig;
using ServerConfiguration = SelroLia.DOCs.ServerConfig.ServerConfiguration;
using SelroLia.DOCs.ServerSetup.Actions;
using SelroLia.DOCs.ServerSetup.Configuration;
using SelroLia.DOCs.ServerSetup.Properties;
using SelroLia.DOCs.ServerSetup.UI;

namespace SelroLia.DOCs.ServerSetup
{
    using Resources = SelroLia.DOCs.ServerSetup.Properties.Resources;

    public sealed partial class MainForm : XtraForm, IMainForm
    {
        const string _exceptionPrefix = "[x] ";
        /// <summary>
        /// Hive prefixes that ReloadRegistrySettings strips from a registry path to choose between
        /// LocalMachine and CurrentUser; the rest of the path is opened as a subkey of the chosen
        /// hive.
        /// </summary>
        const string _hKeyLocalMachine = @"HKEY_LOCAL_MACHINE\";
        const string _hKeyCurrentUser = @"HKEY_CURRENT_USER\";
        /// <summary>
        /// Name of the registry value holding an install's version; its parsed major number must be
        /// at least 12, or loading stops with an exception.
        /// </summary>
        const string _setupProductVersionString = "SetupProductVersion";
        /// <summary>
        /// Message of the InvalidOperationException thrown when an install's version is too old;
        /// the text matches the check it reports.
        /// </summary>
        const string _versionBelow12 = "Version.Major < 12";

        private bool _isSetAsError;

        /// <summary>
        /// Builds the designer controls and the page wrappers, fills placeholders in captions, and
        /// adds the hidden open-logs button; runs once from the private constructor, before the
        /// loggers exist.
        /// </summary>
        private void InitializeMainForm()
        {
            InitializeComponent();

            // The page collection must exist before any load path runs, because every path calls
            // _pages.Initialize().
            _pages = new SetupWizardPageCollection(this);

            _buildNumberLabel.Text = "18.0.3.0";
            // The designer caption is a format string; its placeholders receive the current
            // Windows domain name and user name.
            _asLinkAdminCheck.Text = string.Format(_asLinkAdminCheck.Text, Environment.UserDomainName, Environment.UserName);

            Text = string.Format(Text, ProductConfiguration.GetSetupPlatformName());
            var instanceName = ServerConfiguration.InstanceName;
            // An empty instance name, a null one, or the literal text "null" counts as no
            // instance; otherwise the name is appended in brackets, so a title "Setup" with
            // instance "Main" becomes "Setup [Main]".
            var noName = string.IsNullOrEmpty(instanceName) || instanceName == "null";
            Text = noName ? Text : Text + @" [" + instanceName + @"]";
            _wizardControl.Text = string.Format(_wizardControl.Text, ProductConfiguration.GetSetupPlatformName());

             // The same width, 154, is used again in WizardControlOnCustomizeCommandButtons to
             // place the button beside Next; change both together.
             var customButtonWidth = 154;
            var customButtonHeight = 24;

            // open logs folder button
            _wizardButtonOpenLogFolder = new WizardButton(_wizardControl)
            {
                Visible = false,
                TabIndex = 2,
                Height = customButtonHeight,
                Width = customButtonWidth,
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
            };

            // The click goes to CustomButtonOnClick, and the output list's context menu item gets
            // the same caption.
            _wizardButtonOpenLogFolder.Click += CustomButtonOnClick;
            _wizardButtonOpenLogFolder.Text = Resources.OpenLogsFolder;
            _poMenuOpenLogsFolderItem.Text = Resources.OpenLogsFolder;

            // The wizard raises this event while it lays out its command buttons, so the logs
            // button's position and visibility are updated on every layout.
            _wizardControl.CustomizeCommandButtons += WizardControlOnCustomizeCommandButtons;

            // Puts initial focus on the Next button so Enter moves the wizard forward.
            FocusNextButton();
        }

        /// <summary>
        /// Shows the logs button only after an exception has been recorded and only when the
        /// current page is a WizardPage; in every other case the button is hidden.
        /// </summary>
        private void WizardControlOnCustomizeCommandButtons(object sender, CustomizeCommandButtonsEventArgs e)
        {
            if (_exceptionOccurred && e.Page is WizardPage)
            {
                var customButtonWidth = 154;

                // Puts the button 9 pixels left of Next and at the same height: with Next at X =
                // 500, the button starts at 500 - (154 + 9) = 337.
                int x = e.NextButton.Location.X - (customButtonWidth + 9);
                _wizardButtonOpenLogFolder.Location = new System.Drawing.Point(x, e.NextButton.Location.Y);
                _wizardButtonOpenLogFolder.Visible = true;                
            }
            else
            {
                _wizardButtonOpenLogFolder.Visible = false;
            }
        }

        /// <summary>
        /// Looks through the wizard's direct child controls for one whose text equals the Next
        /// caption, and focuses the first match; if none matches, focus is left unchanged.
        /// </summary>
        private void FocusNextButton()
        {
            foreach (Control c in _wizardControl.Controls)
            {
                if (c.Text == _wizardControl.NextText)
                {
                    c.Focus();
                    ActiveControl = c;
                    break;
                }
            }
        }

        #region Properties

        /// <summary>
        /// Created in the non-signaled state.
        /// </summary>
        private readonly ManualResetEvent _cancelEvent = new ManualResetEvent(false);

        public SetupConfiguration Settings { get; set; } = new SetupConfiguration();

        /// <summary>
        /// Set at the end of OnLoad to new Storage objects built from each configured storage, so
        /// it holds separate instances from those later edited through Settings.
        /// </summary>
        public ICollection<SelroLia.DOCs.FileServerConfig.Storage> OriginalFileStorages { get; set; }

        public string SettingsFileName { get; set; }

        #endregion
        #region Constructors

        /// <summary>
        /// Setup shared by both public constructors: it prepares the GUI, builds the form,
        /// configures NLog and logs the configuration file path before any settings are loaded.
        /// </summary>
        MainForm()
        {
            Program.SetupDevExpressGui();
            InitializeMainForm();
            NLogConfigure.Configure(false);
            SetupLogger.NLog.Info(@"DatabaseSetup.ConfigurationFilePath = {configurationFilePath}", DatabaseSetup.ConfigurationFilePath);

            var guiLogger = new GuiCommonLogger(this);

            // General setup messages go to both the on-screen logger and NLog at Info level.
            _usedCommonLoggers = new CommonLoggerCollection(new Common.Interfaces.ICommonLogger[] { guiLogger, new SelroLia.DOCs.NLog.Extensions.NLogCommonLogger(LogLevel.Info, SetupLogger.NLog) });
            
            // Output from database processes goes only to the on-screen logger.
            DatabaseAction.ExecuteProcessLoggers = new CommonLoggerCollection(new Common.Interfaces.ICommonLogger[] { guiLogger });
        }

        /// <summary>
        /// Settings-file mode. All loading happens here, so OnLoad later skips its registry and
        /// machine-configuration branches because SettingsFileName is set.
        /// </summary>
        public MainForm( string settingsFileName )
            : this()
        {
            SetupLogger.NLog.Info(@"MainForm.ctor:: settingsFileName = {settingsFileName}", settingsFileName);
            SettingsFileName = settingsFileName;
            Settings = SetupConfigurationFactory.LoadFromFile(SettingsFileName, DatabaseSetup.ConfigurationFilePath, false);

            // A null result means the file could not be loaded; the user is told, Close is
            // requested, and the rest of this constructor is skipped.
            if (Settings == null)
            {
                XtraMessageBox.Show(
                    this,
                    Resources.ConfigurationLoadError,
                    Text,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);

                Close();
                return;
            }

            // These flags come from DatabaseSetup and are applied after loading, so they replace
            // whatever the loaded context held.
            Settings.Context.IgnoreNomenclatureErrors = DatabaseSetup.IgnoreNomenclatureErrors;
            Settings.Context.ResetSequences = DatabaseSetup.ResetSequences;
            Settings.Context.EditorModeOnly = EditorModeOnly;

            // Fills the pages from the loaded settings and sets _initialized before the form is
            // shown.
            ReloadConfigSettings();

            FullTextSearchEventSubscription.Create( Settings );
        }

        /// <summary>
        /// Registry mode. When isUpdate is true, the key is a version fragment kept in
        /// _updateRegistryKey for OnLoad to turn into a full path. Otherwise it is a full path kept
        /// in _registryKey for ReloadRegistrySettings. The registry itself is not read here.
        /// </summary>
        public MainForm(string registryKey, string setupProductName, bool isUpdate)
            : this()
        {
            SetupLogger.NLog.Info(@"MainForm.ctor:: updateVersion = {updateVersion}, isUpdate = {isUpdate}", registryKey, isUpdate);
            if (isUpdate)
            {
                _updateRegistryKey = registryKey;
                _registryKey = null;
                _setupProductName = setupProductName;
            }
            else
            {
                _updateRegistryKey = null;
                _registryKey = registryKey;
                _setupProductName = setupProductName;
            }

            // Both registry modes start from the default template. The service configs are filled
            // from the registry later, in OnLoad.
            Settings = SetupConfigurationFactory.CreateTemplate(DatabaseSetup.DefaultSettingsFileName, DatabaseSetup.ConfigurationFilePath);
            Settings.Context.IgnoreNomenclatureErrors = DatabaseSetup.IgnoreNomenclatureErrors;
            Settings.Context.ResetSequences = DatabaseSetup.ResetSequences;
            Settings.ConfigurationFile = ConfigurationFile.Load(DatabaseSetup.ConfigurationFilePath);

            FullTextSearchEventSubscription.Create( Settings );
        }

        #endregion

        #region Pages

        /// <summary>
        /// One wrapper per wizard page, in navigation order. Each wizard page's Tag refers back to
        /// its wrapper, and the navigation handlers use both the Tag and the wrapper's Index.
        /// </summary>
        SetupWizardPageCollection _pages;

        #endregion

        #region Underlying parameters

        readonly CommonLoggerCollection _usedCommonLoggers;
        /// <summary>
        /// OnFormClosing and the Finish handler let the form close only when this is true.
        /// </summary>
        bool _finished;
        /// <summary>
        /// Read during command-button layout to decide whether the open-logs button is shown.
        /// </summary>
        bool _exceptionOccurred;
        bool _userCancelSetup;
        /// <summary>
        /// Volatile, so a read on one thread sees the latest write made on another.
        /// </summary>
        volatile bool _paused;
        bool _setupActionsStarted;
        int _position;
        bool _serversFiled;
        /// <summary>
        /// Set by every load path that succeeds; OnLoad checks it so that settings are not loaded a
        /// second time.
        /// </summary>
        bool _initialized;

        /// <summary>
        /// In update mode this first holds a version fragment. OnLoad replaces it with the full
        /// LocalMachine path, or sets it to null when that install already recorded the current
        /// update version.
        /// </summary>
        private string _updateRegistryKey;
        private string _registryKey;
        private string _setupProductName;

        #endregion

        private WizardButton _wizardButtonOpenLogFolder;

        #region Controls

        private System.ComponentModel.IContainer components;
        private DevExpress.XtraWizard.WizardControl _wizardControl;
        private DevExpress.XtraWizard.WelcomeWizardPage _wpWelcome;
        private DevExpress.XtraWizard.WizardPage _wpDatabaseServer;
        private DevExpress.XtraWizard.CompletionWizardPage _wpFinish;
        private DevExpress.XtraEditors.CheckEdit _wSetupDatabaseCheck;
        private DevExpress.XtraEditors.ComboBoxEdit _dsPlatformSelect;
        private DevExpress.XtraWizard.WizardPage _wpDatabase;
        private DevExpress.XtraWizard.WizardPage _wpProcess;
        private DevExpress.XtraEditors.ListBoxControl _pOutput;
        private DevExpress.XtraEditors.ProgressBarControl _pProgress;
        private DevExpress.XtraEditors.CheckEdit _wFileServerCheck;
        private DevExpress.XtraEditors.CheckEdit _wAppServerCheck;
        private System.Windows.Forms.ContextMenuStrip _pOutputMenu;
        private System.Windows.Forms.ToolStripMenuItem _poMenuCopyItem;
        private System.Windows.Forms.ToolStripMenuItem _poMenuOpenLogsFolderItem;
        private DevExpress.XtraEditors.LabelControl _fMessageLabel;
        private DevExpress.XtraEditors.ComboBoxEdit _dsServerSelect;
        private DevExpress.XtraEditors.CheckEdit _wEventServiceCheck;
        private DevExpress.XtraWizard.WizardPage _wpApplicationServer;
        private DevExpress.XtraEditors.ComboBoxEdit _dbDatabaseSelect;
        private DevExpress.XtraEditors.TextEdit _asInstanceEdit;
        private DevExpress.XtraEditors.CheckEdit _asEnableHttpCheck;
        private DevExpress.XtraEditors.CheckEdit _asDefaultPortCheck;
        private DevExpress.XtraEditors.ComboBoxEdit _asStartModeSelect;
        private DevExpress.XtraEditors.SpinEdit _asPortEdit;
        private DevExpress.XtraWizard.WizardPage _wpEventServer;
        private DevExpress.XtraWizard.WizardPage _wpFileServerStorages;
        private DevExpress.XtraWizard.WizardPage _wpFileServer;
        private DevExpress.XtraEditors.SpinEdit _fsPortEdit;
        private DevExpress.XtraEditors.ComboBoxEdit _fsStartModeSelect;
        private DevExpress.XtraEditors.CheckEdit _fsDefaultPortCheck;
        private DevExpress.XtraEditors.CheckEdit _fsEnableHttpCheck;
        private DevExpress.XtraEditors.TextEdit _fsInstanceEdit;
        private DevExpress.XtraEditors.ComboBoxEdit _esStartModeSelect;
        private DevExpress.XtraGrid.GridControl _fssStoragesGrid;
        private DevExpress.XtraGrid.Views.Grid.GridView _fssStoragesGridView;
        private DevExpress.XtraGrid.Columns.GridColumn _fssgvStorageName;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit _fssgvStorageNameEdit;
        private DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit _fssgvStoragePathEdit;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit _fssgvIsGeneralCheckEdit;
        private DevExpress.XtraGrid.Columns.GridColumn _fssgvStoragePath;
        private DevExpress.XtraGrid.Columns.GridColumn _fssgvIsGeneral;
        private DevExpress.XtraEditors.SimpleButton _fssRemoveStorageButton;
        private DevExpress.XtraEditors.CheckEdit _wStartServicesCheck;
        private DevExpress.XtraEditors.CheckEdit _esDefaultInstanceCheck;
        private DevExpress.XtraEditors.TextEdit _esInstanceEdit;
        private DevExpress.XtraEditors.CheckEdit _asSetAdminPasswordCheck;
        private DevExpress.XtraEditors.TextEdit _esDelayEdit;
        private DevExpress.XtraEditors.LabelControl _esDelayLabel;
        private DevExpress.XtraEditors.LabelControl _buildNumberLabel;
        private DevExpress.XtraEditors.CheckEdit _asLinkAdminCheck;
        private DevExpress.XtraWizard.WizardPage _wpReferences;
        private DevExpress.XtraGrid.GridControl _rReferencesGrid;
        private DevExpress.XtraGrid.Views.Grid.GridView _rReferencesGridView;
        private DevExpress.XtraGrid.Columns.GridColumn _rgvInclude;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit _rgvIncludeCheckEdit;
        private DevExpress.XtraGrid.Columns.GridColumn _rgvName;
        private DevExpress.XtraWizard.WizardPage _wpSqlJob;
        private DevExpress.XtraEditors.CheckEdit _sjShrinkCheck;
        private DevExpress.XtraEditors.CheckEdit _sjEnableBackupCheck;
        private DevExpress.XtraEditors.CheckEdit _sjGatherStatisticsCheck;
        private DevExpress.XtraEditors.CheckEdit _sjReindexCheck;
        private ScheduleSettingsControl _sjScheduleSettings;
        private DevExpress.XtraEditors.LabelControl _dbDatabaseLabel;
        private DevExpress.XtraEditors.LabelControl _dbPasswordLabel;
        private DevExpress.XtraEditors.CheckEdit _asDiscoveryCheck;
        private DevExpress.XtraWizard.WizardPage _wpUndoCheckOut;
        private System.Windows.Forms.CheckBox _upConfirmCheck;
        private DevExpress.XtraTreeList.TreeList _upTree;
        private DevExpress.XtraTreeList.Columns.TreeListColumn _upTreeClientViewCol;
        private DevExpress.XtraTreeList.Columns.TreeListColumn _upTreeIdCol;
        private DevExpress.XtraEditors.TextEdit _esTaskThreadCountEdit;
        private DevExpress.XtraEditors.LabelControl _esTaskThreadCountLabel;
        private DevExpress.XtraEditors.CheckEdit _esUseTransactionsCheck;
        private DevExpress.XtraEditors.SpinEdit _asQueryTimeoutEdit;
        private ServiceAuthorizationSettingsControl _fsAuthorizationSettings;
        private ServiceAuthorizationSettingsControl _esAuthorizationSettings;
        private ServiceAuthorizationSettingsControl _asAuthorizationSettings;
        private DevExpress.XtraEditors.CheckEdit _asSaveAttachmentsOnDiskCheckEdit;
        private DevExpress.XtraEditors.ButtonEdit _asAttachmentsFolderButtonEdit;
        private DevExpress.XtraWizard.WizardPage _wpAutoUpdate;
        private DevExpress.XtraEditors.CheckEdit _auInstallAccountCheck;
        private DevExpress.XtraEditors.ButtonEdit _auPackageEdit;
        private DevExpress.XtraEditors.CheckEdit _auAutoUpdateCheck;
        private DevExpress.XtraEditors.ButtonEdit _auInstallAccountUserEdit;
        private DevExpress.XtraEditors.CheckEdit _auInstallRequestCheck;
        private DevExpress.XtraEditors.CheckEdit _sjRefreshAccessCacheCheck;
        private DevExpress.XtraWizard.WizardPage _wpFileReferenceStorages;
        private DevExpress.XtraGrid.GridControl _frsGridControl;
        private DevExpress.XtraGrid.Views.Grid.GridView _frsGridView;
        private DevExpress.XtraGrid.Columns.GridColumn _frsFileReferenceStorageName;
        private DevExpress.XtraGrid.Columns.GridColumn _frsFileServerAddress;
        private DevExpress.XtraGrid.Columns.GridColumn _frsFileServerStorage;
        private DevExpress.XtraGrid.Columns.GridColumn _frsIsDefault;
        private DevExpress.XtraEditors.SimpleButton _frsRemoveFileReferenceStorageButton;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit _frsIsDefaultCheckEdit;
        private DevExpress.XtraEditors.Repository.RepositoryItemComboBox _frsFileServerStorageComboBox;
        private DevExpress.XtraEditors.ButtonEdit _dbPasswordEdit;
        private DevExpress.XtraEditors.ButtonEdit _asAdminPasswordEdit;
        private DevExpress.XtraEditors.ButtonEdit _asAdminPasswordConfirmEdit;
        private DevExpress.XtraEditors.ButtonEdit _auInstallAccountPasswordEdit;
        private System.Windows.Forms.TableLayoutPanel _dbLayoutPanel;
        private DevExpress.XtraEditors.CheckEdit _dbBackupDatabaseCheck;
        private DevExpress.XtraEditors.LabelControl _dbFolderLabel;
        private DevExpress.XtraEditors.ButtonEdit _dbDatabasePathEdit;
        private DevExpress.XtraEditors.LabelControl _dbForceRestoreSettingsLabel;
        private DevExpress.XtraEditors.CheckEdit _dbRefreshAccessCacheCheck;
        private DevExpress.XtraEditors.CheckEdit _dbRestoreSettingsCheck;
        private DevExpress.XtraEditors.CheckEdit _dbDropDatabaseCheck;
        private DevExpress.XtraEditors.CheckEdit _dbRestoreDatabaseCheck;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
        private DevExpress.XtraEditors.ComboBoxEdit _dsServerPortEdit;
        private DevExpress.XtraEditors.LabelControl _dsServerPortLabel;
        private System.Windows.Forms.TableLayoutPanel _dsTableLayout;
        private DevExpress.XtraEditors.ButtonEdit _dsPasswordEdit;
        private DevExpress.XtraEditors.TextEdit _dsUserEdit;
        private DevExpress.XtraEditors.RadioGroup _dsSqlLoginType;
        private DevExpress.XtraEditors.ComboBoxEdit _dbServerHomePathEdit;
        private DevExpress.XtraEditors.LabelControl _dbPostgreLabel;
        private DevExpress.XtraEditors.CheckEdit _dbUpdateSqlCheck;
        private DevExpress.XtraEditors.SpinEdit _asEnableHttpPortEdit;
        private DevExpress.XtraEditors.CheckEdit _wCachingFileServerCheck;
        private DevExpress.XtraWizard.WizardPage _wpCachingFileServer;
        private ServiceAuthorizationSettingsControl _cfsAuthorizationSettings;
        private DevExpress.XtraEditors.SpinEdit _cfsPortEdit;
        private DevExpress.XtraEditors.ComboBoxEdit _cfsStartModeSelect;
        private DevExpress.XtraEditors.CheckEdit _cfsDefaultPortCheck;
        private DevExpress.XtraEditors.CheckEdit _cfsEnableHttpCheck;
        private DevExpress.XtraEditors.TextEdit _cfsInstanceEdit;
        private DevExpress.XtraEditors.ButtonEdit _workingFolderBtnEdit;
        private DevExpress.XtraEditors.LabelControl _workingFolderLabel;
        private DevExpress.XtraEditors.CheckEdit _fsEnableFullTextSearchIndexing;
        private DevExpress.XtraGrid.Columns.GridColumn _fssgvEnableElasticIndex;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit _fssgvEnableElasticIndexCheckEdit;
        private DevExpress.XtraEditors.CheckEdit _asEnableFullTextSearching;
        private SelroLia.DOCs.ServerSetup.UI.FullTextSearchConnectionSettingsControl _fsFullTextSearchConnectionSettingsControl;
        private SelroLia.DOCs.ServerSetup.UI.FullTextSearchConnectionSettingsControl _asFullTextSearchConnectionSettingsControl;
        private DevExpress.XtraEditors.ComboBoxEdit _wPreviousInstancesCombo;
        private DevExpress.XtraEditors.LabelControl _wPreviousInstanceDescriptionLabel;
        private DevExpress.XtraEditors.LabelControl _wPreviousInstancesLabel;
        private DevExpress.XtraWizard.WizardPage _wpFileConversionServer;
        private DevExpress.XtraEditors.ButtonEdit _fcsUserPasswordEdit;
        private DevExpress.XtraEditors.TextEdit _fcsUserTextEdit;
        private DevExpress.XtraEditors.TextEdit _fcsServerTextEdit;
        private ServiceAuthorizationSettingsControl _fcsAuthorizationSettings;
        private DevExpress.XtraEditors.CheckEdit _wFileConversionServiceCheck;
        private DevExpress.XtraEditors.CheckEdit _asClearOldAttachmentsCheckEdit;
        private DevExpress.XtraEditors.DateEdit _asOldAttachmentsDateButtonEdit;
        private DevExpress.XtraEditors.ButtonEdit _cfsCachingStoragePathEdit;
        private DevExpress.XtraEditors.ComboBoxEdit _dbBackupFormatCombo;
        private DevExpress.XtraEditors.LabelControl _dbBackupFormatLabel;
        private DevExpress.XtraEditors.LabelControl _dbUpdateSqlLabel;
        private DevExpress.XtraEditors.CheckEdit _dbCompressionBackupCheck;
        private DevExpress.XtraEditors.ComboBoxEdit _dbCompressionBackupCombo;

        #endregion

        #region Utils

        /// <summary>
        /// Loads service settings from the registry path in _registryKey and does nothing when no
        /// key is set. A missing key or version value throws NullReferenceException, and a major
        /// version below 12 throws InvalidOperationException; both happen before any config is
        /// changed.
        /// </summary>
        void ReloadRegistrySettings()
        {
            if (string.IsNullOrEmpty(_registryKey)) return;

            // A path with neither hive prefix is opened under LocalMachine as it stands.
            var baseKey = Registry.LocalMachine;
            if (_registryKey.StartsWith(_hKeyLocalMachine))
            {
                // _registryKey itself is rewritten, so from here on it holds the path without its
                // hive prefix.
                _registryKey = _registryKey.Replace(_hKeyLocalMachine, string.Empty);
            }
            else if (_registryKey.StartsWith(_hKeyCurrentUser))
            {
                _registryKey = _registryKey.Replace(_hKeyCurrentUser, string.Empty);
                baseKey = Registry.CurrentUser;
            }

            using (var key = baseKey.OpenSubKey(_registryKey, false))
            {
                if (key == null)
                    throw new NullReferenceException("key");
                var v = key.GetValue(_setupProductVersionString);
                if (v == null)
                    throw new NullReferenceException("version");
                var version = new Version(v.ToString());
                if (version.Major < 12)
                    throw new InvalidOperationException(_versionBelow12);

                // Each service config reads its own values from the opened key before the pages
                // are initialized, so the pages show the registry values. LoadRegistrySettings
                // then reads further values from the same key.
                Settings.AppServerConfig.LoadFrom(key);
                Settings.FileServerConfig.LoadFrom(key);
                Settings.CachingFileServerConfig.LoadFrom(key);
                Settings.EventServerConfig.LoadFrom(key);
                Settings.FileConversionServiceConfig.LoadFrom(key);
                _pages.Initialize();

                LoadRegistrySettings(key);
                _initialized = true;
            }
        }

        /// <summary>
        /// Fills the pages from the current Settings object and marks the form initialized; used
        /// after a settings file has been loaded.
        /// </summary>
        void ReloadConfigSettings()
        {
            _pages.Initialize();
            LoadConfigSettings(Settings);
            _initialized = true;
        }
        #endregion

        #region Event handlers

        /// <summary>
        /// Runs the loading that needs the form to exist. First, update mode resolves and reads an
        /// earlier install's key. Then, when no settings file was given, a plain registry key or
        /// the machine's current configuration is used if nothing has loaded yet. Finally it sets
        /// the mail controls, skips ahead for a custom setup, and copies the storages.
        /// </summary>
        void OnLoad(object sender, EventArgs e)
        {

            if (!string.IsNullOrEmpty(_updateRegistryKey))
            {
                try
                {
                    var curVerStr = "18.0.3.0".Substring(0, 2);
                    var idx = ProductConfiguration.LocalMachineRegistryKey.IndexOf(curVerStr);
                    // If the path does not contain the fragment, it cannot be rebuilt; the catch
                    // below treats this the same as a missing install.
                    if (idx < 0)
                        throw new InvalidOperationException();
                    var registryKey = new StringBuilder(ProductConfiguration.LocalMachineRegistryKey);
                    // Replaces the fragment with the version passed in update mode. If the path
                    // contains "18" and the key passed in is "17", the "18" at idx becomes "17",
                    // which points at the earlier install's key.
                    registryKey.Remove(idx, curVerStr.Length).Insert(idx, _updateRegistryKey);
                    _updateRegistryKey = registryKey.ToString();
                    using (var key = Registry.LocalMachine.OpenSubKey(_updateRegistryKey, false))
                    {
                        if (key == null)
                            throw new NullReferenceException("key");
                        var v = key.GetValue(_setupProductVersionString);
                        if (v == null)
                            throw new NullReferenceException("version");
                        var version = new Version(v.ToString());
                        if (version.Major < 12)
                            throw new InvalidOperationException(_versionBelow12);
                        // The earlier install records in this subkey which update version was last
                        // applied to it.
                        const string updateSubKeyString = @"ServerSetup";
                        using (var subKey = key.OpenSubKey(updateSubKeyString))
                        {
                            v = subKey.GetValue(@"UpdateVersion");
                        }
                        // The old install is loaded only when no UpdateVersion is recorded or it
                        // differs from the current major version. When it already equals "18",
                        // nothing is loaded and _updateRegistryKey is cleared.
                        if (v == null || v.ToString()  != curVerStr)
                        {
                            Settings.AppServerConfig.LoadFrom(key);
                            Settings.FileServerConfig.LoadFrom(key);
                            Settings.CachingFileServerConfig.LoadFrom(key);
                            Settings.EventServerConfig.LoadFrom(key);
                            Settings.FileConversionServiceConfig.LoadFrom(key);
                            _pages.Initialize();

                            // Unlike ReloadRegistrySettings, this path also applies
                            // LoadConfigSettings after the registry values are read and before
                            // LoadRegistrySettings.
                            LoadConfigSettings(Settings);

                            LoadRegistrySettings(key);
                            _initialized = true;
                        }
                        else
                        {
                            _updateRegistryKey = null;
                        }
                    }
                }
                catch (Exception exception) when (exception is InvalidOperationException || exception is NullReferenceException)
                {
                    // Only the two exception types thrown by the checks above are caught.
                    // _finished is set before Close so that OnFormClosing lets the form close.
                    SetupLogger.NLog.Error(exception);
                    XtraMessageBox.Show(
                        this,
                        Resources.ServerForUpdateNotFound,
                        Text,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);

                    _finished = true;
                    Close();
                    return;
                }
            }

            // With a settings file the constructor has already loaded everything, so this whole
            // block is skipped.
            if (string.IsNullOrEmpty(SettingsFileName))
            {
                if (!_initialized && !string.IsNullOrEmpty(_registryKey))
                {
                    ReloadRegistrySettings();
                }
                if (!_initialized)
                {
                    // Fallback when neither update mode nor a registry key loaded anything: each
                    // config uses its parameterless Load, and LoadRegistrySettings is given null
                    // instead of a key.
                    Settings.AppServerConfig.Load();
                    Settings.FileServerConfig.Load();
                    Settings.CachingFileServerConfig.Load();
                    Settings.EventServerConfig.Load();
                    Settings.FileConversionServiceConfig.Load();
                    _pages.Initialize();

                    LoadRegistrySettings(null);
                    _initialized = true;
                }
            }

            SetAsMailControlsStatus();

            // A custom setup moves past the first page as soon as the form loads.
            if (CustomSetup)
                _wizardControl.SetNextPage();

            // Copies the file server storages as they were loaded, before the user edits them on
            // the wizard pages.
            OriginalFileStorages = Settings.FileServerConfig.Storages.Select(t => new SelroLia.DOCs.FileServerConfig.Storage(t)).ToArray();
        }

        /// <summary>
        /// Cancels every close, including one from the title bar, until _finished is true.
        /// </summary>
        void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            e.Cancel = !_finished;
        }

        /// <summary>
        /// The Finish button closes the form only once setup has finished; before that it is
        /// cancelled.
        /// </summary>
        private void _wizardControl_Finish(object sender, CancelEventArgs e)
        {
            e.Cancel = !_finished;
            if (_finished)
                Close();
        }

        /// <summary>
        /// Hands the checkbox change to the database page wrapper.
        /// </summary>
        private void _dbDropDatabaseCheck_CheckedChanged(object sender, EventArgs e)
        {
            _pages.Database.OnDropDatabaseCheckChanged();
        }

        /// <summary>
        /// Navigation is decided by the wrapper of the page being left, found through that page's
        /// Tag. Directions other than Forward and Backward leave the event arguments unchanged, so
        /// the change is allowed.
        /// </summary>
        private void _wizardControl_SelectedPageChanging(object sender, WizardPageChangingEventArgs e)
        {
            e.Cancel = false;

            var changingPage = (SetupWizardPage)e.PrevPage.Tag;

            switch (e.Direction)
            {
                case Direction.Forward:
                    NavigateForward(e, changingPage);
                    break;
                case Direction.Backward:
                    NavigateBackward(e, changingPage);
                    break;
            }
        }

        /// <summary>
        /// The current page first validates itself with AfterShow; if that fails, navigation is
        /// cancelled. The first later page whose Visible is true then runs BeforeShow and becomes
        /// the target if it succeeds. For example, from index 2 with page 3 hidden and page 4
        /// visible, Next goes to page 4.
        /// </summary>
        private void NavigateForward(WizardPageChangingEventArgs e, SetupWizardPage changingPage)
        {
            if (!changingPage.AfterShow())
            {
                e.Cancel = true;
                return;
            }

            for (int i = changingPage.Index + 1; i < _pages.Count; i++)
            {
                if (_pages[i].Visible)
                {
                    if (!_pages[i].BeforeShow())
                    {
                        e.Cancel = true;
                        break;
                    }

                    // Overrides the wizard's default target, so hidden pages are skipped. If no
                    // later page is visible, the default target is left in place.
                    e.Page = _pages[i].Page;
                    break;
                }
            }
        }

        /// <summary>
        /// Goes back to the nearest earlier page whose Visible is true, without running any page
        /// checks.
        /// </summary>
        private void NavigateBackward(WizardPageChangingEventArgs e, SetupWizardPage changingPage)
        {
            for (int i = changingPage.Index - 1; i >= 0; i--)
            {
                if (_pages[i].Visible)
                {
                    e.Page = _pages[i].Page;
                    break;
                }
            }

            // If no earlier page was visible, e.Page is still the wizard's default target; the
            // move is cancelled when that target's wrapper is hidden. A page whose Tag is not a
            // SetupWizardPage does not cancel the move.
            var nextPageObject = e.Page.Tag as SetupWizardPage;
            if (nextPageObject != null)
                e.Cancel = !nextPageObject.Visible;
        }
        #endregion
    }
}
