/*
 * Implements two nested wizard pages of the setup form: one picks the database platform, server
 * and login, and the other sets the target database, backup, restore and access-cache options. The
 * database page reads the server page's Platform and DatabaseInfo to decide which options apply.
 * Its handlers run as a chain: OnDropDatabaseCheckChanged and OnDatabaseNameChanged call
 * UpdateRestoreSettingsState, which calls UpdateBackupSettingsState, which calls
 * CompressionBackupComboEnabling. Each page loads from either a registry key or a
 * SetupConfiguration and can save to both, and the registry copy of the database password is
 * RC2-encrypted with _cryptoKey. AfterShow runs the database page's checks and returns false as
 * soon as one fails.
 */
namespace SelroLia.DOCs.ServerSetup
{
	using System;
	using System.IO;
	using System.Collections.Generic;
	using System.Linq;
	using System.Net.Sockets;
	using System.Security.Cryptography;
	using System.ServiceProcess;
	using System.Windows.Forms;

	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Common.Extensions;
	using SelroLia.DOCs.Common.Logging;
	using SelroLia.DOCs.Database;
	using SelroLia.DOCs.DatabaseToolkit;
	using SelroLia.DOCs.DatabaseToolkit.Classes;
	using SelroLia.DOCs.DatabaseToolkit.Helpers.DirectoryServices;
	using FileSystemAccessRights = SelroLia.DOCs.DatabaseToolkit.Helpers.DirectoryServices.FileSystemAccessRights;
	using SelroLia.DOCs.ServerSetup.Actions;
	using SelroLia.DOCs.ServerSetup.Actions.Tests;
	using SelroLia.DOCs.ServerSetup.Configuration;
	using SelroLia.DOCs.ServerSetup.Properties;
	using SelroLia.DOCs.ServerSetup.Threads;

	using DevExpress.XtraEditors;
	using DevExpress.XtraWizard;
	using DevExpress.Utils;
	using DevExpress.Utils.CodedUISupport;
	using DevExpress.XtraGrid.Columns;
	using DevExpress.XtraEditors.Repository;
	using System.Data.Common;
	using System.Linq.Expressions;
	using SelroLia.DOCs.Server.Common.Validators;
	using SelroLia.DOCs.RPC;
	using SelroLia.DOCs.Queries;
	using Microsoft.Win32;
	using SelroLia.DOCs.Common.Encryption;
	using Environment = System.Environment;

	public sealed partial class MainForm : XtraForm, IMainForm
	{
		private partial class DatabasePage : SetupWizardPage
		{
			/// <summary>
			/// These accessors give the page role-based names for controls that belong to the outer
			/// MainForm, so the page and the form work on the same control instances.
			/// </summary>
			private CheckEdit DropDatabaseCheck
			{
				get { return MainForm._dbDropDatabaseCheck; }
			}

			private CheckEdit RestoreSettingsCheck
			{
				get { return MainForm._dbRestoreSettingsCheck; }
			}

			private CheckEdit BackupDatabaseCheck
			{
				get { return MainForm._dbBackupDatabaseCheck; }
			}

			private CheckEdit RefreshAccessCacheCheck
			{
				get { return MainForm._dbRefreshAccessCacheCheck; }
			}

			private CheckEdit RestoreDatabaseCheck
			{
				get { return MainForm._dbRestoreDatabaseCheck; }
			}

			private LabelControl ForceRestoreSettingsLabel
			{
				get { return MainForm._dbForceRestoreSettingsLabel; }
			}

			private ComboBoxEdit BackupFormatCombo
			{
				get { return MainForm._dbBackupFormatCombo; }
			}

			private CheckEdit CompressionBackupCheck
			{
				get { return MainForm._dbCompressionBackupCheck; }
			}

			private ComboBoxEdit CompressionBackupCombo
			{
				get { return MainForm._dbCompressionBackupCombo; }
			}

			/// <summary>
			/// Turning drop on asks for confirmation unless warnings are disabled. The default
			/// button is No (Button2), so Enter or a refusal clears the flag again. A confirmed
			/// drop without a custom configuration file clears the reference configurations and
			/// forces an access-cache refresh.
			/// </summary>
			public void OnDropDatabaseCheckChanged()
			{
				if (DropDatabase)
				{
					if (!MainForm.Settings.Context.DisableWarnings && XtraMessageBox.Show(MainForm, Resources.ReplaceAllDataWarning, MainForm.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
					{
						DropDatabase = false;
					}
					else
					if (!DatabaseSetup.CustomSetupConfigurationFile)
					{
						Pages.References.Configurations = null;
						RefreshAccessCache = true;
					}
				}
				// The refresh check is locked while dropping because UpdateRestoreSettingsState
				// forces RefreshAccessCache to true in that case.
				MainForm._dbRefreshAccessCacheCheck.Enabled = !DropDatabase;
				UpdateRestoreSettingsState();
			}

			/// <summary>
			/// A dropped database keeps no settings to restore, so restore is switched off and
			/// locked. Otherwise RestoreSettings follows ForceRestoreSettings. The user may toggle
			/// it only when it is not forced, the selected database exists and database setup is
			/// checked on the welcome page.
			/// </summary>
			private void UpdateRestoreSettingsState()
			{
				if (DropDatabase)
				{
					RestoreSettings = false;
					RestoreSettingsCheck.Enabled = false;
					ForceRestoreSettingsLabel.Visible = false;
					RefreshAccessCache = true;
				}
				else
				{
					RestoreSettings = ForceRestoreSettings;
					RestoreSettingsCheck.Enabled = !ForceRestoreSettings && SelectedDatabaseExists && MainForm._wSetupDatabaseCheck.Checked;
					ForceRestoreSettingsLabel.Visible = ForceRestoreSettings;
				}

				UpdateBackupSettingsState(false);
			}

			/// <summary>
			/// Recomputes the backup controls after the drop, restore or database choice changes.
			/// Passing true also resets BackupDatabase to whether the database exists and is being
			/// set up. Example: AllowSkipBackup false, DropDatabase true and canChangeBackupFlag
			/// false give BackupDatabase true, RestoreDatabase true and RefreshAccessCache true.
			/// </summary>
			public void UpdateBackupSettingsState(Boolean canChangeBackupFlag)
			{
				if (AllowSkipBackup)
				{
					BackupDatabaseCheck.Visible = true;

					BackupFormatCombo.Enabled = CompressionBackupCheck.Enabled = BackupDatabaseCheck.Enabled = SelectedDatabaseExists && Pages.Welcome.SetupDatabase;

					CompressionBackupComboEnabling();
				}
				else
				{
					// Without the skip switch the user can't choose, so both checks are hidden and
					// the flags are set in code below.
					RestoreDatabaseCheck.Visible = BackupDatabaseCheck.Visible = false;

					BackupFormatCombo.Enabled = CompressionBackupCheck.Enabled = SelectedDatabaseExists && Pages.Welcome.SetupDatabase;

					CompressionBackupComboEnabling();
				}

				if (canChangeBackupFlag)
				{
					BackupDatabase = SelectedDatabaseExists && Pages.Welcome.SetupDatabase;
				}

				// With the skip switch on, a drop forces the backup only when the caller allows
				// changing the flag. Without the switch a drop always forces it.
				if (DropDatabase)
				{
					if (AllowSkipBackup)
					{
						if (canChangeBackupFlag)
						{
							BackupDatabase = true;
						}
					}
					else
					{
						BackupDatabase = true;
					}

					RefreshAccessCache = true;
				}

				if (AllowSkipBackup)
				{
					RestoreDatabaseCheck.Enabled = BackupDatabaseCheck.Enabled && BackupDatabase;
				}

				// Restore always mirrors backup, so a restore is never requested without a backup,
				// even while its check is hidden.
				RestoreDatabase = BackupDatabase;

				// This runs last, so missing tools override every enablement set above.
				if (!BackupToolsInstalled())
				{
					BackupDatabaseCheck.Checked = CompressionBackupCheck.Checked = false;
					BackupFormatCombo.Enabled = CompressionBackupCheck.Enabled = BackupDatabaseCheck.Enabled = false;
				}
			}

			/// <summary>
			/// Returns false when there is no server page or no platform. SQL Server and PostgreSQL
			/// count as having backup tools. Oracle needs at least one home from OracleHomesFinder.
			/// Any other platform throws NotSupportedException.
			/// </summary>
			private Boolean BackupToolsInstalled()
			{
				DatabaseServerType? selectedPlatform = Pages?.DatabaseServer?.Platform;

				if(selectedPlatform == null)
				{
					return false;
				}

				switch (selectedPlatform)
				{
					case DatabaseServerType.SqlServer:
						return true;

					case DatabaseServerType.Oracle:
						return OracleHomesFinder.FindOracleHomes(true).Count > 0;

					case DatabaseServerType.PostgreSql:
						return true;

					default:
						throw new NotSupportedException(selectedPlatform.ToString());
				}
			}

			/// <summary>
			/// Versions up to and including 180003000 pass silently. A higher one, for example
			/// 180003001, shows both numbers in a Yes/No warning, and only Yes lets setup continue.
			/// </summary>
			private Boolean AllowUpdateDatabaseVersion(Int32 databaseVersion)
			{
				if (databaseVersion <= 180003000)
					return true;

				String message = String.Format(Resources.DatabaseVersionIsMoreCurrent, databaseVersion, 180003000);
				return XtraMessageBox.Show(MainForm, message, Resources.Warning, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes;
			}

			/// <summary>
			/// Null info fails with no message. SQL Server databases must be writable and in the
			/// Online state. On every platform, a database that exists but isn't recognised as a
			/// DOCs database is rejected. For Oracle the message names the user instead of the
			/// database.
			/// </summary>
			public Boolean CheckDatabaseState(DatabaseInfo databaseInfo)
			{
				if (databaseInfo == null)
					return false;

				if (databaseInfo.DatabaseServer == DatabaseServerType.SqlServer)
				{
					var sqlDatabaseInfo = (SqlDatabaseInfo)databaseInfo;
					if (sqlDatabaseInfo.IsReadOnly)
					{
						String message = String.Format(Resources.ReadOnlyDatabase, databaseInfo.DatabaseName);
						XtraMessageBox.Show(MainForm, message, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
						return false;
					}

					if (sqlDatabaseInfo.DatabaseState != SqlServerDatabaseState.Online)
					{
						String message = String.Format(Resources.InvalidDatabaseState, databaseInfo.DatabaseName, sqlDatabaseInfo.DatabaseState);
						XtraMessageBox.Show(MainForm, message, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
						return false;
					}
				}

				if (databaseInfo.Exists && !databaseInfo.IsDOCsDatabase)
				{
					String databaseName = databaseInfo.Platform == DatabaseServerType.Oracle ? databaseInfo.User : databaseInfo.DatabaseName;
					String message = String.Format(Resources.NotDOCsDatabase, databaseName);
					XtraMessageBox.Show(MainForm, message, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
					return false;
				}

				return true;
			}

			/// <summary>
			/// Returns the name-validation message, or an empty string when the name is valid, when
			/// there is no DatabaseInfo, or when an exception was handled. The finally block runs
			/// on every path, including the early returns, so drop enablement and the
			/// restore/backup state are always brought up to date.
			/// </summary>
			public String OnDatabaseNameChanged(Boolean canClearDropFlag, Boolean showValidateMessage)
			{
				DatabaseInfo databaseInfo = Pages.DatabaseServer.DatabaseInfo;
				try
				{
					if (databaseInfo == null)
						return String.Empty;

					String databaseName = this.Database;
					String message = ValidateDbName.ValidateDatabaseName(Pages.DatabaseServer.Platform, databaseName, false);
					if (!String.IsNullOrEmpty(message))
					{
						if (showValidateMessage)
						{
							XtraMessageBox.Show(MainForm, message, MainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
						}

						return message;
					}

					// Cached info that still describes an older name is rebuilt through the server
					// page and read again, so the version check below sees the newly named
					// database.
					if (databaseName != databaseInfo.DatabaseName)
					{
						MainForm._pages.DatabaseServer.CreateDatabaseInfo(true);
						databaseInfo = Pages.DatabaseServer.DatabaseInfo;
					}

					// A DOCs database with a version below 71 forces settings restore, and
					// UpdateRestoreSettingsState then locks the restore check.
					ForceRestoreSettings = databaseInfo.IsDOCsDatabase && databaseInfo.DatabaseVersion < 71;
				}
				catch (Exception exception)
				{
					// On failure the page falls back to no forced restore, no drop, and backup
					// flags recomputed from scratch, then logs and shows the error.
					ForceRestoreSettings = false;
					DropDatabaseCheck.Enabled = false;
					UpdateBackupSettingsState(true);
					SetupLogger.NLog.Error(exception);
					XtraMessageBox.Show(MainForm, exception.Message, MainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				finally
				{
					// Drop is offered only for an existing DOCs database during database setup. A
					// null info gives false through the ?? operator.
					DropDatabaseCheck.Enabled = SelectedDatabaseExists && Pages.Welcome.SetupDatabase && (databaseInfo?.IsDOCsDatabase ?? false);
					// The non-short-circuit & evaluates both operands. When the flag is cleared
					// here, UpdateRestoreSettingsState is not called in this branch.
					if (DropDatabase & canClearDropFlag)
					{
						DropDatabase = false;
					}
					else
					{
						UpdateRestoreSettingsState();
					}
				}

				return String.Empty;
			}

			/// <summary>
			/// The compression-level combo applies only to Oracle with compression checked, and
			/// then only when the database exists and is being set up. In every other case it is
			/// disabled.
			/// </summary>
			private void CompressionBackupComboEnabling()
			{
				if (Pages?.DatabaseServer?.Platform == DatabaseServerType.Oracle && CompressionBackupCheck.Checked)
				{
					CompressionBackupCombo.Enabled = SelectedDatabaseExists && Pages.Welcome.SetupDatabase;
				}
				else
				{
					CompressionBackupCombo.Enabled = false;
				}
			}

			/// <summary>
			/// A null password is encrypted as an empty string. Text becomes UTF-16 bytes, which
			/// TransformFinalBlock encrypts in one call with the shared key.
			/// </summary>
			private static Byte[] EncryptPassword(String password)
			{
				ICryptoTransform encryptor = RC2CryptoServiceProviderFactory.CreateEncryptor(_cryptoKey);
				Byte[] bytesToEncrypt = System.Text.Encoding.Unicode.GetBytes(password ?? String.Empty);
				return encryptor.TransformFinalBlock(bytesToEncrypt, 0, bytesToEncrypt.Length);
			}

			/// <summary>
			/// Reverses EncryptPassword, so it needs the same _cryptoKey and UTF-16 decoding to get
			/// the original text back.
			/// </summary>
			private static String DecryptPassword(Byte[] bytes)
			{
				ICryptoTransform decryptor = RC2CryptoServiceProviderFactory.CreateDecryptor(_cryptoKey);
				Byte[] decryptedBytes = decryptor.TransformFinalBlock(bytes, 0, bytes.Length);
				return System.Text.Encoding.Unicode.GetString(decryptedBytes);
			}

			/// <summary>
			/// A name not yet on the server passes at once. For an existing database, the size
			/// query runs with DATABASE_NAME substituted, and each row overwrites the two values,
			/// so the last row wins. The check passes when used is -1 or used is at least total.
			/// Example: total 500, used 500 passes; total 500, used 200 fails. With no rows both
			/// stay 0, and 0 &gt;= 0 passes.
			/// </summary>
			private Boolean ValidateMsSqlTransactionJournal()
			{
				DatabaseInfo databaseInfo = MainForm._pages.DatabaseServer.DatabaseInfo;

				if (!databaseInfo.GetDatabaseNames().Contains(MainForm._dbDatabaseSelect.Text)) // if the database is new
				{
					return true;
				}

				String databaseName = MainForm._dbDatabaseSelect.Text;

				Int32 totalDatabaseSizeMB = 0;
				Int32 usedDatabaseSizeMB = 0;

				DatabaseGateway connection = databaseInfo.ServerConnection;

				using (new DatabaseSession(connection))
				using (Preprocessor preprocessor = new Preprocessor())
				{
					String query = Repository.GetQuery(DatabaseServerType.SqlServer, "Toolkit.Summary.GetFileSizeForMsSql", SqlValidatorMode.Syntax);
					query = preprocessor.DefineVariable("DATABASE_NAME", databaseName).Preprocess(query);
					using (DbDataReader reader = connection.ExecuteReader(query))
					{
						while (reader.Read())
						{
							totalDatabaseSizeMB = reader.GetInt32(0);
							usedDatabaseSizeMB = reader.GetInt32(1);
						}
					}
				}

				return usedDatabaseSizeMB == -1 || usedDatabaseSizeMB >= totalDatabaseSizeMB;
			}

			/// <summary>
			/// With no DatabaseInfo there is nothing to check, so the page passes. Otherwise
			/// platform checks run first, then name validation, the version prompt and
			/// CheckDatabaseState, and the first failure returns false.
			/// </summary>
			public override Boolean AfterShow()
			{
				if (Pages.DatabaseServer.DatabaseInfo == null)
					return true;

				switch (Pages.DatabaseServer.Platform)
				{
					case DatabaseServerType.SqlServer:
						if (!Pages.DatabaseServer.DatabaseInfo.DirectoryExists(DatabasePath, true))
						{
							XtraMessageBox.Show(MainForm, String.Format(Resources.FolderNotFound, DatabasePath), MainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
							// Focus moves to the path edit so the user can correct the folder
							// straight away.
							MainForm.ActiveControl = MainForm._dbDatabasePathEdit;
							return false;
						}

						if (!ValidateMsSqlTransactionJournal())
						{
							XtraMessageBox.Show(MainForm, Resources.TransactionLogTooSmall, MainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
							MainForm.ActiveControl = MainForm._dbDatabasePathEdit;
							return false;
						}

						// Only a local server is checked for LocalSystem write access on the
						// folder. The warning blocks the page only when the user answers No.
						if (Pages.DatabaseServer.DatabaseInfo.IsServerLocal &&
							!FileSystemAccessRights.HasWriteAccess(DatabasePath, ServiceAccount.LocalSystem) &&
							XtraMessageBox.Show(MainForm, String.Format(Resources.DatabaseBackupFolderNonWritable, DatabasePath, Environment.NewLine), MainForm.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
							return false;

						break;
					case DatabaseServerType.Oracle:
						if (String.IsNullOrWhiteSpace(Password))
						{
							XtraMessageBox.Show(MainForm, Resources.PasswordRequired, MainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
							return false;
						}
						break;
					case DatabaseServerType.PostgreSql:
						break;
					default:
						throw new NotSupportedException($"Pages.DatabaseServer.Platform = {Pages.DatabaseServer.Platform}");
				}

				String message = ValidateDbName.ValidateDatabaseName(Pages.DatabaseServer.Platform, this.Database, false);
				if (!String.IsNullOrEmpty(message))
				{
					XtraMessageBox.Show(MainForm, message, MainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
					return false;
				}

				// The version prompt is skipped when the database is going to be dropped.
				if (!DropDatabase)
				{
					if (!AllowUpdateDatabaseVersion(Pages.DatabaseServer.DatabaseInfo.DatabaseVersion))
						return false;
				}

				if (!CheckDatabaseState(Pages.DatabaseServer.DatabaseInfo))
					return false;

				return true;
			}

			/// <summary>
			/// AllowSkipBackup comes from shared settings and is true only for the value 1, with 0
			/// as the default. When skipping is allowed, the backup and restore flags come from the
			/// key, and format and compression are read only when backup is on. Otherwise both
			/// flags are forced on and format and compression are always read.
			/// </summary>
			public override void LoadSettings(RegistryKey settingsKey)
			{
				var allowSkipBackupValue = RegistrySettingsHelper.ReadFromSharedSettings("", "AllowSkipBackup");
				AllowSkipBackup = ValuesHelper.GetInt64Value(allowSkipBackupValue, 0) == 1;

				if (AllowSkipBackup)
				{
					BackupDatabase = GetValue(settingsKey, "BackupDatabase", BackupDatabase);
					RestoreDatabase = GetValue(settingsKey, "RestoreDatabase", RestoreDatabase);

					if (BackupDatabase)
					{
						BackupDatabaseFormat = GetValue(settingsKey, "BackupFormat", BackupDatabaseFormat);
						BackupCompression = GetValue(settingsKey, "BackupCompression", BackupCompression);
						BackupCompressionOption = GetValue(settingsKey, "BackupCompressionOption", BackupCompressionOption);
					}
				}
				else
				{
					BackupDatabase = true;
					RestoreDatabase = true;

					BackupDatabaseFormat = GetValue(settingsKey, "BackupFormat", BackupDatabaseFormat);
					BackupCompression = GetValue(settingsKey, "BackupCompression", BackupCompression);
					BackupCompressionOption = GetValue(settingsKey, "BackupCompressionOption", BackupCompressionOption);
				}

				RefreshAccessCache = GetValue(settingsKey, "RefreshAccessCache", RefreshAccessCache);
				DatabasePath = GetValue(settingsKey, "BasePath", DatabasePath);
				Database = GetValue(settingsKey, "NewBase", Database);
				// The port is read through its string form and converted with 0 as the fallback
				// argument.
				DatabasePort = ValuesHelper.Convert<Int32>(GetValue(settingsKey, "DatabasePort", DatabasePort.ToString()), 0);
				var encryptedPassword = settingsKey.GetValue("NewUserPassword") as Byte[];
				// A missing or zero-length NewUserPassword value gives an empty password and skips
				// decryption.
				if (encryptedPassword == null || encryptedPassword.Length == 0)
				{
					OracleUserPassword = String.Empty;
				}
				else
				{
					OracleUserPassword = DecryptPassword(encryptedPassword);
				}
			}

			/// <summary>
			/// Mirrors the registry overload, with values taken from a SetupConfiguration.
			/// </summary>
			public override void LoadSettings(SetupConfiguration settings)
			{
				AllowSkipBackup = settings.Switches.AllowSkipBackup;

				if (AllowSkipBackup)
				{
					BackupDatabase = settings.Backup.BackupDatabase;
					RestoreDatabase = settings.Backup.RestoreDatabase;

					if (BackupDatabase)
					{
						BackupDatabaseFormat = settings.Backup.BackupFormat;
						BackupCompression = settings.Backup.BackupCompression;
						BackupCompressionOption = settings.Backup.BackupCompressionOption;
					}
				}
				else
				{
					BackupDatabase = true;
					RestoreDatabase = true;

					BackupDatabaseFormat = settings.Backup.BackupFormat;
					BackupCompression = settings.Backup.BackupCompression;
					BackupCompressionOption = settings.Backup.BackupCompressionOption;
				}

				RefreshAccessCache = settings.Switches.RefreshAccesses;
				DatabasePath = settings.Database.DatabaseFolder;
				Database = settings.Database.DatabaseName;
				OracleUserPassword = settings.Database.DatabasePassword;

				// The drop check is set inside a FixValue scope on DisableWarnings with true.
				// OnDropDatabaseCheckChanged shows its confirmation only when DisableWarnings is
				// false, so no prompt appears while a configuration loads.
				using (new FixValue<Boolean>(MainForm.Settings.Context, "DisableWarnings", true, true))
				{
					this.MainForm._dbDropDatabaseCheck.Checked = settings.Switches.DropDatabase;
				}

				settings.Context.SelectedDatabaseExists = SelectedDatabaseExists;

			}

			/// <summary>
			/// Creates the Backup section if it is missing, then copies the page values into the
			/// database, application-server and backup sections.
			/// </summary>
			public override void SaveSettings(SetupConfiguration settings)
			{
				settings.Backup ??= new BackupParameters();
				settings.Backup.BackupDatabase = this.BackupDatabase;
				settings.Backup.RestoreDatabase = this.RestoreDatabase;
				// Restore is saved only for a known version, meaning greater than 0, that is
				// either below 71 or has the restore check ticked. Example: version 0 gives false,
				// 65 gives true, and 80 with the check off gives false.
				settings.Switches.RestoreSettings = settings.Context.DatabaseVersion > 0 && (settings.Context.DatabaseVersion < 71 || this.MainForm._dbRestoreSettingsCheck.Checked);
				settings.Backup.GatherStatistics = this.GatherStatistics;
				settings.Switches.RefreshAccesses = this.RefreshAccessCache;
				settings.Switches.DropDatabase = this.DropDatabase;
				settings.Database.DatabaseFolder = this.DatabasePath;
				// The name falls back from the page value to the configuration's current value and
				// then to the DatabaseInfo name.
				settings.Database.DatabaseName = this.Database ?? settings.Database.DatabaseName ?? Pages.DatabaseServer.DatabaseInfo?.DatabaseName;
				settings.Database.DatabasePassword = this.Password ?? this.OracleUserPassword;

				settings.AppServerConfig.Login = this.User;
				settings.AppServerConfig.Database = this.Database;
				settings.AppServerConfig.DatabasePort = this.DatabasePort;
				settings.AppServerConfig.Password = this.Password ?? this.OracleUserPassword;

				settings.Backup.DatabaseName = this.Database;
				settings.Backup.Path = this.DatabasePath;
				settings.Backup.CommandTimeout = 36000;
				settings.Backup.BackupFormat = this.BackupDatabaseFormat;
				settings.Backup.BackupCompression = this.BackupCompression;
				settings.Backup.BackupCompressionOption = this.BackupCompressionOption;

				settings.Context.SelectedDatabaseExists = this.SelectedDatabaseExists;
			}

			/// <summary>
			/// The backup and restore flags are written only when skipping is allowed, because
			/// loading forces both on otherwise. The password is always stored encrypted as binary.
			/// </summary>
			public override void SaveSettings(RegistryKey settingsKey)
			{
				if (AllowSkipBackup)
				{
					settingsKey.SetValue("BackupDatabase", BackupDatabase);
					settingsKey.SetValue("RestoreDatabase", RestoreDatabase);
				}

				settingsKey.SetValue("BackupFormat", BackupDatabaseFormat);
				settingsKey.SetValue("BackupCompression", BackupCompression);
				settingsKey.SetValue("BackupCompressionOption", BackupCompressionOption);
				settingsKey.SetValue("DatabasePort", DatabasePort);
				settingsKey.SetValue("RefreshAccessCache", RefreshAccessCache);
				settingsKey.SetValue("BasePath", DatabasePath);
				settingsKey.SetValue("NewBase", Database);
				settingsKey.SetValue("NewUserPassword", EncryptPassword(OracleUserPassword), RegistryValueKind.Binary);
			}
		}

		private partial class DatabaseServerPage : SetupWizardPage
		{
			/// <summary>
			/// Starts with Windows authentication; the setter selects index 0 and disables the user
			/// and password edits.
			/// </summary>
			public DatabaseServerPage(MainForm owner) : base(owner)
			{
				this.UseWindowsIdentity = true;
			}

			/// <summary>
			/// Stays null until set by internal code. The database page treats null as "nothing to
			/// validate".
			/// </summary>
			public DatabaseInfo DatabaseInfo
			{
				get;
				internal set;
			}

			public override void Initialize()
			{
				this.Server = this.ServerConfig.Server;

				// A custom setup locks the platform and server selectors.
				MainForm._dsPlatformSelect.Enabled = !MainForm.CustomSetup;
				MainForm._dsServerSelect.Enabled = !MainForm.CustomSetup;

				OnPlatformChanged();
			}

			public override BaseWizardPage Page
			{
				get { return MainForm._wpDatabaseServer; }
			}

			public override PageType Type
			{
				get { return PageType.DatabaseServer; }
			}

			/// <summary>
			/// The enum value and the combo index are used interchangeably, so the combo items must
			/// stay in enum order.
			/// </summary>
			public DatabaseServerType Platform
			{
				get { return (DatabaseServerType)MainForm._dsPlatformSelect.SelectedIndex; }
				set { MainForm._dsPlatformSelect.SelectedIndex = (Int32)value; }
			}

			public String Server
			{
				get { return MainForm._dsServerSelect.Text; }
				set { MainForm._dsServerSelect.Text = value; }
			}

			/// <summary>
			/// Index 0 means Windows authentication and index 1 means a SQL login. Setting the
			/// value also updates which credential edits are enabled.
			/// </summary>
			public Boolean UseWindowsIdentity
			{
				get { return MainForm._dsSqlLoginType.SelectedIndex == 0; }
				set
				{
					MainForm._dsSqlLoginType.SelectedIndex = value ? 0 : 1;
					OnLoginTypeChanged();
				}
			}

			/// <summary>
			/// User and Password return null under Windows authentication whatever the edits
			/// contain. As a result the saved Login is empty and the saved credentials are null.
			/// </summary>
			public String User
			{
				get { return this.UseWindowsIdentity ? null : MainForm._dsUserEdit.Text; }
				set { MainForm._dsUserEdit.Text = value; }
			}

			public String Password
			{
				get { return this.UseWindowsIdentity ? null : MainForm._dsPasswordEdit.Text; }
				set { MainForm._dsPasswordEdit.Text = value; }
			}

			/// <summary>
			/// Platform is saved as its name and parsed back with Enum.TryParse; an unparsable
			/// value keeps the current platform. The default for Authentication is "0" (Windows)
			/// when no login is stored and "1" otherwise.
			/// </summary>
			public override void LoadSettings(RegistryKey settingsKey)
			{
				DatabaseServerType platformValue;
				if (Enum.TryParse(settingsKey.GetValue("Platform", Platform).ToString(), out platformValue))
					Platform = platformValue;

				this.Server = GetValue(settingsKey, "Server", this.Server).ToString();

				String login = GetValue(settingsKey, "Login", User);
				UseWindowsIdentity = GetValue(settingsKey, "Authentication", String.IsNullOrEmpty(login) ? "0" : "1") == "0";
				if (!UseWindowsIdentity)
				{
					User = login;
				}
			}

			/// <summary>
			/// Password is written to the edit even under Windows authentication, but the getter
			/// still returns null. DatabaseVersion is recorded as 0 when there is no DatabaseInfo
			/// yet.
			/// </summary>
			public override void LoadSettings(SetupConfiguration settings)
			{
				Platform = settings.Database.Platform;
				Server = settings.Database.Server;
				String user = settings.Database.User;
				UseWindowsIdentity = settings.Database.UseWindowsIdentity;
				if (!UseWindowsIdentity)
				{
					User = user;
				}
				Password = settings.Database.Password;
				settings.Context.DatabaseVersion = DatabaseInfo?.DatabaseVersion ?? 0;
			}

			public override void SaveSettings(RegistryKey settingsKey)
			{
				settingsKey.SetValue("Platform", Platform.ToString());
				settingsKey.SetValue("Server", this.Server);
				settingsKey.SetValue("Login", this.User ?? String.Empty);
				settingsKey.SetValue("Authentication", this.UseWindowsIdentity ? 0 : 1);
			}

			public override void SaveSettings(SetupConfiguration settings)
			{
				settings.Context.DatabaseVersion = DatabaseInfo?.DatabaseVersion ?? 0;
				settings.Database.Platform = Platform;
				settings.Database.Server = Server;
				settings.Database.User = User;
				settings.Database.UseWindowsIdentity = UseWindowsIdentity;
				settings.Database.Password = Password;
				// The configuration keeps its existing port when no DatabaseInfo is available.
				settings.Database.Port = DatabaseInfo?.Port ?? settings.Database.Port;
				settings.AppServerConfig.Platform = Platform;
				settings.AppServerConfig.Server = Server;
				settings.AppServerConfig.UseWindowsIdentity = UseWindowsIdentity;
			}

			public void OnLoginTypeChanged()
			{
				MainForm._dsUserEdit.Enabled = !UseWindowsIdentity;
				MainForm._dsPasswordEdit.Enabled = !UseWindowsIdentity;
			}

			public override Boolean Visible
			{
				// The page is needed when either database setup or application-server setup is
				// selected.
				get { return Pages.Welcome.SetupDatabase || Pages.Welcome.SetupApplicationServer; }
			}

			/// <summary>
			/// Fills the home-path list once, while it is empty: with PostgreSQL installations or
			/// Oracle client homes. SQL Server adds nothing, so SetServerHomePaths then receives an
			/// empty list.
			/// </summary>
			public override Boolean BeforeShow()
			{
				List<Object> platforms = new List<Object>();

				if (MainForm._dbServerHomePathEdit.Properties.Items.Count == 0)
				{
					if (Platform == DatabaseServerType.PostgreSql)
					{
						List<PostgreSqlServerItem> postgreSqlItems = PostgrePathHelper.FindPostgreSqls();
						platforms.AddRange(postgreSqlItems);
					}

					if (Platform == DatabaseServerType.Oracle)
					{
						List<OracleClientHome> oracleClientHomes = OracleHomesFinder.FindOracleHomes(true);
						platforms.AddRange(oracleClientHomes);
					}

					SetServerHomePaths(platforms);
				}

				return base.BeforeShow();
			}
		}
	}
}
