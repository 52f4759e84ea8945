/*
 * Two nested wizard pages of the server setup form: one collects the target database settings
 * (name or Oracle user, Oracle password, data folder, port, and the drop, backup, restore and
 * compression options for each platform), and the other collects the caching file server service
 * settings. Neither page keeps its own copy of these values: every property reads and writes a
 * control on the owning form. The database page depends on the platform chosen on the
 * DatabaseServer page. Its BeforeShow checks the connection parameters, probes for client tools,
 * retitles the labels and then runs each platform's visibility routine, running the selected
 * platform's routine last. The caching file server page loads its defaults in Initialize, checks
 * the port and the username in AfterShow, and in SaveSettings decides whether an existing Windows
 * service is kept, reinstalled or started.
 */
using System;
using System.IO;
using System.Windows.Forms;

using DevExpress.XtraEditors;
using DevExpress.XtraWizard;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Enums;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.ServerSetup.Actions;

using static SelroLia.DOCs.Common.DatabaseServerType;
using static SelroLia.DOCs.Common.Extensions.AdvancedEnumsExtensions;
using static SelroLia.DOCs.Common.Helpers.StringsDatabaseHelper;

namespace SelroLia.DOCs.ServerSetup
{
    public sealed partial class MainForm : XtraForm, IMainForm
    {
        /// <summary>
        /// Класс, реализующий страницу мастера настроек, отвечающую за сервер БД.
        /// </summary>
        #region class DatabasePage
        private partial class DatabasePage : SetupWizardPage
        {
            // The names this page gives the three platforms.
            private const DatabaseServerType MSSQL = DatabaseServerType.SqlServer, PostgreSQL = DatabaseServerType.PostgreSql, Oracle = DatabaseServerType.Oracle;

            private const string _cryptoKey = "CRYPTO_KEY_PLACEHOLDER";
            public  bool GatherStatistics { get; set; } = true;

            /// <summary>
            /// Maps each platform to the routine that sets the page's controls for it. BeforeShow
            /// calls every entry and passes the current platform rather than the entry's key, so a
            /// routine whose key differs from that platform switches its own platform's controls
            /// off.
            /// </summary>
            private readonly System.Collections.Generic.Dictionary<DatabaseServerType, Action<DatabaseServerType>> _controlsVisibilityFns = new System.Collections.Generic.Dictionary<DatabaseServerType, Action<DatabaseServerType>>();

            public DatabasePage(MainForm owner) : base(owner)
            {
                // These three entries must cover every platform that BeforeShow lets through its
                // switch, because the indexer near the end of BeforeShow throws for a platform
                // that has no entry.
                _controlsVisibilityFns.Add(MSSQL, Show_MSSQL_Controls);
                _controlsVisibilityFns.Add(PostgreSQL, Show_Postgre_Controls);
                _controlsVisibilityFns.Add(Oracle, Show_Oracle_Controls);
            }

            public override BaseWizardPage Page
            {
                get { return _mainForm._wpDatabase; }
            }

            public override PageType Type
            {
                get { return PageType.Database; }
            }

            #region Initialize
            public override void Initialize()
            {
                // The database name and port come from ServerConfig. The data folder is rebuilt on
                // every call under the machine-wide application data folder, for example
                // C:\ProgramData\<ProductKey>\Database on a typical Windows install.
                Database = ServerConfig.Database;
                DatabasePort = ServerConfig.DatabasePort;
                DatabasePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ProductConfiguration.ProductKey, "Database");

                // The folder editor and the drop checkbox can only be edited when the Welcome page
                // asks to set up the database. The flag is read only here, so a later change on
                // the Welcome page has no effect until Initialize runs again.
                _mainForm._dbDatabasePathEdit.Enabled = Pages.Welcome.SetupDatabase;
                _mainForm._dbDropDatabaseCheck.Enabled = Pages.Welcome.SetupDatabase;
            }
            #endregion

            #region User/Password
            public string User 
            {
                get
                {
                    // On MSSQL and PostgreSQL the login comes from the DatabaseServer page. On
                    // Oracle the text in the database box is itself the schema user, so that text
                    // is returned. Any other platform throws.
                    switch (Pages.DatabaseServer.Platform)
                    {
                        case MSSQL:
                        case PostgreSQL:
                        {
                            return Pages.DatabaseServer.User;
                        }
                        case Oracle:
                        {
                            return Database;
                        }
                        default:
                            throw new NotSupportedException(Pages.DatabaseServer.Platform.ToString());
                    }
                }
            }

            public string Password
            {
                get
                {
                    // Follows the same split as User: on Oracle the password comes from this
                    // page's own password box, which only the Oracle layout shows.
                    switch (Pages.DatabaseServer.Platform)
                    {
                        case MSSQL:
                        case PostgreSQL:
                        {
                            return Pages.DatabaseServer.Password;
                        }
                        case Oracle:
                        {
                            return OracleUserPassword;
                        }
                        default:
                            throw new NotSupportedException(Pages.DatabaseServer.Platform.ToString());
                    }
                }
            }
            #endregion

            #region Database
            public string Database
            {
                get { return _mainForm._dbDatabaseSelect.Text; }
                // The setter is private, so inside this class only Initialize writes the name; the
                // user can still change it through the control.
                private set { _mainForm._dbDatabaseSelect.Text = value; }
            }

            #region OracleUserPassword
            public string OracleUserPassword
            {
                get { return _mainForm._dbPasswordEdit.Text; }
                set { _mainForm._dbPasswordEdit.Text = value; }
            }
            #endregion
            #endregion

            #region DatabasePath
            public string DatabasePath
            {
                get { return _mainForm._dbDatabasePathEdit.Text; }
                set { _mainForm._dbDatabasePathEdit.Text = value; }
            }

            #endregion

            #region DatabasePort
            public int DatabasePort
            {
                // The getter parses the text of the port editor and passes 1433 to
                // ValuesHelper.Convert as the fallback value.
                get { return ValuesHelper.Convert(_mainForm._dsServerPortEdit.Text, 1433); }
                set
                {
                    // The setter does not change the text. It moves the value to the top of the
                    // drop-down list: any existing equal item is removed and the value is inserted
                    // at index 0, so assigning the same port twice leaves one entry.
                    _mainForm._dsServerPortEdit.Properties.Items.Remove(value);
                    _mainForm._dsServerPortEdit.Properties.Items.Insert(0, value);
                }
            }
            #endregion

            #region DropDatabase
            public bool DropDatabase
            {
                get
                {
                    return DropDatabaseCheck.Checked;
                }
                set
                {
                    DropDatabaseCheck.Checked = value;
                }
            }
            #endregion

            #region RestoreSettings
            public bool RestoreSettings
            {
                get
                {
                    return RestoreSettingsCheck.Checked;
                }
                set
                {
                    RestoreSettingsCheck.Checked = value;
                }
            }
            #endregion

            #region BackupDatabase
            public bool BackupDatabase
            {
                get
                {
                    return BackupDatabaseCheck.Checked;
                }
                set
                {
                    BackupDatabaseCheck.Checked = value;
                }
            }

            public string BackupDatabaseFormat
            {
                get
                {
                    // The null-conditional chain produces a nullable platform, so before the pages
                    // exist the comparison is false and the getter returns an empty string.
                    if (Pages?.DatabaseServer?.Platform == PostgreSQL)
                    {
                        if (_mainForm._dbBackupFormatCombo.SelectedIndex < 0)
                        {
                            return string.Empty;
                        }

                        // The combo index is used as an index into Enum.GetValues, which is sorted
                        // by underlying value, so the combo items must be listed in that same
                        // order. The enum member name is returned, not the description shown in
                        // the combo.
                        return Enum.GetValues(typeof(PostgreSqlBackupType)).GetValue(_mainForm._dbBackupFormatCombo.SelectedIndex).ToString();
                    }

                    return string.Empty;
                }
                set
                {
                    // Only applies on PostgreSQL; on other platforms the assigned value is
                    // ignored. A name that matches no member, including an empty string, leaves
                    // the index at -1 and clears the selection.
                    if (Pages?.DatabaseServer?.Platform == PostgreSQL)
                    {
                        int index = -1;

                        var enumValues = Enum.GetValues(typeof(PostgreSqlBackupType));
                        for (int i = 0; i < enumValues.Length; i++)
                        {
                            if (value == ((PostgreSqlBackupType)enumValues.GetValue(i)).ToString())
                            {
                                index = i;
                                break;
                            }
                        }

                        _mainForm._dbBackupFormatCombo.SelectedIndex = index;
                    }
                }
            }
            #endregion

            #region BackupCompression
            public bool BackupCompression
            {
                get
                {
                    return _mainForm._dbCompressionBackupCheck.Checked;
                }
                set
                {
                    _mainForm._dbCompressionBackupCheck.Checked = value;
                }
            }

            public string BackupCompressionOption
            {
                get
                {
                    // On MSSQL this always returns MS_XPRESS, whatever the combo shows; whether to
                    // compress at all is read separately through BackupCompression. On Oracle the
                    // name is looked up from the combo index in the same way as the PostgreSQL
                    // backup format. PostgreSQL and a null platform give an empty string.
                    switch (Pages?.DatabaseServer?.Platform)
                    {
                        case MSSQL:
                            return SqlServerBackupCompressionType.MS_XPRESS.EnumToString();
                        case Oracle:
                        {
                            if (_mainForm._dbCompressionBackupCombo.SelectedIndex < 0)
                            {
                                return string.Empty;
                            }

                            return Enum.GetValues(typeof(OracleBackupCompressionType)).GetValue(_mainForm._dbCompressionBackupCombo.SelectedIndex).ToString();
                        }
                        default:
                            return string.Empty;
                    }
                }
                set
                {
                    // Mirrors the BackupDatabaseFormat setter for the Oracle compression combo:
                    // only an exact member-name match selects an item, and anything else clears
                    // the selection.
                    if (Pages?.DatabaseServer?.Platform == Oracle)
                    {
                        int index = -1;

                        var enumValues = Enum.GetValues(typeof(OracleBackupCompressionType));
                        for (int i = 0; i < enumValues.Length; i++)
                        {
                            if (value == ((OracleBackupCompressionType)enumValues.GetValue(i)).ToString())
                            {
                                index = i;
                                break;
                            }
                        }

                        _mainForm._dbCompressionBackupCombo.SelectedIndex = index;
                    }
                }
            }
            #endregion
            private bool ClientToolsPresent()
            {
                // Decides whether a backup can be taken automatically. MSSQL always counts as
                // ready. PostgreSQL rebuilds the database info without further options and needs
                // both pg_dump and psql. Oracle counts as ready as soon as a server home path is
                // selected.
                switch (Pages.DatabaseServer.Platform)
                {
                    case MSSQL:
                        // Наличие клиентских утилит рассматриваем как дефолтное,
                        // к тому же они все равно не нужны для резервного копирования в ручном режиме.
                        return true;
                    case PostgreSQL:
                        _mainForm._pages.DatabaseServer.CreateDatabaseInfo(false);
                        PostgreSqlDatabaseInfo postgreSqlDatabaseInfo = Pages.DatabaseServer.DatabaseInfo as PostgreSqlDatabaseInfo;
                        return postgreSqlDatabaseInfo.IsPgDumpExists() &&
                               postgreSqlDatabaseInfo.IsPsqlExists();
                    case Oracle:
                        return _mainForm._dbServerHomePathEdit.SelectedItem != null;
                    default:
                        throw new NotSupportedException($"Platform = {Pages.DatabaseServer.Platform}");
                }
            }

            public bool AllowSkipBackup { get; set; }

            public bool RestoreDatabase
            {
                get { return RestoreDatabaseCheck.Checked; }
                set { RestoreDatabaseCheck.Checked = value; }
            }

            public bool RefreshAccessCache
            {
                get { return RefreshAccessCacheCheck.Checked; }
                set { RefreshAccessCacheCheck.Checked = value; }
            }

            public override bool Visible
            {
                // Hidden in custom setup; otherwise shown when either the database or the
                // application server is being set up.
                get
                {
                    return !_mainForm.CustomSetup
                        && (Pages.Welcome.SetupDatabase
                        || Pages.Welcome.SetupApplicationServer);
                }
            }

            public bool ForceRestoreSettings { get; protected set; }

            /// <summary>
            /// True only when the DatabaseServer page has built its database info and that info
            /// reports that the database exists.
            /// </summary>
            public bool SelectedDatabaseExists => Pages.DatabaseServer.DatabaseInfo != null && Pages.DatabaseServer.DatabaseInfo.Exists;

            private void ForceRefreshAccessCacheCheck()
            {
                // Привести БД в актуальное состояние при устновке сервера приложений нужно в любом случае
                _mainForm._dbRefreshAccessCacheCheck.Checked = true;
                // All three visibility routines call this method, so after BeforeShow the refresh
                // box is always ticked and hidden, and the user cannot untick it.
                _mainForm._dbRefreshAccessCacheCheck.Visible = false;
            }

            /// <summary>
            /// With platform equal to MSSQL this shows the folder editor and the compression
            /// checkbox and hides the password box and both combos; with any other platform it
            /// flips each of those settings. The MaxLength line below runs whatever the platform,
            /// so the routine that runs last decides the length limit.
            /// </summary>
            private void Show_MSSQL_Controls(DatabaseServerType platform)
            {
                var isMsSql = platform == MSSQL;

                // Ограничение по длине имени БД для MS SQL отключили, т.к. при его вычислении может учитываться название хоста, на котором расположена БД.
                // Сделать это возможно только при установке, а при обновлении не на той машине не является возможным (по крайней мере надежным способом).
                _mainForm._dbDatabaseSelect.Properties.MaxLength = 0;

                _mainForm._dbPasswordLabel.Visible = !isMsSql;
                _mainForm._dbPasswordEdit.Visible = !isMsSql;

                _mainForm._dbFolderLabel.Visible = isMsSql;
                _mainForm._dbDatabasePathEdit.Visible = isMsSql;
                // The folder browse button only works when the DatabaseServer page has built its
                // database info and the platform is MSSQL.
                _mainForm._dbDatabasePathEdit.Properties.Buttons[0].Enabled = Pages.DatabaseServer.DatabaseInfo != null && isMsSql;

                _mainForm._dbCompressionBackupCheck.Visible = isMsSql;
                _mainForm._dbCompressionBackupCombo.Visible = !isMsSql;

                _mainForm._dbBackupFormatLabel.Visible = !isMsSql;
                _mainForm._dbBackupFormatCombo.Visible = !isMsSql;

                ForceRefreshAccessCacheCheck();
            }

            private void Show_Oracle_Controls(DatabaseServerType platform)
            {
                bool isOracle = platform == Oracle;

                // Unlike the other two routines, this one limits the name box to
                // TableNameMaxLength characters; this only lasts if the Oracle routine runs last.
                _mainForm._dbDatabaseSelect.Properties.MaxLength = TableNameMaxLength;

                _mainForm._dbPasswordLabel.Visible = isOracle;
                _mainForm._dbPasswordEdit.Visible = isOracle;
                
                _mainForm._dbFolderLabel.Visible = !isOracle;
                _mainForm._dbDatabasePathEdit.Visible = !isOracle;

                _mainForm._dbCompressionBackupCheck.Visible = isOracle;

                // The combo is refilled with the descriptions of all OracleBackupCompressionType
                // values. The selected index is saved beforehand and restored afterwards so the
                // user's choice survives the refill; this works only while the number of values
                // stays the same.
                var selectedIndex = _mainForm._dbCompressionBackupCombo.SelectedIndex;

                var values = EnumHelper<OracleBackupCompressionType>.AllValues;
                _mainForm._dbCompressionBackupCombo.Properties.Items.Clear();
                foreach (OracleBackupCompressionType value in values)
                {
                    _mainForm._dbCompressionBackupCombo.Properties.Items.Add(value.ToDescription());
                }

                _mainForm._dbCompressionBackupCombo.SelectedIndex = selectedIndex;
                _mainForm._dbCompressionBackupCombo.Visible = isOracle;

                _mainForm._dbBackupFormatLabel.Visible = !isOracle;
                _mainForm._dbBackupFormatCombo.Visible = !isOracle;

                ForceRefreshAccessCacheCheck();
            }
            private void Show_Postgre_Controls(DatabaseServerType platform)
            {
                // Does the same as the Oracle routine but for the PostgreSQL backup format combo,
                // which is refilled with enum descriptions while the selected index is kept. Both
                // compression controls are hidden on PostgreSQL.
                bool isPostgre = platform == PostgreSQL;

                // Ограничение не требуется, т.к. у PostgreSQL убрана правка (которая нужна была для Oracle), которая ограничивала название БД по 30ти символам
                _mainForm._dbDatabaseSelect.Properties.MaxLength = 0;

                _mainForm._dbPasswordLabel.Visible = !isPostgre;
                _mainForm._dbPasswordEdit.Visible = !isPostgre;

                _mainForm._dbFolderLabel.Visible = isPostgre;
                _mainForm._dbDatabasePathEdit.Visible = isPostgre;
                _mainForm._dbDatabasePathEdit.Properties.Buttons[0].Enabled = Pages.DatabaseServer.DatabaseInfo != null && isPostgre;

                _mainForm._dbCompressionBackupCheck.Visible = !isPostgre;
                _mainForm._dbCompressionBackupCombo.Visible = !isPostgre;

                var selectedIndexBackup = _mainForm._dbBackupFormatCombo.SelectedIndex;

                var valuesBackup = EnumHelper<PostgreSqlBackupType>.AllValues;
                _mainForm._dbBackupFormatCombo.Properties.Items.Clear();
                foreach (PostgreSqlBackupType value in valuesBackup)
                {
                    _mainForm._dbBackupFormatCombo.Properties.Items.Add(value.ToDescription());
                }

                _mainForm._dbBackupFormatCombo.SelectedIndex = selectedIndexBackup;
                _mainForm._dbBackupFormatCombo.Visible = isPostgre;
                _mainForm._dbBackupFormatLabel.Visible = isPostgre;

                ForceRefreshAccessCacheCheck();
            }
            public override bool BeforeShow()
            {
                // Blocks the page when the DatabaseServer page reports an error for its connection
                // parameters.
                if (_mainForm.CheckErrorMessageNotEmpty(_mainForm._pages.DatabaseServer.GetDatabaseInfoParametersErrorMessage(), true))
                {
                    return false;
                }

                // Once AllowSkipBackup is true, the tools probe and its warning are skipped on
                // later visits, so the warning is shown at most once while the flag stays set.
                if (!AllowSkipBackup)
                {
                    AllowSkipBackup = !ClientToolsPresent();

                    if (AllowSkipBackup)
                    {
                        string caption = string.Format(Properties.Resources.DatabaseToolsNotPresentCaption, Pages.DatabaseServer.Platform);
                        string backupDatabaseCheckCaption = _mainForm._dbBackupDatabaseCheck.Properties.Caption;
                        // The resource text holds literal backslash-r-backslash-n sequences, which
                        // are turned into real line breaks here. The caption of the backup
                        // checkbox is inserted into the text.
                        string message = string.Format(Properties.Resources.DatabaseToolsNotPresent, backupDatabaseCheckCaption).Replace("\\r\\n", Environment.NewLine);
                        XtraMessageBox.Show(_mainForm, message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }

                OnDatabaseNameChanged(false, false);

                switch (Pages.DatabaseServer.Platform)
                {
                    case MSSQL:
                    case PostgreSQL:
                    {
                        // MSSQL and PostgreSQL use database wording, while Oracle relabels the
                        // same controls for a user, because on Oracle the name box holds the
                        // schema user.
                        Page.Text = string.Format(Properties.Resources.DOCsDatabase, ProductConfiguration.GetSetupPlatformName());
                        _mainForm._dbDatabaseLabel.Text = Properties.Resources.DatabaseLabel;
                        _mainForm._dbDropDatabaseCheck.Text = Properties.Resources.DropDatabaseCheck;
                    }
                    break;
                    case Oracle:
                    {
                        Page.Text = string.Format(Properties.Resources.DOCsOracleUser, ProductConfiguration.GetSetupPlatformName());
                        _mainForm._dbDatabaseLabel.Text = Properties.Resources.UserLabel;
                        _mainForm._dbDropDatabaseCheck.Text = Properties.Resources.DropUserCheck;
                    }
                    break;
                    default:
                        throw new NotSupportedException(Pages.DatabaseServer.Platform.ToString());
                }

                _mainForm._dbCompressionBackupCheck.Text = Properties.Resources.CompressionBackupCheck;
                _mainForm._dbBackupFormatLabel.Text = Properties.Resources.BackupFormatLabel;

                // The routines of the platforms not selected run first, each with the real
                // platform, so each one hides its own controls. For example, with Oracle selected,
                // the MSSQL routine shows the password box and hides the folder editor, and the
                // PostgreSQL routine shows both compression controls and hides the backup format.
                foreach (var fn in _controlsVisibilityFns)
                {
                    if (fn.Key != Pages.DatabaseServer.Platform)
                    {
                        fn.Value(Pages.DatabaseServer.Platform);
                    }
                }

                // The selected platform's routine runs explicitly last, so its visibility,
                // MaxLength and browse-button settings win no matter in which order the dictionary
                // was enumerated.
                _controlsVisibilityFns[Pages.DatabaseServer.Platform](Pages.DatabaseServer.Platform);
                return base.BeforeShow();
            }
        }
        #endregion

        /// <summary>
        /// Класс, реализующий страницу мастера настроек, отвечающую за кэширующий файловый сервер.
        /// </summary>
        #region class CachingFileServerPage
        private partial class CachingFileServerPage : SetupWizardPage
        {
            public string Instance
            {
                get { return _mainForm._cfsInstanceEdit.Text; }
                set { _mainForm._cfsInstanceEdit.Text = value; }
            }

            public bool HttpEnabled
            {
                get { return _mainForm._cfsEnableHttpCheck.Checked; }
                set { _mainForm._cfsEnableHttpCheck.Checked = value; }
            }

            public int Port
            {
                // The editor's Value is cast to int; the setter assigns the int back to it.
                get { return (int)_mainForm._cfsPortEdit.Value; }
                set { _mainForm._cfsPortEdit.Value = value; }
            }

            public bool DefaultPort
            {
                get { return _mainForm._cfsDefaultPortCheck.Checked; }
                set { _mainForm._cfsDefaultPortCheck.Checked = value; }
            }

            public string CachingStoragePath
            {
                get { return _mainForm._cfsCachingStoragePathEdit.Text; }
                set { _mainForm._cfsCachingStoragePathEdit.Text = value; }
            }

            public ServiceStartMode StartMode
            {
                // The conversion between the combo index and ServiceStartMode is done by
                // GetStartMode and GetSelectedIndex.
                get { return GetStartMode(_mainForm._cfsStartModeSelect.SelectedIndex); }
                set { _mainForm._cfsStartModeSelect.SelectedIndex = GetSelectedIndex(value); }
            }

            public override BaseWizardPage Page
            {
                get { return _mainForm._wpCachingFileServer; }
            }

            public override PageType Type
            {
                get { return PageType.CachingFileServer; }
            }

            public override void Initialize()
            {
                // The instance name is read from the static
                // CachingFileServerConfiguration.InstanceName, while the other values come from
                // the CachingFileServerConfig property.
                Instance = SelroLia.DOCs.CachingFileServerConfig.CachingFileServerConfiguration.InstanceName;
                Port = CachingFileServerConfig.Port;
                StartMode = CachingFileServerConfig.StartMode;
                HttpEnabled = CachingFileServerConfig.HttpEnabled;
                // The default-port box is ticked only when the configured port is exactly 21323;
                // any other value leaves it clear.
                DefaultPort = CachingFileServerConfig.Port == 21323;
                CachingStoragePath = CachingFileServerConfig.CachingStorage.Path;

                _mainForm._cfsAuthorizationSettings.SetSettings(CachingFileServerConfig.AuthorizationSettings);
            }

            public override void LoadSettings(SetupConfiguration settings)
            {

            }

            public override void SaveSettings(SetupConfiguration settings)
            {
                SetupLogger.NLog.Info(" * Сохранение настроек кэширующего сервера файлов");
                // Starts by assuming a fresh install: install when the caching file server switch
                // is on, start only when services should also be started, and never uninstall. The
                // block below changes these flags only if the service already exists.
                bool cachingFileServerFound = settings.Switches.SetupCachingFileServer;
                settings.CachingFileServerConfig.StartServer = settings.Switches.StartServices && cachingFileServerFound;
                settings.CachingFileServerConfig.InstallServer = cachingFileServerFound;
                settings.CachingFileServerConfig.UninstallServer = false;

                // GetService reports lookup errors through the callback, which logs them. When it
                // returns null, the fresh-install flags set above stay as they are.
                ServiceDispatcher serviceDispatcher = WinServicesHelper.GetService(
                    SelroLia.DOCs.CachingFileServerConfig.CachingFileServerConfiguration.ServiceName,
                    (ex) => { SetupLogger.NLog.Error(ex); });

                if (serviceDispatcher != null)
                {
                    serviceDispatcher.TraceLogger = (text) => SetupLogger.NLog.Trace(text);

                    SetupLogger.NLog.Info("  - Сервис '" + SelroLia.DOCs.CachingFileServerConfig.CachingFileServerConfiguration.ServiceName + "' найден");
                    SetupLogger.NLog.Info("  - настройка кэширующего сервиса файлов:     " + settings.Switches.SetupCachingFileServer.AsReadable());
                    SetupLogger.NLog.Info("  - текущее имя сервиса:          '" + Instance + "'");
                    SetupLogger.NLog.Info($"  - текущий режим запуска:        {StartMode}");
                    SetupLogger.NLog.Info("  - предыдущее имя сервиса:       '" + SelroLia.DOCs.CachingFileServerConfig.CachingFileServerConfiguration.InstanceName + "'");
                    // The previous start mode is read from settings here, before the page values
                    // are copied into settings at the end of this method. The comparison below
                    // depends on that order.
                    SetupLogger.NLog.Info($"  - предыдущий режим запуска:     {settings.CachingFileServerConfig.StartMode}");

                    // The existing service is reinstalled if the caching file server is turned off, or the
                    // instance name, start mode, service version or authorization settings have
                    // changed.
                    settings.CachingFileServerConfig.UninstallServer = 
                        !settings.Switches.SetupCachingFileServer
                        || SelroLia.DOCs.CachingFileServerConfig.CachingFileServerConfiguration.InstanceName != Instance 
                        || settings.CachingFileServerConfig.StartMode != StartMode
                        || !serviceDispatcher.IsCurrentVersion()
                        || _mainForm._cfsAuthorizationSettings.IsModified(settings.CachingFileServerConfig.AuthorizationSettings);
                    // An existing service that does not need reinstalling is kept as it is:
                    // installing is cancelled unless the form is in editor-only mode, and it is
                    // always started, even when the StartServices switch is off. For example, if
                    // the service is found with the same name, the same mode, the current version
                    // and unchanged authorization, the result is uninstall false, install false
                    // and start true. If the switch is off, the result is uninstall true, install
                    // false and start false.
                    if (!settings.CachingFileServerConfig.UninstallServer)
                    {
                        if (!_mainForm.EditorModeOnly)
                        {
                            settings.CachingFileServerConfig.InstallServer = false;
                        }
                        settings.CachingFileServerConfig.StartServer = true;
                    }
                }

                SetupLogger.NLog.Info("  - установка сервиса:            " + settings.CachingFileServerConfig.InstallServer.AsReadable());
                SetupLogger.NLog.Info("  - удаление сервиса:             " + settings.CachingFileServerConfig.UninstallServer.AsReadable());
                SetupLogger.NLog.Info("  - запуск сервиса:               " + settings.CachingFileServerConfig.StartServer.AsReadable());

                // The page values are copied into settings only after the install, uninstall and
                // start decision has been made from the previous values.
                settings.CachingFileServerConfig.Port = Port;
                settings.CachingFileServerConfig.StartMode = StartMode;
                settings.CachingFileServerConfig.HttpEnabled = HttpEnabled;
                settings.CachingFileServerConfig.CachingStorage.Path = CachingStoragePath;
                _mainForm._cfsAuthorizationSettings.FillSettings(settings.CachingFileServerConfig.AuthorizationSettings);
            }

            public override bool Visible
            {
                get
                {
                    // Hidden in custom setup; otherwise shown only when the Welcome page asks to
                    // set up the caching file server.
                    return !_mainForm.CustomSetup
                        && Pages.Welcome.SetupCachingFileServer;
                }
            }

            public override bool AfterShow()
            {
                // The checks run in this order: port range, port in use, then username. Returning
                // false keeps the user on the page, and the first check that fails shows its own
                // warning.
                if (!PortNumberValidator.CheckPortInRangeOfPossibleValues(Port))
                {
                    string message = string.Format(Properties.Resources.PortOutOfRange, PortNumberValidator.MinPortNumber, PortNumberValidator.MaxPortNumber);
                    XtraMessageBox.Show(_mainForm, message, _mainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }

                // The port is only checked for being in use when the services will be started. A
                // busy port is still accepted when ApplicationPorts.PortBusyItself reports it as
                // held by this product's caching file server with this instance name.
                bool shouldVerifyPort = Pages.Welcome.StartServices;
                if (shouldVerifyPort)
                {
                    bool portBusyByAnotherApplication = ApplicationPorts.PortBusy(Port) && !ApplicationPorts.PortBusyItself(ProductConfiguration.GetDefaultProductName(), Instance, Port, Model.InstanceFinder.ServerConfigurationTypes.CachingFileServer);
                    if (portBusyByAnotherApplication)
                    {
                        string message = string.Format(Properties.Resources.SelectedPortBusy, Port);
                        XtraMessageBox.Show(_mainForm, message, _mainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return false;
                    }
                }

                return _mainForm._cfsAuthorizationSettings.ValidateUsername();
            }

            public override bool BeforeShow()
            {
                // The HTTP checkbox is locked while the application server is also being set up.
                _mainForm._cfsEnableHttpCheck.Enabled = !Pages.Welcome.SetupApplicationServer;
                return base.BeforeShow();
            }
        }
        #endregion
    }
}
