/*
 * Logs the parameters of a database backup and hands them to the database wrapper, which performs
 * the backup itself.
 */
using System.Data.Common;
using System.IO;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseToolkit.Actions;

namespace SelroLia.DOCs.DatabaseToolkit
{
	public class BackupDatabaseAction : SetupAction
	{
		private BackupParameters _backup;

		private DatabaseInfo _database;

		public BackupDatabaseAction(BackupParameters backup, DatabaseInfo database)
		{
			_backup = backup;
			_database = database;
		}

		public override void Run()
		{
			// Oracle backups are named from the database name through
			// OracleDatabaseInfo.BackupFileName, and other platforms use the name given in the
			// parameters. This name is written to the trace, while CreateBackup receives the whole
			// parameter object.
			string backupName = _database.Platform != DatabaseServerType.Oracle ? _backup.Name : OracleDatabaseInfo.BackupFileName(_backup.DatabaseName);
			ToolkitLogger.NLog.Trace(string.Format("{0}", "BackupDatabaseAction"));
            ToolkitLogger.NLog.Trace(string.Format("Backup name: '{0}'", backupName));
			ToolkitLogger.NLog.Trace(string.Format("Database name: '{0}'", _backup.DatabaseName));
			ToolkitLogger.NLog.Trace(string.Format("Path:          '{0}'", _backup.Path));
			ToolkitLogger.NLog.Trace(string.Format("CanRestore:    '{0}'", _backup.CanRestore));
			_database.CreateBackup(_backup);
		}

		public override string ToString()
		{
			return string.Format(Properties.Resources.BackupDatabase);
		}
	}
}
