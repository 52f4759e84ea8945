/*
 * Restores a database from a backup when the parameters allow it, reconnecting first if the
 * connection is down. It then clears the schema caches.
 */
using SelroLia.DOCs.Common.Log;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class RestoreDatabaseAction : SetupAction
	{
		private readonly BackupParameters _backup;
		private readonly DatabaseInfo _database;

		private readonly CommonLoggerCollection _executeProcessLoggers = CommonLoggerCollection.CreateEmpty();

		public RestoreDatabaseAction(BackupParameters backup, DatabaseInfo database, CommonLoggerCollection executeProcessLoggers = null)
		{
			_backup = backup;
			_database = database;
			
			if (executeProcessLoggers != null)
				_executeProcessLoggers = executeProcessLoggers;
		}

		public override void Run()
		{
			ActionLogger.Trace(nameof(RestoreDatabaseAction));
			ActionLogger.Trace("Backup name: '" + _backup.Name + "'");
			ActionLogger.Trace("Database name: '" + _backup.DatabaseName + "'");
			ActionLogger.Trace($"CanRestore: '{_backup.CanRestore}'");
			// When CanRestore is false, only the trace lines above are written.
			if (!_backup.CanRestore)
				return;

			// The restore needs a live connection, so a disconnected database is reconnected
			// before it starts.
			if (_database.Database.Disconnected)
				_database.Reconnect();

			_database.RestoreDatabase(_backup, _executeProcessLoggers);

			// The alias, column, table, index and key caches describe the schema as it was before
			// the restore. Clearing them makes later existence checks, such as the TableExistCache
			// calls in the other actions, query the restored database.
			PlatformAliasesCache.Instance.Clear();
			TableColumnsExistCache.Instance.Clear();
			TableExistCache.Instance.Clear();
			TableIndexExistsCache.Instance.Clear();
			TablePrimaryKeysCache.Instance.Clear();
		}

		public override string ActionComment => Texts.RestoringDatabaseBackup;
	}
}
