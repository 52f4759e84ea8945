/*
 * Backs a dialog that collects full backup settings: the target file, the backup format and
 * compression, remote credentials and paths, and the Oracle home folder. The caller must call
 * CustomInitialize before the window's Loaded command runs, or LoadedCommandImpl throws.
 * Validation goes through the IDataErrorInfo indexer, stays silent until ContentRendered fires,
 * and then checks only the properties whose rules apply to the flags set in CustomInitialize. OK
 * walks _propertyNames in order and keeps the window open on the first invalid one. Otherwise it
 * clears IsCanceled and closes the window that was passed as the command parameter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Windows;
using DevExpress.Mvvm;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.InstanceFinder.Wpf.Framework;
using SelroLia.DOCs.Model.InstanceFinder;
using SelroLia.DOCs.UI.Utils.Dialogs;
using DelegateCommand = SelroLia.DOCs.InstanceFinder.Wpf.Framework.DelegateCommand;

namespace SelroLia.DOCs.InstanceFinder.Wpf.ViewModel
{
    public class FullBackupSettingsViewModel : ViewModelBase, IDataErrorInfo
    {
        public FullBackupSettingsViewModel()
        {
            Initialize();
        }

        /// <summary>
        /// Returns null when the property is valid, or the error text for the view to show.
        /// GetInvalidPropertyName also reads errors through this indexer.
        /// </summary>
        public string this[string propertyName]
        {
            get { return GetPropertyError(propertyName); }
        }

        // Сервис в корневой View модели не предназначени для динамического изменения и удобно используется напрямую.
        public ISaveFileDialogService SaveFileDialogService
        {
            // The service is looked up again on each access. GetFullBackupFileNameCommandImpl
            // casts it to the concrete DevExpress SaveFileDialogService, so the registered service
            // must be of that type.
            get { return ServiceContainer.GetService<ISaveFileDialogService>(ServiceSearchMode.PreferParents); }
        }

        // Имена всех свойств, значения которых нужно проверять.
        readonly string[] _propertyNames =
        {
            "FullBackupFileName",
            "Login",
            "Password",
            "RemotePhysicalPath",
            "NetworkPath",
            "OracleHome"
        };

        /// <summary>
        /// Предотвращает срабатывание событий инициализации View модели до того, как произойдёт пользовательская инициализация.
        /// </summary>
        bool _customInitialized;

        /// <summary>
        /// Включает отображение ошибок валидации свойств.
        /// </summary>
        bool _validationEnabled;

        #region Properties

        /// <summary>
        /// The format values and their labels are parallel arrays per server type: index i in both
        /// comes from the same enum value, because FillBackupFormats builds both from one AllValues
        /// sequence.
        /// </summary>
        static Dictionary<DatabaseServerType, string[]> _databaseBackupFormats = new Dictionary<DatabaseServerType, string[]>();
        /// <summary>
        /// Labels are shown to the user through DatabaseBackupFormats. DatabaseBackupFormat maps
        /// the selected index back to the value string in _databaseBackupFormats.
        /// </summary>
        static Dictionary<DatabaseServerType, string[]> _databaseBackupFormatsLabels = new Dictionary<DatabaseServerType, string[]>();

        /// <summary>
        /// Only these three server types get entries. For any other DatabaseServerType,
        /// DatabaseBackupFormats and DatabaseBackupFormat throw KeyNotFoundException from the
        /// dictionary lookup.
        /// </summary>
        static FullBackupSettingsViewModel()
        {
            FillBackupFormats<SqlServerBackupCompressionType>(DatabaseServerType.SqlServer);
            FillBackupFormats<OracleBackupCompressionType>(DatabaseServerType.Oracle);
            FillBackupFormats<PostgreSqlBackupType>(DatabaseServerType.PostgreSql);
        }

        static void FillBackupFormats<T>(DatabaseServerType databaseServerType)
            where T : struct, Enum
        {
            // Each dictionary is paired by index with the function in the functions array below. i
            // = 0 fills the value strings through EnumToString, and i = 1 fills the labels through
            // ToDescription.
            Dictionary<DatabaseServerType, string[]>[] dictionaries = new Dictionary<DatabaseServerType, string[]>[]
            {
                _databaseBackupFormats,
                _databaseBackupFormatsLabels
            };

            Func<T, string>[] functions = new Func<T, string>[]
            {
                x => x.EnumToString(),
                x => x.ToDescription()
            };

            for (int i = 0; i < dictionaries.Length; i++ )
            {
                // The lambda captures the loop variable i, so ToArray is needed to evaluate the
                // sequence during this pass. A deferred sequence would read i after the loop, when
                // it equals 2 and is out of range. Adding the same server type twice would make
                // Dictionary.Add throw.
                dictionaries[i].Add(databaseServerType, Common.Extensions.AdvancedEnumsExtensions.EnumHelper<T>.AllValues.Select(x => functions[i](x)).ToArray());
            }
        }

        /// <summary>
        /// Признак того, что пользователь завершил окно кнопкой "Отмена", "крестиком" и т.п.
        /// </summary>
        public bool IsCanceled { get; private set; } = true;
        /// <summary>
        /// Set only by CustomInitialize. Before that call it holds the enum default, which the
        /// format lookups then use.
        /// </summary>
        DatabaseServerType _databaseServerType;
        string _serverName;
        /// <summary>
        /// The file name and directory captured from the initial path serve as fallbacks for the
        /// save dialog when the current FullBackupFileName is unusable.
        /// </summary>
        string _fullBackupInitialFileName;
        string _fullBackupInitialDirectory;

        public string[] DatabaseBackupFormats
        {
            // Read after CustomInitialize so the lookup uses the real server type.
            get => _databaseBackupFormatsLabels[_databaseServerType];
        }

        bool _isOracle;

        public string WindowTitle
        {
            get;
            set;
        }

        string _fullBackupFileName;
        public string FullBackupFileName
        {
            get { return _fullBackupFileName; }
            set
            {
                SetValue(ref _fullBackupFileName, value);
            }
        }

        /// <summary>
        /// A plain auto-property with no change notification. CustomInitialize resets it to 0, the
        /// first enum value.
        /// </summary>
        public int DatabaseBackupFormatIndex
        {
            get;
            set;
        }

        public string DatabaseBackupFormat
        {
            // Example: with index 1, this returns the EnumToString text of the second enum value
            // for the current server type. An index outside the array throws
            // IndexOutOfRangeException.
            get { return _databaseBackupFormats[_databaseServerType][DatabaseBackupFormatIndex]; }
        }

        public bool DatabaseBackupCompressionIsAvailable
        {
            get;
            set;
        }

        public bool MakeDatabaseBackupCompression
        {
            get;
            set;
        }

        string _login;
        public string Login
        {
            get { return _login; }
            set
            {
                if (value != null)
                {
                    // Lets a pasted block of four fields, separated by newlines or tabs, fill
                    // several fields at once. "user\tpass\tD:\\data\t\\\\host\\share" gives Login
                    // "user", Password "pass", RemotePhysicalPath "D:\\data" and NetworkPath
                    // "\\\\host\\share". Empty entries are dropped, so "a\t\tb" counts as two
                    // parts.
                    string[] parts = value.Split(new[] { Environment.NewLine, "\t" }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 4)
                    {
                        Password = parts[1];
                        RemotePhysicalPath = parts[2];
                        NetworkPath = parts[3];
                    }
                    // With any part count other than four, only the first part is kept and the
                    // rest is discarded. An empty or separator-only string leaves Login as
                    // string.Empty.
                    SetValue(ref _login, parts.Length > 0 ? parts[0] : string.Empty);
                }
                else
                {
                    SetValue(ref _login, value);
                }
            }
        }

        /// <summary>
        /// NeedMakeDatabaseBackup, NeedMakeRemoteDatabaseBackup and NeedMakeOracleDatabaseBackup
        /// are set only in CustomInitialize. The last two decide which validation branches in
        /// GetPropertyError apply.
        /// </summary>
        public bool NeedMakeDatabaseBackup
        {
            get;
            private set;
        }

        public bool NeedMakeRemoteDatabaseBackup
        {
            get;
            private set;
        }

        public bool NeedMakeOracleDatabaseBackup
        {
            get;
            private set;
        }

        string _password;
        public string Password
        {
            get { return _password; }
            set
            {
                SetValue(ref _password, value);
            }
        }

        bool _showPassword;
        public bool ShowPassword
        {
            get { return _showPassword; }
            set
            {
                SetValue(ref _showPassword, value);
            }
        }

        string _remotePhysicalPath;
        public string RemotePhysicalPath
        {
            get { return _remotePhysicalPath; }
            set
            {
                SetValue(ref _remotePhysicalPath, value);
            }
        }

        string _networkPath;
        public string NetworkPath
        {
            get { return _networkPath; }
            set
            {
                SetValue(ref _networkPath, value);
            }
        }

        string _oracleHome;
        public string OracleHome
        {
            get { return _oracleHome; }
            set { SetValue(ref _oracleHome, value); }
        }

        public string Error
        {
            get
            {
                // Returns a fixed non-null marker rather than a message, so any invalid property
                // makes the object report an error. When validation is off, the check stops before
                // any property is read.
                return _validationEnabled && GetInvalidPropertyName() != null ? "Error" : null;
            }
        }

        public DelegateCommand ContentRenderedCommand
        {
            get;
            private set;
        }

        public DelegateCommand LoadedCommand
        {
            get;
            private set;
        }

        public DelegateCommand GetFullBackupFileNameCommand
        {
            get;
            private set;
        }

        public DelegateCommand GetOracleHomeCommand
        {
            get;
            private set;
        }

        public DelegateCommand ShowPasswordCommand
        {
            get;
            private set;
        }

        public DelegateCommand HidePasswordCommand
        {
            get;
            private set;
        }

        public DelegateCommand OkCommand
        {
            get;
            private set;
        }

        public DelegateCommand CancelCommand
        {
            get;
            private set;
        }

        #endregion

        void Initialize()
        {
            // Every command is created here from the constructor and is always executable, since
            // CanExecuteTrue returns true.
            ContentRenderedCommand = new DelegateCommand(ContentRenderedCommandImpl, CanExecuteTrue);

            LoadedCommand = new DelegateCommand(LoadedCommandImpl, CanExecuteTrue);

            GetFullBackupFileNameCommand = new DelegateCommand(GetFullBackupFileNameCommandImpl, CanExecuteTrue);

            GetOracleHomeCommand = new DelegateCommand(GetOracleHomeCommandImpl, CanExecuteTrue);

            ShowPasswordCommand = new DelegateCommand(ShowPasswordCommandImpl, CanExecuteTrue);

            HidePasswordCommand = new DelegateCommand(HidePasswordCommandImpl, CanExecuteTrue);

            OkCommand = new DelegateCommand(OkCommandImpl, CanExecuteTrue);

            CancelCommand = new DelegateCommand(CancelCommandImpl, CanExecuteTrue);
        }

        string GetInvalidPropertyName()
        {
            // The order of _propertyNames decides which invalid property OK reports first. The
            // cast routes each name through the public indexer.
            foreach (var i in _propertyNames)
            {
                if (((IDataErrorInfo)this)[i] != null)
                {
                    return i;
                }
            }

            return null;
        }

        string GetPropertyError(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                // An empty string is rejected the same way as null, both with
                // ArgumentNullException.
                throw new ArgumentNullException("propertyName");
            }

            if (_validationEnabled)
            {
                // The backup file name is checked whatever the NeedMake flags are.
                if (propertyName == "FullBackupFileName")
                {
                    if (string.IsNullOrEmpty(FullBackupFileName))
                    {
                        return Model.InstanceFinder.Resources.Texts.RequiredField;
                    }

                    FileInfo fileInfo;
                    if (!IsValidFileName(FullBackupFileName, out fileInfo))
                    {
                        return Model.InstanceFinder.Resources.Texts.FullBackupFileNameIsInvalid;
                    }

                    // Rejects an existing target directory whose access rules are protected from
                    // inheritance. A directory that does not exist yet passes this check.
                    if (Directory.Exists(fileInfo.DirectoryName) && Directory.GetAccessControl(fileInfo.DirectoryName, AccessControlSections.Access).AreAccessRulesProtected)
                    {
                        return Model.InstanceFinder.Resources.Texts.UnableToAccessFullBackupDirectory;
                    }
                }
                else if (NeedMakeOracleDatabaseBackup && propertyName == "OracleHome")
                {
                    if (string.IsNullOrEmpty(OracleHome))
                    {
                        return Model.InstanceFinder.Resources.Texts.RequiredField;
                    }

                    if (!Directory.Exists(OracleHome))
                    {
                        return Model.InstanceFinder.Resources.Texts.ErrorOracleHomeIsNotExist;
                    }
                }
                else if (NeedMakeRemoteDatabaseBackup)
                {
                    switch (propertyName)
                    {
                        case "Login":
                            return string.IsNullOrEmpty(Login) ? Model.InstanceFinder.Resources.Texts.RequiredField : null;

                        case "Password":
                            return string.IsNullOrEmpty(Password) ? Model.InstanceFinder.Resources.Texts.RequiredField : null;

                        case "RemotePhysicalPath":
                            return string.IsNullOrEmpty(RemotePhysicalPath) ? Model.InstanceFinder.Resources.Texts.RequiredField : null;

                        case "NetworkPath":
                            return string.IsNullOrEmpty(NetworkPath) ? Model.InstanceFinder.Resources.Texts.RequiredField : null;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Must run before the window's Loaded command. new FileInfo throws if fullBackupFileName
        /// is null or not a valid path. Example: needMakeDatabaseBackup = false makes all three
        /// NeedMake flags false, so only FullBackupFileName is validated.
        /// </summary>
        internal void CustomInitialize(DatabaseServerType databaseServerType, string serverName, string fullBackupFileName, bool needMakeDatabaseBackup, bool needRequestNetworkCredentials)
        {
            _databaseServerType = databaseServerType;
            _isOracle = _databaseServerType == DatabaseServerType.Oracle;
            _serverName = serverName;
            WindowTitle = string.Format(Model.InstanceFinder.Resources.Texts.FullBackupSettingsWindowTitle, _serverName);
            FullBackupFileName = fullBackupFileName;
            DatabaseBackupFormatIndex = 0;
            // Compression is offered for SQL Server and Oracle but not for PostgreSQL.
            DatabaseBackupCompressionIsAvailable = _databaseServerType != DatabaseServerType.PostgreSql;

            var fullBackupInitalFileInfo = new FileInfo(fullBackupFileName);
            _fullBackupInitialDirectory = fullBackupInitalFileInfo.DirectoryName;
            _fullBackupInitialFileName = fullBackupInitalFileInfo.Name;
            NeedMakeDatabaseBackup = needMakeDatabaseBackup;
            NeedMakeRemoteDatabaseBackup = needMakeDatabaseBackup && needRequestNetworkCredentials;
            NeedMakeOracleDatabaseBackup = needMakeDatabaseBackup && _isOracle;

            // LoadedCommandImpl checks this flag to confirm the call happened.
            _customInitialized = true;
        }

        /// <summary>
        /// "Valid" means only that the FileInfo constructor did not throw; the file and its
        /// directory need not exist. When it returns false, fileInfo is null, so callers read
        /// fileInfo only on a true result.
        /// </summary>
        static bool IsValidFileName(string fileName, out FileInfo fileInfo)
        {
            fileInfo = null;

            var isValid = true;

            try
            {
                fileInfo = new FileInfo(fileName);
            }
            catch
            {
                isValid = false;
            }

            return isValid;
        }

        #region Commands

        static bool CanExecuteTrue()
        {
            return true;
        }

        void ContentRenderedCommandImpl()
        {
            // Validation starts after the first render, so empty required fields are not flagged
            // as soon as the window opens.
            _validationEnabled = true;
        }

        void LoadedCommandImpl()
        {
            if (!_customInitialized)
            {
                throw new InvalidOperationException(Model.InstanceFinder.Resources.Texts.FullBackupSettingsWindowNotExternallyInitialized);
            }
        }

        void GetFullBackupFileNameCommandImpl()
        {
            FileInfo fileInfo;
            var isValidFileName = IsValidFileName(FullBackupFileName, out fileInfo);
            // The && operator prevents reading fileInfo when it is null.
            var directoryIsExist = isValidFileName && Directory.Exists(fileInfo.DirectoryName);

            var saveFileDialogService = (DevExpress.Mvvm.UI.SaveFileDialogService)SaveFileDialogService;
            // The dialog prefers the folder of the current entry and otherwise falls back to the
            // folder captured in CustomInitialize. The file name follows the same rule.
            saveFileDialogService.InitialDirectory = directoryIsExist ? fileInfo.DirectoryName : _fullBackupInitialDirectory;
            saveFileDialogService.DefaultFileName = isValidFileName ? fileInfo.Name : _fullBackupInitialFileName;

            // Cancelling the dialog leaves FullBackupFileName unchanged.
            if (saveFileDialogService.ShowDialog())
            {
                FullBackupFileName = saveFileDialogService.GetFullFileName();
            }
        }

        void GetOracleHomeCommandImpl()
        {
            // Passes the current OracleHome as the starting folder only if that folder exists. The
            // using block disposes the dialog.
            using (var folderSelectDialog = new FolderSelectDialog { InitialDirectory = Directory.Exists(OracleHome) ? OracleHome : null })
            {
                if (folderSelectDialog.ShowDialog())
                {
                    OracleHome = folderSelectDialog.FileName;
                }
            }
        }

        void ShowPasswordCommandImpl()
        {
            ShowPassword = true;
        }

        void HidePasswordCommandImpl()
        {
            ShowPassword = false;
        }

        /// <summary>
        /// The command parameter must be the Window to close, because it is cast directly.
        /// </summary>
        void OkCommandImpl(object window)
        {
            var invalidPropertyName = GetInvalidPropertyName();
            if (invalidPropertyName != null)
            {
                // Raising PropertyChanged for the failing property makes the view re-query the
                // indexer and show its error text.
                RaisePropertyChanged(invalidPropertyName);
                return;
            }

            // IsCanceled is cleared only here. Cancel or closing the window any other way keeps
            // its default of true.
            IsCanceled = false;

            ((Window)window).Close();
        }

        /// <summary>
        /// Closes the window without touching IsCanceled, so the caller sees the dialog as
        /// cancelled.
        /// </summary>
        public static void CancelCommandImpl(object window)
        {
            ((Window)window).Close();
        }

        #endregion
    }
}
