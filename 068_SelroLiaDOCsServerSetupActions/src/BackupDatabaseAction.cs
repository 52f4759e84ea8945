/*
 * Backs up a database through its DatabaseInfo after tracing the backup parameters. Loggers passed
 * to the constructor receive the backup process output; when none are given, an empty collection
 * is used.
 */
using SelroLia.DOCs.Common.Log;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class BackupDatabaseAction : SetupAction
	{
		private readonly BackupParameters _backup;
		private readonly DatabaseInfo _database;

		private readonly CommonLoggerCollection _executeProcessLoggers = CommonLoggerCollection.CreateEmpty();

		public BackupDatabaseAction(BackupParameters backup, DatabaseInfo database, CommonLoggerCollection executeProcessLoggers = null)
		{
			_backup = backup;
			_database = database;
			
			if (executeProcessLoggers != null)
				_executeProcessLoggers = executeProcessLoggers;
		}

		public override void Run()
		{
			// Oracle uses a file name built from the database name and version, and every other
			// platform uses the name in the parameters. This name is only traced here, because
			// BackupDatabase receives the whole parameter object.
			string backupName = _database.Platform == Common.DatabaseServerType.Oracle ? OracleDatabaseInfo.BackupFileName(_backup.DatabaseName, _database.DatabaseVersion) : _backup.Name;

			ActionLogger.Trace(nameof(BackupDatabaseAction));
			ActionLogger.Trace("Backup name:   '" + backupName + "'");
			ActionLogger.Trace("Database name: '" + _backup.DatabaseName + "'");
			ActionLogger.Trace("Path:          '" + _backup.Path + "'");
			ActionLogger.Trace($"CanRestore:    '{_backup.CanRestore}'");

			_database.BackupDatabase(_backup, _executeProcessLoggers);
		}

		public override string ActionComment => Texts.BackupDatabase;
	}
}
