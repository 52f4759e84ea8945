/*
 * Adds the database actions for system objects to SetupActionGroup objects: version updates,
 * stored logic, Oracle recompilation, update scripts, system tables and a set of special
 * functions, each chosen by configuration.Database.Platform. Most methods append into a group
 * passed by the caller, so the caller's order of calls fixes the order of actions;
 * CreateUpdateScriptActions and the object-group helpers return new groups instead. Oracle adds
 * packages and a compile group, table types are made only for SQL Server and PostgreSQL, and two
 * XML functions are rebuilt only on PostgreSQL.
 */
namespace SelroLia.DOCs.DatabaseToolkit.Setup
{
    using SelroLia.DOCs.Common.Extensions;
    using SelroLia.DOCs.DatabaseObjects;
    using SelroLia.DOCs.DatabaseToolkit.Actions;
    using SelroLia.DOCs.DatabaseToolkit.Properties;

    internal static class SystemLogicActionsFactory
    {
        /// <summary>
        /// Adds a hidden query; the database and program versions from Context are set on it only
        /// when overrideVersion is true, and otherwise stay unset on the action.
        /// </summary>
        internal static void CreateUpdateProgramVersionActions(SetupConfiguration configuration, SetupActionGroup actions, bool overrideVersion)
        {
            var action = new HiddenQueryAction("Update.UpdateProgramVersion");

            if (overrideVersion)
            {
                action.DatabaseVersion = configuration.Context.DatabaseVersion.ToString();
                action.ProgramVersion = configuration.Context.ProgramVersion.ToString();
            }

            actions.Add(action);
        }

        /// <summary>
        /// Same as the program-version step, but as a visible QueryAction titled with
        /// ChangingVersion.
        /// </summary>
        internal static void CreateUpdateDatabaseVersionActions(SetupConfiguration configuration, SetupActionGroup actions, bool overrideVersion)
        {
            var action = new QueryAction("Update.UpdateDatabaseVersion", Properties.Resources.ChangingVersion);

            if (overrideVersion)
            {
                action.DatabaseVersion = configuration.Context.DatabaseVersion.ToString();
                action.ProgramVersion = configuration.Context.ProgramVersion.ToString();
            }

            actions.Add(action);
        }

        /// <summary>
        /// Fixed order: Oracle packages (Oracle only), table types (SQL Server and PostgreSQL
        /// only), scalar functions, table functions, then stored procedures.
        /// </summary>
        internal static void CreateStoredLogicActions(SetupConfiguration configuration, SetupActionGroup actions)
        {
            CreateOraclePackagesActions(configuration, actions);
            CreateTableTypesActions(configuration, actions);
            CreateScalarFunctionsActions(configuration, actions);
            CreateTableFunctionsActions(configuration, actions);
            CreateSetupStoredProceduresActions(configuration, actions);
        }

        internal static void CreateOracleLogicActions(SetupConfiguration configuration, SetupActionGroup actions)
        {
            if (configuration.Database.Platform == DatabaseServerType.Oracle)
            {
                // Oracle recompiles everything in both function enums as FUNCTION, then the stored
                // procedures as PROCEDURE, inside one titled group; on any other platform nothing
                // is added.
                var group = new SetupActionGroup(Properties.Resources.CompilingFunctionsAndProcedures, true);
                group.Add(new OracleCompileAction<ScalarFunctions>("FUNCTION"));
                group.Add(new OracleCompileAction<TableFunctions>("FUNCTION"));
                group.Add(new OracleCompileAction<StoredProcedures>("PROCEDURE"));
                actions.Add(group);
            }
        }

        internal static SetupActionGroup CreateUpdateScriptActions(SetupConfiguration configuration)
        {
            var engine = configuration.Database.Platform.GetDatabaseEngine();

            // Builds a new update-script group for the platform's engine and passes along the
            // context's database version; the caller must add the returned group itself.
            return ActionsFactory.CreateDatabaseObjectActionGroup<UpdateScript>(Properties.Resources.UpdatingSystemObjects, true, 108, "", engine, configuration.Context.DatabaseVersion);
        }

        /// <summary>
        /// The group is attached first and filled afterwards, one CreateSystemTableAction for each
        /// SystemTable value cast from 0 through 90. This relies on those enum values being
        /// contiguous.
        /// </summary>
        internal static void CreateSystemTableActions(SetupConfiguration configuration, SetupActionGroup actions)
        {
            var group = new SetupActionGroup(Properties.Resources.CreatingTables);
            actions.Add(group);

            for (int i = 0; i < 91; i++)
            {
                group.Add(new CreateSystemTableAction((SystemTable)i));
            }
        }

        /// <summary>
        /// Drops six functions, recreates five through UpdateFunctionAction and creates
        /// f_GetTableRowsCount as a system function; PostgreSQL also drops and rebuilds two XML
        /// functions. On PostgreSQL each drop passes the argument type list because functions there
        /// are identified by name and argument types; other platforms get an empty string.
        /// </summary>
        internal static void CreateSpecialLogicActions(SetupConfiguration configuration, SetupActionGroup actions)
        {
            var engine = configuration.Database.Platform.GetDatabaseEngine();
            var databaseType = configuration.Database.Platform;
            bool isPostgreSQL = databaseType == DatabaseServerType.PostgreSql;

            // Example: f_GetTaskUsers gets "integer" on PostgreSQL and "" on every other platform.
            actions.Add(new HiddenQueryAction("Setup.DropFunction",
                ScalarFunctions.f_GetTaskUsers.EnumToString(),
                isPostgreSQL ? "integer" : ""));

            actions.Add(new HiddenQueryAction("Setup.DropFunction",
                TableFunctions.f_GetAttachmentUsers.EnumToString(),
                isPostgreSQL ? "integer,integer" : ""));

            actions.Add(new HiddenQueryAction("Setup.DropFunction",
                ScalarFunctions.f_GetMailItemCategories.EnumToString(),
                isPostgreSQL ? "integer,integer" : ""));

            actions.Add(new HiddenQueryAction("Setup.DropFunction",
                TableFunctions.f_GetClassStages.EnumToString(),
                isPostgreSQL ? "integer" : ""));

            actions.Add(new HiddenQueryAction("Setup.DropFunction",
                ScalarFunctions.f_GetTableRowsCount.EnumToString(),
                isPostgreSQL ? "varchar" : ""));

            actions.Add(new HiddenQueryAction("Setup.DropFunction",
                TableFunctions.f_GetClassUniqueIndexes.EnumToString(),
                isPostgreSQL ? "integer" : ""));


            actions.Add(new UpdateFunctionAction<ScalarFunctions>(ScalarFunctions.f_GetTaskUsers, "Programmability.Functions.Scalar", engine));
            actions.Add(new UpdateFunctionAction<TableFunctions>(TableFunctions.f_GetAttachmentUsers, "Programmability.Functions.Table", engine));
            actions.Add(new UpdateFunctionAction<ScalarFunctions>(ScalarFunctions.f_GetMailItemCategories, "Programmability.Functions.Scalar", engine));
            actions.Add(new UpdateFunctionAction<TableFunctions>(TableFunctions.f_GetClassStages, "Programmability.Functions.Table", engine));
            actions.Add(new UpdateFunctionAction<TableFunctions>(TableFunctions.f_GetClassUniqueIndexes, "Programmability.Functions.Table", engine));

            // Unlike the five before it, f_GetTableRowsCount is recreated through
            // CreateDatabaseObjectAction as RDBMSItemType.SystemFunction, after the drop above.
            actions.Add(new CreateDatabaseObjectAction<ScalarFunctions>(ScalarFunctions.f_GetTableRowsCount, "Programmability.Functions.Scalar", engine, "", RDBMSItemType.SystemFunction));

            if (isPostgreSQL)
            {
                actions.Add(new HiddenQueryAction("Setup.DropFunction",
                    ScalarFunctions.f_GetXMLAttributeValue.EnumToString(),
                    "varchar,xml"));

                actions.Add(new HiddenQueryAction("Setup.DropFunction",
                    TableFunctions.f_GetXMLNodeValues.EnumToString(),
                    "varchar,xml,varchar"));

                actions.Add(new UpdateFunctionAction<ScalarFunctions>(ScalarFunctions.f_GetXMLAttributeValue, "Programmability.Functions.Scalar", engine));
                actions.Add(new UpdateFunctionAction<TableFunctions>(TableFunctions.f_GetXMLNodeValues, "Programmability.Functions.Table", engine));
            }
        }

        private static void CreateOraclePackagesActions(SetupConfiguration configuration, SetupActionGroup actions)
        {
            if (configuration.Database.Platform == DatabaseServerType.Oracle)
            {
                actions.Add(new CreateOraclePackages());
            }
        }

        private static void CreateTableTypesActions(SetupConfiguration configuration, SetupActionGroup actions)
        {
            // Table types are created only for SQL Server and PostgreSQL, from the table-functions
            // script folder; Oracle and any other platform skip this step.
            if (configuration.Database.Platform == DatabaseServerType.SqlServer || configuration.Database.Platform == DatabaseServerType.PostgreSql)
            {
                var engine = configuration.Database.Platform.GetDatabaseEngine();

                actions.Add(ActionsFactory.CreateDatabaseObjectActionGroup<TableTypes>(1, @"Programmability.Functions.Table", engine));
            }
        }

        private static void CreateScalarFunctionsActions(SetupConfiguration configuration, SetupActionGroup actions)
        {
            var engine = configuration.Database.Platform.GetDatabaseEngine();

            actions.Add(ActionsFactory.CreateDatabaseObjectActionGroup<ScalarFunctions>(7, @"Programmability.Functions.Scalar", engine));
        }

        private static void CreateTableFunctionsActions(SetupConfiguration configuration, SetupActionGroup actions)
        {
            var engine = configuration.Database.Platform.GetDatabaseEngine();

            actions.Add(ActionsFactory.CreateDatabaseObjectActionGroup<TableFunctions>(24, @"Programmability.Functions.Table", engine));
        }

        private static void CreateSetupStoredProceduresActions(SetupConfiguration configuration, SetupActionGroup actions)
        {
            var engine = configuration.Database.Platform.GetDatabaseEngine();

            actions.Add(ActionsFactory.CreateDatabaseObjectActionGroup<StoredProcedures>(24, @"Programmability.StoredProcedures", engine));
        }
    }
}
