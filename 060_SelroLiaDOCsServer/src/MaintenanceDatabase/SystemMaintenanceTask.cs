using SelroLia.DOCs.Database;
using SelroLia.DOCs.ServerConfig;

using Logger = NLog.Logger;

namespace SelroLia.DOCs.Server.MaintenanceDatabase
{
    /// <summary>
    /// The last task of every maintenance run (the factory always adds it): records in the log
    /// that the run of the configured tasks on the database has finished.
    /// </summary>
    internal sealed class SystemMaintenanceTask : MaintenanceTask
    {
        private readonly TasksConfig _config;

        public SystemMaintenanceTask(DatabaseGateway database, Logger logger, TasksConfig config) : base(database, logger)
        {
            _config = config;
        }

        public override void RunTask()
        {
            _logger.Info($"Maintenance of '{_database.DatabaseName}' finished ({_config.Tasks})");
        }
    }
}
