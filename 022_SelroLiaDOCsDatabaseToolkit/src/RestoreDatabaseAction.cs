/*
 * Restores the database from a backup when the backup parameters allow it, reconnecting first if
 * the connection has dropped.
 */
using System.Data.Common;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseToolkit.Actions;

namespace SelroLia.DOCs.DatabaseToolkit
{
	public class RestoreDatabaseAction : SetupAction
	{
		private BackupParameters _backup;

		private DatabaseInfo _database;

		public RestoreDatabaseAction(BackupParameters backup, DatabaseInfo database)
		{
			_backup = backup;
			_database = database;
		}

		public override void Run()
		{
			ToolkitLogger.NLog.Trace(string.Format("{0}", "RestoreDatabaseAction"));
			ToolkitLogger.NLog.Trace(string.Format("Backup name: '{0}'", _backup.Name));
			ToolkitLogger.NLog.Trace(string.Format("Database name: '{0}'", _backup.DatabaseName));
			ToolkitLogger.NLog.Trace(string.Format("CanRestore: '{0}'", _backup.CanRestore));
            // With CanRestore false, the action only writes its trace lines and changes nothing.
            if (_backup.CanRestore)
            {
                // A disconnected gateway is reconnected through the DatabaseInfo wrapper before
                // RestoreDatabase is called.
                if (_database.Database.Disconnected)
                {
                    _database.Reconnect();
                }
                _database.RestoreDatabase(_backup);
            }
		}

		public override string ToString()
		{
			return string.Format(Properties.Resources.RestoringDatabaseBackup);
		}
	}
}
