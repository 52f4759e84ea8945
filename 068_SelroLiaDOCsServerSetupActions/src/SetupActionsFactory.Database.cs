/*
 * Adds database maintenance actions to a SetupActionGroup. Most of them are
 * MaintenanceScriptsAction entries from the Maintenance.Optimization set, picked by platform and
 * by the database version in configuration.Context. Apart from CreateTemplateActions, each script
 * is tied to a version check. The check passes below a fixed threshold, at or below it in
 * OptimizeUsingInStructuresIndexesStage1, or at exactly 0 in AddRequiredMaintenanceActions. That
 * method also recreates two index-maintenance procedures and always ends by calling
 * AddMaintenanceEveryTimeActions.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.Server.Common.Validators;
using SelroLia.DOCs.Database.Objects;
using SelroLia.DOCs.ServerSetup.Actions.Extensions;
using DatabaseEngine = SelroLia.DOCs.Database.DatabaseEngine;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    internal static class MaintenanceActionsFactory
    {
        internal static void CreateTemplateActions(SetupActionGroup actions)
        {
            actions.Add(new MaintenanceScriptsAction("Maintenance.Optimization", 0));
        }

        internal static void CreateXmlOptimizationActions(SetupConfiguration configuration, SetupActionGroup actions)
        {
            if (configuration.Context.DatabaseVersion < 15006 && configuration.Database.Platform == DatabaseServerType.SqlServer)
            {
                actions.Add(new MaintenanceScriptsAction("Maintenance.Optimization", 9, 12));
            }

        }

        internal static void CreateAvoidDeadlocksActions(SetupConfiguration configuration, SetupActionGroup actions)
        {
            bool isMSSql = configuration.Database.Platform == DatabaseServerType.SqlServer;
            bool isPostgreSql = configuration.Database.Platform == DatabaseServerType.PostgreSql;

            // The & on two bools evaluates both sides but gives the same result as &&. A SQL
            // Server database at 15014 gets both script 15 and script 16, while one at 15015 gets
            // only 16.
            if (configuration.Context.DatabaseVersion < 15015 & isMSSql)
            {
                actions.Add(new MaintenanceScriptsAction("Maintenance.Optimization", 15));
            }

            if (configuration.Context.DatabaseVersion < 15016 & isMSSql)
            {
                actions.Add(new MaintenanceScriptsAction("Maintenance.Optimization", 16));
            }

            // PostgreSQL uses its own threshold and script: below 15017 it gets script 14.
            if (configuration.Context.DatabaseVersion < 15017 & isPostgreSql)
            {
                actions.Add(new MaintenanceScriptsAction("Maintenance.Optimization", 14));
            }
        }

        /// <summary>
        /// Drops both index procedures before creating them again. On PostgreSQL,
        /// Maintenance_CreateIndex is dropped as taking four varchar arguments.
        /// </summary>
        internal static void AddRequiredMaintenanceActions(SetupConfiguration configuration, SetupActionGroup actions)
        {
            DatabaseEngine databaseEngine = configuration.Database.Platform.GetDatabaseEngine();
            bool isMSSql = configuration.Database.Platform == DatabaseServerType.SqlServer;
            bool isPostgreSql = configuration.Database.Platform == DatabaseServerType.PostgreSql;

            if (isMSSql || isPostgreSql)
            {
                actions.Add(new HiddenQueryAction("Setup.DropProcedure", SqlValidatorMode.None,  StoredProcedures.Maintenance_CreateLinksOptimizeIndexes.ToString(), ""));
                actions.Add(new HiddenQueryAction("Setup.DropProcedure", SqlValidatorMode.None, StoredProcedures.Maintenance_CreateIndex.ToString(), isPostgreSql ? "varchar, varchar, varchar, varchar" : ""));

                actions.Add(new CreateDatabaseObjectAction<StoredProcedures>(StoredProcedures.Maintenance_CreateIndex, "Programmability.StoredProcedures", databaseEngine, ""));
                actions.Add(new CreateDatabaseObjectAction<StoredProcedures>(StoredProcedures.Maintenance_CreateLinksOptimizeIndexes, "Programmability.StoredProcedures", databaseEngine, ""));
            }

            // A database at version 0 gets the Maintenance.Optimization script action with no
            // script numbers given.
            if (configuration.Context.DatabaseVersion == 0)
            {
                actions.Add(new MaintenanceScriptsAction("Maintenance.Optimization"));
            }

            // Техническое обновление всегда
            AddMaintenanceEveryTimeActions(configuration, actions);
        }

        internal static void AddMaintenanceEveryTimeActions(SetupConfiguration configuration, SetupActionGroup actions)
        {
            DatabaseDelegateActions.Add(actions);

            actions.Add(new RebuildParameterGroupIndexesAction());
        }

        internal static void OptimizeUsingInStructuresIndexesStage1(SetupConfiguration configuration, SetupActionGroup actions)
        {
            // Compared with <=, so a database at exactly 170400033 still gets script 32.
            if (configuration.Context.DatabaseVersion <= 170400033)
            {
                actions.Add(new MaintenanceScriptsAction("Maintenance.Optimization", 32));
            }
        }

        internal static void OptimizeOracleReferences(SetupConfiguration configuration, SetupActionGroup actions)
        {
            bool nonSupportedFeaturesCheck =
                configuration.Database.Platform == DatabaseServerType.Oracle;

            // Only Oracle databases below 170200010 get script 27; nonSupportedFeaturesCheck is
            // just the platform test.
            if (configuration.Context.DatabaseVersion < 170200010 & nonSupportedFeaturesCheck)
            {
                actions.Add(new MaintenanceScriptsAction("Maintenance.Optimization", 27));
            }
        }
    }
}
