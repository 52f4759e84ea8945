/*
 * Builds and runs a setup application whose action group opens a database connection, runs the
 * structured-document RTF-to-HTML action and closes the connection. When backup is enabled, the
 * database exists and it supports backup and restore, a nested backup group is appended. For
 * PostgreSQL that group opens and closes a connection before backing up. With the drop-database
 * switch on and a local server, it also backs up files.
 */
using ServerSetup.Console;
using SelroLia.DOCs.Common.Log;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.ServerResources.Strings;
using SelroLia.DOCs.ServerSetup.Actions;

namespace SelroLia.DOCs.StructuredDocumentsRtfHtmlConverter
{
	class Program
	{
		private static void Main(string[] args)
		{
			new ServerSetupStructuredDocumentsApplication().Run(args);
		}
	}

	/// <summary>
	/// Приложение для установки пакета.
	/// </summary>
	public class ServerSetupStructuredDocumentsApplication : ServerSetupApplication
	{
		protected override SetupActionGroup CreateSetupActionGroup(SetupConfiguration settings, DatabaseInfo databaseInfo, CommonLoggerCollection executeProcessLoggers)
		{
			base.CreateSetupActionGroup(settings, databaseInfo, executeProcessLoggers);

			var setup = new SetupActionGroup(Texts.Loading + "...");

			setup.Add(new DelegateAction(delegate
				{
					// For Oracle the login uses the database name as user and the database
					// password; other platforms use the configured user and password.
					setup.OpenConnection(Settings.Database.Platform, Settings.Database.Server, Settings.Database.DatabaseName,
						Settings.Database.Platform != SelroLia.DOCs.Common.DatabaseServerType.Oracle ? Settings.Database.User : Settings.Database.DatabaseName,
						Settings.Database.Platform != SelroLia.DOCs.Common.DatabaseServerType.Oracle ? Settings.Database.Password : Settings.Database.DatabasePassword,
						Settings.Database.Port);
				}, Texts.OpeningConnection));

			// The conversion is placed between the open and close steps.
			setup.Add(new StructuredDocumentsRtfToHtmlAction());

			setup.Add(new DelegateAction(setup.CloseConnection, ""));

			if (Settings.Backup.BackupDatabase && databaseInfo.Exists && databaseInfo.IsBackupRestoreSupported)
			{
				SetupActionGroup backup;
				// Only PostgreSQL gets the extra open and close steps, done through the outer
				// group, before the backup action.
				if (databaseInfo.DatabaseServer != SelroLia.DOCs.Common.DatabaseServerType.PostgreSql)
				{
					backup = new SetupActionGroup(Texts.BackupDatabase, true);
					backup.Add(new BackupDatabaseAction(Settings.Backup, databaseInfo, executeProcessLoggers));
				}
				else
				{
					backup = new SetupActionGroup(Texts.BackupDatabase, true);
					backup.Add(new DelegateAction(delegate
					{
						setup.OpenConnection(Settings.Database.Platform, Settings.Database.Server, Settings.Database.DatabaseName,
							Settings.Database.Platform != SelroLia.DOCs.Common.DatabaseServerType.Oracle ? Settings.Database.User : Settings.Database.DatabaseName,
							Settings.Database.Platform != SelroLia.DOCs.Common.DatabaseServerType.Oracle ? Settings.Database.Password : Settings.Database.DatabasePassword,
							Settings.Database.Port);
					}, Texts.OpeningConnection));
					backup.Add(new DelegateAction(setup.CloseConnection, ""));
					backup.Add(new BackupDatabaseAction(Settings.Backup, databaseInfo, executeProcessLoggers));
				}

				var backupFiles = backup;

				// File backup is added only when dropping the database is switched on and the
				// server is local.
				if (Settings.Switches.DropDatabase && databaseInfo.IsServerLocal)
				{
					backupFiles.Add(new BackupFilesAction(Settings.Backup));
				}

				// The backup group is added after the close-connection step, so it comes after the
				// conversion.
				setup.Add(backupFiles);
			}

			return setup;
		}
	}
}
