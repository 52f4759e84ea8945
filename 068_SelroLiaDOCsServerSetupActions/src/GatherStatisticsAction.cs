/*
 * Setup step that passes the given backup parameters to DatabaseInfo.GatherStatistics. It
 * overrides the parameterless Run, so it receives no database session, and it reports the
 * obligatory maintenance scripts text as its comment.
 */
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class GatherStatisticsAction : SetupAction
    {
        private readonly BackupParameters _backup;
        private readonly DatabaseInfo _database;

        public GatherStatisticsAction(BackupParameters backup, DatabaseInfo database)
        {
            _backup = backup;
            _database = database;
        }

        public override void Run()
        {
            _database.GatherStatistics(_backup);
        }

        public override string ActionComment => Texts.ObligatoryMaintenanceScriptsAction;
    }
}
