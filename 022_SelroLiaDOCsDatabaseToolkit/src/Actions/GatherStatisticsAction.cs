using System.IO;

using SelroLia.DOCs.Common;

using SelroLia.DOCs.DatabaseToolkit.Properties;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	/// <summary>
	/// Gathers database statistics by calling GatherStatistics on the given DatabaseInfo with the
	/// backup parameters. A DirectoryNotFoundException is reported through OnFailed instead of
	/// propagating; any other exception propagates.
	/// </summary>
	public class GatherStatisticsAction : SetupAction
	{
		private BackupParameters _backup;
		private DatabaseInfo _database;

		public GatherStatisticsAction(BackupParameters backup, DatabaseInfo database)
		{
			_backup = backup;
			_database = database;
		}

		/// <summary>
		/// Overrides the parameterless Run, so no DatabaseSession is involved.
		/// </summary>
		public override void Run()
		{
			try
			{
				_database.GatherStatistics(_backup);
			}
			catch (DirectoryNotFoundException)
			{
				OnFailed(new ActionEventArgs(this));
			}
		}

		public override string ToString()
		{
			return string.Format(Properties.Resources.ObligatoryMaintenanceScriptsAction);
		}
	}
}
