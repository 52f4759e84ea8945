/*
 * Builds and defines the database maintenance jobs. A factory turns a task configuration into an
 * ordered list of MaintenanceTask objects. Each job holds the shared database gateway and logger
 * and does all its work in RunTask. Configuration flags choose most jobs, but some also depend on
 * the server type or on a backup path being set, and one job is added every time. Most jobs open a
 * DatabaseInfo over the gateway for the length of one call and log any exception instead of
 * throwing it.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Common.Log;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.ServerConfig;
using SelroLia.DOCs.ServerResources;

using Logger = NLog.Logger;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.Server.MaintenanceDatabase
{
    /// <summary>
    /// Base of every job. The gateway and logger are set once at construction and used by the
    /// subclasses in RunTask.
    /// </summary>
    internal abstract class MaintenanceTask
    {
        protected readonly DatabaseGateway _database;
        protected readonly Logger _logger;

        public MaintenanceTask(DatabaseGateway database, Logger logger)
        {
            _database = database;
            _logger = logger;
        }

        public abstract void RunTask();
    }

    internal static class MaintenanceTaskFactory
    {
        /// <summary>
        /// The returned list has a fixed order: refresh accesses, rebuild indexes, disable unused
        /// indexes, gather statistics, shrink, backup, and the system task last. Example: the flags
        /// RegenerateIndexes and Backup, an empty BackupPath and a database that is not on SQL
        /// Server give only the rebuild task and the system task.
        /// </summary>
        public static List<MaintenanceTask> Create(DatabaseGateway database, Logger logger, TasksConfig taskConfig)
        {
            List<MaintenanceTask> maintenanceTasks = new List<MaintenanceTask>();

            if (taskConfig.Tasks.HasFlag(TaskType.RefreshAccesses))
                maintenanceTasks.Add(new RefreshAccessesTask(database, logger));

            if (taskConfig.Tasks.HasFlag(TaskType.RegenerateIndexes))
                maintenanceTasks.Add(new RebuildDatabaseIndexesTask(database, logger));

            // No flag drives this job. It is added for a SQL Server database whenever the
            // gateway-wide AllowDisableInefficientIndexes switch is on.
            if (database.DatabaseServer == SelroLia.DOCs.Common.DatabaseServerType.SqlServer && SqlDatabaseGateway.AllowDisableInefficientIndexes)
                maintenanceTasks.Add(new DisableUnusedIndexesTask(database, logger));

            // Statistics are written to a file under BackupPath. So the job is left out when no
            // path is set, or when the server is not SQL Server, even if its flag is set.
            if (database.DatabaseServer == SelroLia.DOCs.Common.DatabaseServerType.SqlServer
                && taskConfig.Tasks.HasFlag(TaskType.GatherStatistics)
                && !string.IsNullOrEmpty(taskConfig.BackupPath))
            {
                maintenanceTasks.Add(new GatherStatisticsTask(database, logger, taskConfig.BackupPath));
            }

            if (taskConfig.Tasks.HasFlag(TaskType.Shrink))
                maintenanceTasks.Add(new ShrinkDatabaseTask(database, logger));

            if (taskConfig.Tasks.HasFlag(TaskType.Backup) && !string.IsNullOrEmpty(taskConfig.BackupPath))
                maintenanceTasks.Add(new BackupTask(database, logger, taskConfig));

            // Added whatever the configuration says, so the returned list is never empty.
            maintenanceTasks.Add(new SystemMaintenanceTask(database, logger, taskConfig));
            return maintenanceTasks;
        }
    }

    internal sealed class BackupTask : MaintenanceTask
    {
        private readonly TasksConfig _config;

        public BackupTask(DatabaseGateway database, Logger logger, TasksConfig config) : base(database, logger)
        {
            _config = config;
        }

        public override void RunTask()
        {
            try
            {
                // Trailing backslashes are removed, so "D:\Backup\" and "D:\Backup" give the same
                // path.
                string path = _config.BackupPath.TrimEnd('\\');
                string backupFormat = _config.BackupFormat;
                bool compress = _config.BackupCompression;

                using (DatabaseInfo databaseInfo = DatabaseInfo.CreateDatabaseInfo(_database))
                {
                    string backupCompressionOption = _config.BackupCompressionOption;

                    BackupParameters backupParameters = new BackupParameters
                    {
                        Path = path,
                        DatabaseName = _database.DatabaseName,

                        BackupFormat = backupFormat,
                        BackupCompression = compress,
                        BackupCompressionOption = backupCompressionOption
                    };

                    // Messages from the backup go into this task's logger with the Info level.
                    CommonLoggerCollection loggers = new CommonLoggerCollection(
                        new NLogCommonLogger(global::NLog.LogLevel.Info, _logger));

                    databaseInfo.BackupDatabase(backupParameters, loggers);
                }
            }
            catch (Exception exception)
            {
                // Any failure is logged here and RunTask returns normally.
                _logger.Error(exception, Strings.Texts.BackupError);
            }
        }
    }

    internal sealed class DisableUnusedIndexesTask : MaintenanceTask
    {
        public DisableUnusedIndexesTask(DatabaseGateway database, Logger logger) : base(database, logger)
        {
        }

        public override void RunTask()
        {
            try
            {
                // The ineffective indexes are read before the server type is checked; a null list
                // means nothing is disabled.
                System.Collections.Generic.List<InefficentIndexInfo> ineffectiveIndexesList = IndexesToolkit.ReadIneffectiveIndexesListSqlServer(_database, _database.DatabaseName);
                if (_database.DatabaseServer == SelroLia.DOCs.Common.DatabaseServerType.SqlServer && ineffectiveIndexesList != null)
                    IndexesToolkit.DisableIneffectiveIndexesSqlServer(_database, _database.DatabaseName, ineffectiveIndexesList, true);
            }
            catch (Exception exception)
            {
                _logger.Error(exception, Strings.Texts.IndexRegenerationError);
            }
        }
    }

    internal sealed class GatherStatisticsTask : MaintenanceTask
    {
        private readonly string _path;

        public GatherStatisticsTask(DatabaseGateway database, Logger logger, string path) : base(database, logger)
        {
            _path = path;
        }

        public override void RunTask()
        {
            // Nothing is caught here, so a failure while collecting or writing the statistics
            // reaches the caller of RunTask.
            DatabaseStatisticsCollector.CollectDatabaseStatisticsToFile(_database, _database.DatabaseName, _path);
        }
    }

    internal sealed class RebuildDatabaseIndexesTask : MaintenanceTask
    {
        public RebuildDatabaseIndexesTask(DatabaseGateway database, Logger logger) : base(database, logger)
        {
        }

        public override void RunTask()
        {
            try
            {
                // The database name is logged first, so a following error entry can be matched to
                // the database.
                _logger.Info(Strings.Texts.IndexRegeneration + ": " + _database.DatabaseName);

                using (DatabaseInfo databaseInfo = DatabaseInfo.CreateDatabaseInfo(_database))
                    databaseInfo.RebuildIndexes();
            }
            catch (Exception exception)
            {
                _logger.Error(exception, Strings.Texts.IndexRegenerationError);
            }
        }
    }

    internal sealed class RefreshAccessesTask : MaintenanceTask
    {
        public RefreshAccessesTask(DatabaseGateway database, Logger logger) : base(database, logger)
        {
        }

        public override void RunTask()
        {
            try
            {
                // The name is logged before the refresh; any failure is logged with its own
                // message and not thrown.
                _logger.Info(Strings.Texts.RefreshingAccessRightsCache + ": " + _database.DatabaseName);

                using (DatabaseInfo databaseInfo = DatabaseInfo.CreateDatabaseInfo(_database))
                    databaseInfo.RefreshAccesses();
            }
            catch (Exception exception)
            {
                _logger.Error(exception, Strings.Texts.RefreshAccessesError);
            }
        }
    }

    internal sealed class ShrinkDatabaseTask : MaintenanceTask
    {
        public ShrinkDatabaseTask(DatabaseGateway database, Logger logger) : base(database, logger)
        {
        }

        public override void RunTask()
        {
            try
            {
                // The database is shrunk by the name the gateway reports; a failure is logged and
                // not thrown.
                _logger.Info(Strings.Texts.ShrinkingDatabase + ": " + _database.DatabaseName);

                using (DatabaseInfo databaseInfo = DatabaseInfo.CreateDatabaseInfo(_database))
                    databaseInfo.ShrinkDatabase(_database.DatabaseName);
            }
            catch (Exception exception)
            {
                _logger.Error(exception, Strings.Texts.ShrinkError);
            }
        }
    }
}
