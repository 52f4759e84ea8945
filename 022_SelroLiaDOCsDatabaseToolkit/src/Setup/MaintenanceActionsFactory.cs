/*
 * Queues database maintenance steps chosen by platform and by the database version held in the
 * setup context. Each method appends to the caller's SetupActionGroup and returns, keeping no
 * state. The version checks select one-off optimization script actions.
 * AddMaintenanceEveryTimeActions drops and recreates two maintenance procedures and always appends
 * the every-time script action.
 */
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseToolkit.Actions;
using SelroLia.DOCs.DatabaseToolkit.Checking;
using SelroLia.DOCs.DatabaseToolkit.Properties;
using SelroLia.DOCs.Directories;
using SelroLia.DOCs.FileServer;
using SelroLia.DOCs.Model.FileServerConfig.DatabaseProviderSettings;
using SelroLia.DOCs.Model.FileServerConfig.MSSQL;
using SelroLia.DOCs.Model.FileServerConfig.ORACLE;

namespace SelroLia.DOCs.DatabaseToolkit.Setup
{
    internal static class MaintenanceActionsFactory
    {
        /// <summary>
        /// Only SQL Server databases below 15006 get this step. For example, 15005 on SQL Server
        /// qualifies, while 15006, or any PostgreSQL database, does not. The values 9 and 12 are
        /// passed with the script location.
        /// </summary>
        internal static void CreateXmlOptimizationActions(SetupConfiguration configuration, SetupActionGroup actions)
        {
            if (configuration.Context.DatabaseVersion < 15006 && configuration.Database.Platform == DatabaseServerType.SqlServer)
            {
                actions.Add(
                    new MaintenanceScriptsAction(
                        "Maintenance.Optimization", 
                        9, 12));
            }
        }

        internal static void CreateAvoidDeadlocksActions(SetupConfiguration configuration, SetupActionGroup actions)
        {
            var isMsSql = configuration.Database.Platform == DatabaseServerType.SqlServer;
            var isPostgreSql = configuration.Database.Platform == DatabaseServerType.PostgreSql;

            // Example: a SQL Server database at 15014 gets actions for both 15 and 16, at 15015
            // only 16, and at 15016 neither. A PostgreSQL database below 15017 gets only 14.
            if (configuration.Context.DatabaseVersion < 15015 && isMsSql)
                actions.Add(
                    new MaintenanceScriptsAction(
                        "Maintenance.Optimization", 15));

            if (configuration.Context.DatabaseVersion < 15016 && isMsSql)
                actions.Add(
                    new MaintenanceScriptsAction(
                        "Maintenance.Optimization", 16));
            
            if (configuration.Context.DatabaseVersion < 15017 && isPostgreSql)
                actions.Add(
                    new MaintenanceScriptsAction(
                        "Maintenance.Optimization", 14));
        }

        /// <summary>
        /// For SQL Server and PostgreSQL, queues drops of the two maintenance procedures followed
        /// by their creation, so the drops come before the creates in the group. Other platforms
        /// get only the version-0 and every-time actions.
        /// </summary>
        internal static void AddMaintenanceEveryTimeActions(SetupConfiguration configuration, SetupActionGroup actions)
        {
            var engine = configuration.Database.Platform.GetDatabaseEngine();

            var isMsSql = configuration.Database.Platform == DatabaseServerType.SqlServer;
            var isPostgreSql = configuration.Database.Platform == DatabaseServerType.PostgreSql;

            if (isMsSql || isPostgreSql)
            {
                actions.Add(
                    new HiddenQueryAction("Setup.DropProcedure",
                        new[]
                        {
                            StoredProcedures.Maintenance_CreateLinksOptimizeIndexes.ToString(),
                            isPostgreSql
                                ? ""
                                : "",
                        }));
                
                // On PostgreSQL this procedure is identified by four varchar parameters.
                actions.Add(
                    new HiddenQueryAction(
                        "Setup.DropProcedure",
                        new []{
                            StoredProcedures.Maintenance_CreateIndex.ToString(), 
                            isPostgreSql 
                                ? "varchar, varchar, varchar, varchar"
                                : ""
                        }));

                actions.Add(
                    new CreateDatabaseObjectAction<StoredProcedures>(
                        StoredProcedures.Maintenance_CreateIndex, "Programmability.StoredProcedures", engine));

                actions.Add(
                    new CreateDatabaseObjectAction<StoredProcedures>(
                        StoredProcedures.Maintenance_CreateLinksOptimizeIndexes, "Programmability.StoredProcedures", engine));
            }
            
            // Version 0 adds a maintenance action with no script numbers. After it, whatever the
            // platform or version, the every-time action is appended with its Name from resources,
            // so this method always adds at least one action.
            if (configuration.Context.DatabaseVersion == 0)
                actions.Add(
                    new MaintenanceScriptsAction(
                        "Maintenance.Optimization"));
            
            //прогоняется при каждом запуске
            actions.Add(
                new MaintenanceScriptsAction(
                    "Maintenance.Optimization.EveryTimes")
                {
                    Name = Properties.Resources.ObligatoryMaintenanceScriptsAction,
                });
        }
    }
}
