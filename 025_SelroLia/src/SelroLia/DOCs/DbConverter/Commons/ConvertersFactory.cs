/*
 * Builds the objects a database conversion needs. CreateDatabaseConverter accepts only SQL Server,
 * MySQL and PostgreSQL gateways and passes every argument on to a CommonDatabaseConverter.
 * CreateConfiguration builds a setup configuration that only sets up the database, with every
 * service turned off. LoadDatabaseDetails then replaces that configuration's preset context values
 * with values read from the live database, so it must run after CreateConfiguration.
 */
using System;
using System.Threading;

using DdxTablesInfoReader.Commons.Structure;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.ServerSetup.Actions;

namespace SelroLia.DOCs.DbConverter.Commons
{
	public static class ConvertersFactory
	{
		public static DatabaseConverter CreateDatabaseConverter
		(
			DatabaseGateway    database,
			CancellationToken  token,
			Int32              maxDegreeOfParallelism,
			DatabaseConverterOptions options,
			Action<ProgressChangedInfo> progress,
			Action<ProgressChangedInfo> localProgress,
			Func<string, bool> canConvertTable,
			DdxTablesInfoCache ddxTablesInfo,
			string  restoreFromTable = null,
			Int64   skipRows = 0,
			bool    preserveSourceDatabaseTablesStructure = false
		)
		{
			// Checked first because the platform test below reads database.DatabaseServer, which
			// would otherwise throw NullReferenceException.
			if (database == null)
				throw new ArgumentNullException(nameof(database));

			// Any platform outside these three reaches the throw expression, and the error message
			// holds the database name and the platform. The optional arguments pass through
			// unchanged, so the defaults (null restore table, zero skipped rows) reach the
			// converter as they are.
			return database.DatabaseServer.OneOf
			(
				DatabaseServerType.SqlServer,
				DatabaseServerType.MySql,
				DatabaseServerType.PostgreSql
			) ?
			new CommonDatabaseConverter(database, token, maxDegreeOfParallelism, options, progress, localProgress, canConvertTable, ddxTablesInfo, restoreFromTable, skipRows, preserveSourceDatabaseTablesStructure) :
			throw new PlatformNotSupportedException($"'{database.DatabaseName}': {database.DatabaseServer}");
		}

		public static SetupConfiguration CreateConfiguration(DatabaseGateway database)
		{
			var configuration = new SetupConfiguration();

			// Each service block is set not to install, start or uninstall, and its start mode is
			// Disabled, so running this configuration leaves the services alone.
			configuration.AppServerConfig.InstallServer = false;
			configuration.AppServerConfig.StartServer = false;
			configuration.AppServerConfig.UninstallServer = false;
			configuration.AppServerConfig.StartMode = SelroLia.DOCs.Common.Enums.ServiceStartMode.Disabled;

			configuration.FileServerConfig.InstallServer = false;
			configuration.FileServerConfig.StartServer = false;
			configuration.FileServerConfig.UninstallServer = false;
			configuration.FileServerConfig.StartMode = SelroLia.DOCs.Common.Enums.ServiceStartMode.Disabled;

			configuration.CachingFileServerConfig.InstallServer = false;
			configuration.CachingFileServerConfig.StartServer = false;
			configuration.CachingFileServerConfig.UninstallServer = false;
			configuration.CachingFileServerConfig.StartMode = SelroLia.DOCs.Common.Enums.ServiceStartMode.Disabled;

			configuration.EventServerConfig.InstallServer = false;
			configuration.EventServerConfig.StartServer = false;
			configuration.EventServerConfig.UninstallServer = false;
			configuration.EventServerConfig.StartMode = SelroLia.DOCs.Common.Enums.ServiceStartMode.Disabled;

			configuration.CachingFileServerConfig.InstallServer = false;
			configuration.CachingFileServerConfig.StartServer = false;
			configuration.CachingFileServerConfig.UninstallServer = false;
			configuration.CachingFileServerConfig.StartMode = SelroLia.DOCs.Common.Enums.ServiceStartMode.Disabled;

			// Backup restore is off, so the setup works on the database as it already exists.
			configuration.Backup.CanRestore = false;
			configuration.Backup.RestoreDatabase = false;

			// The connection is copied from the gateway, and its password fills both
			// DatabasePassword and Password.
			configuration.Database.Server = database.ServerName;
			configuration.Database.DatabaseName = database.DatabaseName;
			configuration.Database.DatabasePassword = database.Password;
			configuration.Database.Platform = database.DatabaseServer;
			configuration.Database.Port = database.Port;
			configuration.Database.User = database.UserName;
			configuration.Database.Password = database.Password;
			// An empty or null user name selects Windows identity; for example, UserName "" gives
			// true, and "sa" gives false.
			configuration.Database.UseWindowsIdentity = String.IsNullOrEmpty(database.UserName);

			// Of the switches, only SetupDatabase, RefreshAccesses, AllowSkipBackup and
			// SkipUndoCheckOutAction are true, so the setup updates the database and its accesses
			// and skips the backup and undo-checkout steps.
			configuration.Switches.AllowSkipBackup = true;
			configuration.Switches.DropDatabase = false;
			configuration.Switches.IsCustomSetup = false;
			configuration.Switches.LinkAdmin = false;
			configuration.Switches.RefreshAccesses = true;
			configuration.Switches.RestoreSettings = false;
			configuration.Switches.SetupAdminAccount = false;
			configuration.Switches.SetupApplicationServer = false;
			configuration.Switches.SetupDatabase = true;
			configuration.Switches.SetupEventService = false;
			configuration.Switches.SetupFileServer = false;
			configuration.Switches.SkipUndoCheckOutAction = true;
			configuration.Switches.StartServices = false;

			// This marks the database as existing. The fixed version is a starting value that
			// LoadDatabaseDetails replaces.
			configuration.Context.SelectedDatabaseExists = true;
			configuration.Context.DatabaseVersion = 180_003_000;
			// The setup description (ServerSetup.conf) the update actions read: the setup's own, beside
			// its assembly.
			configuration.Context.ConfigurationFilePath = DatabaseSetup.ConfigurationFilePath;

			return configuration;
		}

		/// <summary>
		/// Overwrites the four context values with values read from the database, including the
		/// version preset in CreateConfiguration.
		/// </summary>
		public static void LoadDatabaseDetails(DatabaseGateway database, SetupConfiguration configuration)
		{
			// The using block disposes the DatabaseInfo once the values are copied, so nothing
			// here keeps it open.
			using (DatabaseInfo info = DatabaseInfo.CreateDatabaseInfo(database))
			{
				configuration.Context.DatabaseVersion  = info.DatabaseVersion;
				configuration.Context.ProgramVersion   = info.ProgramVersion;
				configuration.Context.IsDocsDatabase   = info.IsDOCsDatabase;
				configuration.Context.IsServerLocal    = info.IsServerLocal;
			}			
		}
	}
}
