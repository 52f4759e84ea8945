/*
 * Builds one zip archive holding a database backup and the file storages of one instance.
 * MakeFullBackup reads the application and file server configurations for the given key from the
 * registry and asks the user for settings in a dialog. It then adds the database backup files
 * under an Application-named folder and the storage files under a File-named folder. The instance
 * fields carry the dialog results and server facts of one run: MakeFullBackup must set them before
 * BackupDatabase reads them. Message boxes, the dialog and the taskbar progress all go through
 * Application.Current.Dispatcher, so the engine can be called from a worker thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Windows.Shell;
using Microsoft.Win32;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Common.Log;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.FileServerConfig;
using SelroLia.DOCs.InstanceFinder.Wpf.View;
using SelroLia.DOCs.Model.InstanceFinder;
using SelroLia.DOCs.Model.InstanceFinder.Resources;
using SelroLia.DOCs.ServerConfig;
using SelroLia.DOCs.ShellExtension;
using ServerConfiguration = SelroLia.DOCs.ServerConfig.ServerConfiguration;

namespace SelroLia.DOCs.InstanceFinder.Wpf.Framework
{
	/// <summary>
	/// MakeFullBackup overwrites every field on each call, so two backups running at once on one
	/// instance would share and clobber each other's settings.
	/// </summary>
	internal sealed class FullBackupEngine
	{
		private const string _allFilesSearchPattern = "*.*";

		public const string ZipExt = ".zip";

		/// <summary>
		/// Host part of the configured database server; it decides _isLocalhost and is the machine
		/// used for impersonation.
		/// </summary>
		private string _safeServerName;

		private string _fullBackupFileName;

		private string _databaseBackupFormat;

		private bool _makeDatabaseBackupCompression;

		private string _login;

		private string _password;

		/// <summary>
		/// Folder for the backup as the remote database server sees it; the server writes there,
		/// and it is used only when the server is not local.
		/// </summary>
		private string _remotePhysicalPath;

		/// <summary>
		/// The same folder as this machine reaches it over the network; it is created, read and
		/// deleted through this path.
		/// </summary>
		private string _networkPath;

		private string _oracleHome;

		private bool _isLocalhost;

		public void MakeFullBackup(ConfigurationKeyInfo configurationKeyInfo)
		{
			string name = configurationKeyInfo.Key.Name;
			// The data folder is the part of the configuration key name from the vendor's key
			// ("IxviVel", as 052 reads it) onward, under the common application data folder.
			string applicationDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), name.Substring(name.IndexOf("IxviVel")));
			// The finally block clears the taskbar progress on success, cancellation or exception;
			// on early cancellation it was never started, and setting None is then harmless.
			try
			{
				Action info = delegate
				{
					ShowMessage(Texts.FullBackingUpIsCanceled, MessageBoxImage.Exclamation);
				};
				// Only the Application and File configurations of this single key are queried;
				// each First below throws InvalidOperationException if its type is missing.
				List<ServerConfigurationInfo> infos = DOCsInstanceInformationProvider.GetServersInfosFromRegistry(new List<ConfigurationKeyInfo> { configurationKeyInfo }, new ServerConfigurationTypes[] { ServerConfigurationTypes.Application, ServerConfigurationTypes.File });
				RegistryKey applicationServerConfigKey = (from x in infos
				where x.ServerType == ServerConfigurationTypes.Application
				select x.Key.Key).First();
				ServerConfiguration applicationServerConfig = new ServerConfiguration();
				applicationServerConfig.LoadFrom(applicationServerConfigKey);
				RegistryKey fileServerConfigKey = (from x in infos
				where x.ServerType == ServerConfigurationTypes.File
				select x.Key.Key).First();
				FileServerConfiguration fileServerConfig = new FileServerConfiguration();
				fileServerConfig.LoadFrom(fileServerConfigKey);
				_safeServerName = GetServerNameOnly(applicationServerConfig.Platform, applicationServerConfig.Server);
				_isLocalhost = WindowsHelper.IsComputerNameLocal(_safeServerName);
				bool makeDatabaseBackup = true;
				// A remote Oracle server only disables the database part: the storage files are
				// still archived.
				if (!_isLocalhost && applicationServerConfig.Platform == DatabaseServerType.Oracle)
				{
					ShowMessage(Texts.WarningRemoteOracleDatabaseBackupIsUnavailable, MessageBoxImage.Exclamation);
					makeDatabaseBackup = false;
				}
				// The fixed prefix is used alone when no instance name is set, otherwise the
				// instance name is appended in parentheses; with instance "Main" the archive
				// becomes "<prefix> (Main).zip" in the data folder.
				string servicePrefix = (string.IsNullOrWhiteSpace(configurationKeyInfo.InstanceName) ? "T-FLEX DOCs" : $"{"T-FLEX DOCs"} ({configurationKeyInfo.InstanceName})");
				_fullBackupFileName = Path.Combine(applicationDataPath, servicePrefix + ".zip");
				// The path is only a proposal: the dialog may replace it through ref. Network
				// credentials are asked for only when the server is remote. Returning false means
				// the user cancelled.
				if (!RequestFullBackupSettings(applicationServerConfig.Platform, ServerConfigurationTypes.Application, _safeServerName, makeDatabaseBackup, !_isLocalhost, ref _fullBackupFileName, out _databaseBackupFormat, out _makeDatabaseBackupCompression, out _login, out _password, out _remotePhysicalPath, out _networkPath, out _oracleHome))
				{
					info();
					return;
				}
				FileInfo zipArchiveFile = new FileInfo(_fullBackupFileName);
				// FileMode.Create overwrites an existing archive of that name, and FileShare.None
				// keeps other processes out while it is being written.
				using (FileStream zipArchiveFileStream = File.Open(zipArchiveFile.FullName, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
				{
					using (ZipArchive zipArchive = new ZipArchive(zipArchiveFileStream, ZipArchiveMode.Create))
					{
						ShowFullBackupProgressState(start: true);
						if (makeDatabaseBackup)
						{
							BackupDatabase(zipArchiveFileStream.Name, zipArchive, applicationServerConfig, applicationDataPath);
						}
						// Storage files are added after the database files, in the same archive.
						BackupFiles(zipArchiveFileStream.Name, zipArchive, fileServerConfig);
						ShowMessage(string.Format(Texts.FullBackupIsDone, zipArchiveFile.Name), MessageBoxImage.Asterisk);
					}
				}
			}
			finally
			{
				ShowFullBackupProgressState(start: false);
			}
		}

		private static void ShowFullBackupProgressState(bool start)
		{
			// Requires MainWindow.TaskbarItemInfo to be set. Invoke blocks the caller until the UI
			// thread has applied the state.
			Application.Current.Dispatcher.Invoke(() => Application.Current.MainWindow.TaskbarItemInfo.ProgressState = (start ? TaskbarItemProgressState.Indeterminate : TaskbarItemProgressState.None));
		}

		private static void ShowMessage(string text, MessageBoxImage messageBoxImage)
		{
			// Invoke is synchronous, so the backup thread waits until the user dismisses the box.
			Application.Current.Dispatcher.Invoke(() => MessageBox.Show(text, Texts.FullBackingUpTitle, MessageBoxButton.OK, messageBoxImage));
		}

		/// <summary>
		/// Strips the part after the host. "HOST\SQLEXPRESS" on SqlServer gives "HOST", and
		/// "host:port/service" on Oracle gives "host". Other platforms return the name unchanged.
		/// </summary>
		private static string GetServerNameOnly(DatabaseServerType databaseServerType, string serverName)
		{
			string serverNameOnly = serverName;
			if (databaseServerType == DatabaseServerType.SqlServer)
			{
				serverNameOnly = serverName.Split(new char[1] { '\\' })[0];
			}
			else if (databaseServerType == DatabaseServerType.Oracle)
			{
				serverNameOnly = serverName.Split(new char[1] { ':' })[0];
			}
			return serverNameOnly;
		}

		private static bool RequestFullBackupSettings(DatabaseServerType databaseServerType, ServerConfigurationTypes serverType, string serverName, bool needMakeDatabaseBackup, bool needRequestNetworkCredentials, ref string fullBackupFileName, out string databaseBackupFormat, out bool makeDatabaseBackupCompression, out string login, out string password, out string physicalPath, out string networkPath, out string oracleHome)
		{
			return OpenRequestFullBackupSettings(databaseServerType, serverType, serverName, needMakeDatabaseBackup, needRequestNetworkCredentials, ref fullBackupFileName, out databaseBackupFormat, out makeDatabaseBackupCompression, out login, out password, out physicalPath, out networkPath, out oracleHome);
		}

		/// <summary>
		/// Lambdas cannot capture ref or out parameters, so the dialog writes into local copies on
		/// the UI thread, and the parameters are assigned from them afterwards. On cancel,
		/// fullBackupFileName keeps its input value and every out value is null or false.
		/// </summary>
		private static bool OpenRequestFullBackupSettings(DatabaseServerType databaseServerType, ServerConfigurationTypes serverType, string server, bool needMakeDatabaseBackup, bool needRequestNetworkCredentials, ref string fullBackupFileName, out string databaseBackupFormat, out bool makeDatabaseBackupCompression, out string login, out string password, out string physicalPath, out string networkPath, out string oracleHome)
		{
			bool isOk = false;
			string fullBackupFileNameCopy = fullBackupFileName;
			string databaseBackupFormatCopy = null;
			bool makeDatabaseBackupCompressionCopy = false;
			string loginCopy = null;
			string passwordCopy = null;
			string physicalPathCopy = null;
			string networkPathCopy = null;
			string oracleHomeCopy = null;
			Application.Current.Dispatcher.Invoke(delegate
			{
				isOk = FullBackupSettingsWindow.ShowDialog(databaseServerType, serverType, server, needMakeDatabaseBackup, needRequestNetworkCredentials, ref fullBackupFileNameCopy, out databaseBackupFormatCopy, out makeDatabaseBackupCompressionCopy, out loginCopy, out passwordCopy, out physicalPathCopy, out networkPathCopy, out oracleHomeCopy);
			});
			if (isOk)
			{
				fullBackupFileName = fullBackupFileNameCopy;
				databaseBackupFormat = databaseBackupFormatCopy;
				makeDatabaseBackupCompression = makeDatabaseBackupCompressionCopy;
				login = loginCopy;
				password = passwordCopy;
				physicalPath = physicalPathCopy;
				networkPath = networkPathCopy;
				oracleHome = oracleHomeCopy;
			}
			else
			{
				oracleHome = null;
				databaseBackupFormat = login = password = physicalPath = networkPath = null;
				makeDatabaseBackupCompression = false;
			}
			return isOk;
		}

		/// <summary>
		/// The database server writes its backup into a new GUID-named folder. physicalPath is that
		/// folder as the server sees it, and backupDirectoryPath is the same folder as this process
		/// reaches it. For a local server both are instancePath\&lt;guid&gt;.
		/// </summary>
		private void BackupDatabase(string zipArchiveFileFullName, ZipArchive zipArchive, ServerConfiguration applicationServerConfig, string instancePath)
		{
			using (DatabaseGateway databaseGateway = CreateDatabaseGateway(applicationServerConfig))
			{
				using (DatabaseInfo databaseInfo = CreateDatabaseInfo(databaseGateway, applicationServerConfig, _oracleHome))
				{
					string backupDirectoryName = Guid.NewGuid().ToString();
					string localPhysicalPath = instancePath;
					// Example: a remote SqlServer with remote path "D:\Bak" and network path
					// "\\srv\Bak" writes to "D:\Bak\<guid>", which is then read from
					// "\\srv\Bak\<guid>".
					string physicalPath = BuildBackupPhysicalPath(databaseInfo.DatabaseServer, _isLocalhost, localPhysicalPath, _remotePhysicalPath, backupDirectoryName);
					string backupDirectoryPath = BuildBackupDirectoryPath(databaseInfo.DatabaseServer, _isLocalhost, localPhysicalPath, _networkPath, backupDirectoryName);
					BackupParameters parameters = CreateBackupParameters(databaseInfo, physicalPath, _databaseBackupFormat, _makeDatabaseBackupCompression);
					Impersonation impersonation = null;
					DirectoryInfo directoryInfo = null;
					try
					{
						// For a remote server the following steps run under the credentials from
						// the dialog, so that the share folder can be created, read and deleted.
						if (!_isLocalhost)
						{
							impersonation = new Impersonation(_safeServerName, _login, _password);
							impersonation.Impersonate();
						}
						directoryInfo = Directory.CreateDirectory(backupDirectoryPath);
						directoryInfo.Attributes = FileAttributes.Hidden | FileAttributes.Directory;
						databaseInfo.BackupDatabase(parameters, CommonLoggerCollection.CreateEmpty());
						(from x in Directory.GetFiles(directoryInfo.FullName, "*.*", SearchOption.AllDirectories)
						select new FileInfo(x)).ForEach(delegate(FileInfo fi)
						{
							// Only the file name is kept under the Application folder; any
							// subfolder structure the backup tool created is flattened.
							zipArchive.CreateEntryFromFile(fi.FullName, Path.Combine(ServerConfigurationTypes.Application.EnumToString(), fi.Name));
						});
					}
					finally
					{
						// The temporary folder is removed while still impersonating, so the same
						// rights apply as when it was created. It stays null if creation failed.
						directoryInfo?.Delete(recursive: true);
						impersonation?.Dispose();
					}
				}
			}
		}

		private void BackupFiles(string zipArchiveFileFullName, ZipArchive zipArchive, FileServerConfiguration fileServerConfig)
		{
			foreach (Storage storage in fileServerConfig.Storages)
			{
				// This assumes storage.Path ends with storage.Name, so each entry keeps the
				// storage folder name onward. For example, "D:\Data\Store1" with name "Store1"
				// gives 14 - 6 = 8, and "D:\Data\Store1\a\b.txt" becomes "Store1\a\b.txt".
				int lengthToReplace = (storage.Path.Length - storage.Name.Length);
				string[] files = Directory.GetFiles(storage.Path, "*.*", SearchOption.AllDirectories);
				foreach (string f in files)
				{
					// Opening the file first makes an unreadable file throw before its entry is
					// created; the read handle stays open while CreateEntryFromFile copies it.
					using (File.OpenRead(f))
					{
						string entryName = Path.Combine(ServerConfigurationTypes.File.EnumToString(), f.Substring(lengthToReplace));
						zipArchive.CreateEntryFromFile(f, entryName);
					}
				}
			}
		}

		/// <summary>
		/// Oracle connects as SYS with the configured password, no database name and port 0. Other
		/// platforms use the configured database and port, with null credentials when Windows
		/// identity is configured.
		/// </summary>
		private static DatabaseGateway CreateDatabaseGateway(ServerConfiguration serverConfiguration)
		{
			string login;
			string password;
			string database;
			bool isOracle = false;
			if (serverConfiguration.Platform == DatabaseServerType.Oracle)
			{
				login = "SYS";
				password = serverConfiguration.Password;
				database = null;
				isOracle = true;
			}
			else
			{
				login = (serverConfiguration.UseWindowsIdentity ? null : serverConfiguration.Login);
				password = (serverConfiguration.UseWindowsIdentity ? null : serverConfiguration.Password);
				database = serverConfiguration.Database;
			}
			return DatabaseGateway.Create(serverConfiguration.Platform, serverConfiguration.Server, login, password, database, isOracle ? 0 : serverConfiguration.DatabasePort, 600);
		}

		/// <summary>
		/// Non-Oracle servers use the DatabaseInfo factory. Oracle builds an OracleDatabaseInfo
		/// from the gateway's connection data, the configured database and the Oracle home chosen
		/// in the dialog.
		/// </summary>
		private static DatabaseInfo CreateDatabaseInfo(DatabaseGateway databaseGateway, ServerConfiguration serverConfiguration, string serverHomePath = null)
		{
			if (databaseGateway.DatabaseServer != DatabaseServerType.Oracle)
			{
				return DatabaseInfo.CreateDatabaseInfo(databaseGateway);
			}
			return new OracleDatabaseInfo(databaseGateway.ServerName, databaseGateway.UserName, databaseGateway.Password, serverConfiguration.Database, databaseGateway.Password, 600)
			{
				ServerHomePath = serverHomePath
			};
		}

		private static string BuildBackupPhysicalPath(DatabaseServerType databaseServerType, bool localhost, string localPhysicalPath, string remotePhysicalPath, string backupDirectoryName)
		{
			return BuildBackupPath(databaseServerType, localhost, localPhysicalPath, remotePhysicalPath, backupDirectoryName);
		}

		private static string BuildBackupDirectoryPath(DatabaseServerType databaseServerType, bool localhost, string localPhysicalPath, string networkPath, string backupDirectoryName)
		{
			return BuildBackupPath(databaseServerType, localhost, localPhysicalPath, networkPath, backupDirectoryName);
		}

		/// <summary>
		/// PostgreSql always uses the local path, whether or not the server is local. Other
		/// platforms use the local path only for a local server, and the dialog's path otherwise.
		/// </summary>
		private static string BuildBackupPath(DatabaseServerType databaseServerType, bool localhost, string localPath, string nonLocalPath, string backupDirectoryName)
		{
			string path;
			if (databaseServerType == DatabaseServerType.PostgreSql)
			{
				path = localPath;
			}
			else if (localhost)
			{
				path = localPath;
			}
			else
			{
				path = nonLocalPath;
			}
			return Path.Combine(path, backupDirectoryName);
		}

		private static BackupParameters CreateBackupParameters(DatabaseInfo databaseInfo, string backupPhysicalPath, string databaseBackupFormat, bool makeDatabaseBackupCompression)
		{
			if (databaseInfo == null)
			{
				throw new ArgumentNullException("databaseInfo");
			}
			if (string.IsNullOrWhiteSpace(backupPhysicalPath))
			{
				throw new ArgumentNullException("backupPhysicalPath");
			}
			bool isPostgresql = databaseInfo.Platform == DatabaseServerType.PostgreSql;
			// The dialog's format string means a backup format for PostgreSql and a compression
			// option for other platforms. The compression flag applies only to non-PostgreSQL
			// platforms.
			BackupParameters backupParameters = new BackupParameters
			{
				BackupDatabase = true,
				RestoreDatabase = false,
				CanRestore = true,
				GatherStatistics = true,
				Path = backupPhysicalPath,
				BackupFormat = (isPostgresql ? databaseBackupFormat : string.Empty),
				BackupCompression = (!isPostgresql && makeDatabaseBackupCompression),
				BackupCompressionOption = (isPostgresql ? string.Empty : databaseBackupFormat)
			};
			// For Oracle the backup is addressed by the connecting user rather than by a database
			// name.
			if (databaseInfo.Platform == DatabaseServerType.Oracle)
			{
				backupParameters.DatabaseName = databaseInfo.User;
			}
			else
			{
				backupParameters.DatabaseName = databaseInfo.DatabaseName;
			}
			return backupParameters;
		}
	}
}
