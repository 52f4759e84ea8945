/*
 * Runs the setup's table, data, function and version steps against throwaway PostgreSQL databases
 * and checks the results with direct queries. WithDatabase creates a uniquely named database with
 * the default schema and passes its name to a test. RunSteps opens one connection on a bare root
 * action, runs each step in order with that root as its Parent, and closes the connection
 * afterwards. Query and Execute from the shared helper read the database outside that setup
 * connection. The last test instead lets PostgreSqlDatabaseInfo create and drop its own database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Npgsql;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.Server.Common.Validators;
using SelroLia.DOCs.ServerSetup.Actions;
using Xunit;
using static SelroLia.DOCs.Tests.Helpers.PostgreSql;

namespace SelroLia.DOCs.Tests.Part068
{
    /// <summary>
    /// The schema, system data and PostgreSQL scripts shipped in 057, run through the setup's own
    /// actions: the database and its schema are created and dropped, each system table is made from
    /// its structure with its initial rows, the stored logic is created and the version written by
    /// the setup is read back.
    /// </summary>
    public class SetupResourcesPostgreSqlTests
    {
        /// <summary>
        /// An empty action used only as the Parent of the steps and as the owner of the connection
        /// they share.
        /// </summary>
        private sealed class SetupRoot : SetupAction
        {
        }

        [Fact]
        public void EverySystemTableIsCreatedFromItsStructure()
        {
            WithDatabase(name =>
            {
                // Every enum member except Count is expected to name a system table.
                var tables = Enum.GetValues(typeof(SystemTables)).Cast<SystemTables>().Where(t => t != SystemTables.Count).ToList();
                RunSteps(name, tables.Select(t => (SetupAction)new CreateSystemTableAction(t)));

                var existing = new HashSet<string>(Query(name, "SELECT lower(table_name) FROM information_schema.tables WHERE table_schema = 'dbo'").Select(r => (string)r[0]));
                // Both sides are lower-cased, table_name on the server and each enum name here, so
                // case differences in the structures do not matter. The list of enum names without
                // a matching table must be empty.
                Assert.Empty(tables.Select(t => t.ToString()).Where(t => !existing.Contains(t.ToLowerInvariant())));
            });
        }

        [Fact]
        public void InitializationRowsLandInTheNewTable()
        {
            WithDatabase(name =>
            {
                RunSteps(name, new SetupAction[] { new CreateSystemTableAction(SystemTables.MailFolders) });

                var guids = Query(name, "SELECT \"Guid\" FROM dbo.\"MailFolders\"").Select(r => (Guid)r[0]).ToList();
                // Except keeps the folder Guids that the table lacks, so every Guid from
                // GetFolders must be present. Extra rows in the table would not fail the test.
                Assert.Empty(SelroLia.DOCs.Common.Mail.MailFolders.GetFolders().Except(guids));
            });
        }

        [Fact]
        public void NewDatabaseReportsTheVersionTheSetupWrote()
        {
            WithDatabase(name =>
            {
                var engine = SelroLia.DOCs.Database.Extensions.DatabaseServerTypeExtension.GetDatabaseEngine(DatabaseServerType.PostgreSql);
                // The steps run in this order: the updates history table, the scalar functions,
                // then the query that writes DatabaseVersion 180003001.
                RunSteps(name, new SetupAction[]
                {
                    new CreateSystemTableAction(SystemTables.UpdatesHistory),
                    SetupActionGroupFactory.CreateSetupActionGroup<ScalarFunctions>(9, "Programmability.Functions.Scalar", engine),
                    new QueryAction("Update.UpdateDatabaseVersion", SqlValidatorMode.None, "version") { DatabaseVersion = "180003001" },
                });

                // The version is read back through a separate PostgreSqlDatabaseInfo connection.
                // The test expects the integer 180003001 and, derived from it, the program version
                // 18.0.3.0.
                using (var info = new PostgreSqlDatabaseInfo("127.0.0.1", "postgres", "postgres", name))
                {
                    Assert.Equal(180003001, info.DatabaseVersion);
                    Assert.Equal(new Version(18, 0, 3, 0), info.ProgramVersion);
                }
            });
        }

        [Fact]
        public void ClassWithoutSchemeTakesItsBaseClassStages()
        {
            WithDatabase(name =>
            {
                var engine = SelroLia.DOCs.Database.Extensions.DatabaseServerTypeExtension.GetDatabaseEngine(DatabaseServerType.PostgreSql);
                var tables = Enum.GetValues(typeof(SystemTables)).Cast<SystemTables>().Where(t => t != SystemTables.Count);
                // Every system table is created before the table functions and the rebuilt
                // f_GetClassStages, and the Classes table is then filled directly below.
                RunSteps(name, tables.Select(t => (SetupAction)new CreateSystemTableAction(t)).Concat(new SetupAction[]
                {
                    SetupActionGroupFactory.CreateSetupActionGroup<TableFunctions>(30, "Programmability.Functions.Table", engine),
                    // The update run drops and rebuilds the function by its PostgreSQL signature.
                    new HiddenQueryAction("Setup.DropFunction", SqlValidatorMode.None, "f_GetClassStages", "integer"),
                    new UpdateFunctionAction<TableFunctions>(TableFunctions.f_GetClassStages, "Programmability.Functions.Table", engine),
                }));

                // Class 1 in group 5 has scheme 7 and stage 3. Class 2, also in group 5, has base
                // class 1 and a null scheme and stage. Class 3 belongs to group 6. RETURNING 0
                // makes the insert return rows, like the other calls to Query.
                Query(name, "INSERT INTO dbo.\"Classes\" (\"PK\", \"GroupID\", \"BaseClassID\", \"SchemeID\", \"DefaultStageID\") VALUES (1, 5, 0, 7, 3), (2, 5, 1, NULL, NULL), (3, 6, 0, 8, 4) RETURNING 0");
                var rows = Query(name, "SELECT \"ClassID\", \"SchemeID\", \"DefaultStageID\" FROM dbo.f_GetClassStages(5) ORDER BY 1");

                // For group 5 the expected rows are "1 7 3" and "2 7 3". Class 2 takes 7 and 3
                // from its base class, and class 3 is left out.
                Assert.Equal(new[] { "1 7 3", "2 7 3" }, rows.Select(r => string.Join(" ", r)).ToArray());
            });
        }

        [Fact]
        public void DatabaseIsCreatedWithItsSchemaAndDropped()
        {
            // This test does not use WithDatabase, because CreateDatabase is the step under test
            // and the database must not exist beforehand.
            string name = "docs_db068c_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            try
            {
                using (var info = new PostgreSqlDatabaseInfo("127.0.0.1", "postgres", "postgres", name))
                {
                    // CreateDatabase returns true, and the new database must already contain the
                    // dbo schema when it is queried by name.
                    Assert.True(info.CreateDatabase());
                    Assert.Single(Query(name, "SELECT nspname::text FROM pg_namespace WHERE nspname = 'dbo'"));
                    // DropDatabase is given an empty logger. Afterwards the postgres database must
                    // show no row for the name in pg_database.
                    Assert.True(info.DropDatabase(SelroLia.DOCs.Common.Log.CommonLoggerCollection.CreateEmpty()));
                }
                Assert.Empty(Query("postgres", "SELECT 1 FROM pg_database WHERE datname = '" + name + "'"));
            }
            finally
            {
                // Clearing the pools and running DROP DATABASE IF EXISTS cleans up even if an
                // assertion failed before DropDatabase ran.
                NpgsqlConnection.ClearAllPools();
                Execute(ServerConnectionString, "DROP DATABASE IF EXISTS " + name);
            }
        }

        private static void RunSteps(string name, IEnumerable<SetupAction> steps)
        {
            var root = new SetupRoot();
            root.OpenConnection(DatabaseServerType.PostgreSql, "127.0.0.1", name, "postgres", "postgres", 5432);
            try
            {
                foreach (var step in steps)
                {
                    // Each step is attached to the root before it runs. If a step throws, the
                    // later steps do not run, but the finally block still closes the connection.
                    step.Parent = root;
                    step.Run();
                }
            }
            finally
            {
                root.CloseConnection();
            }
        }

        private static void WithDatabase(Action<string> job)
        {
            string name = "docs_db068s_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            Execute(ServerConnectionString, "CREATE DATABASE " + name);
            try
            {
                // The setup steps expect the default schema to exist, so it is created before the
                // job runs.
                Execute(ServerConnectionString + ";Database=" + name, "CREATE SCHEMA " + PostgreSqlDatabaseGateway.DefaultSchema);
                job(name);
            }
            finally
            {
                NpgsqlConnection.ClearAllPools();
                Execute(ServerConnectionString, "DROP DATABASE IF EXISTS " + name);
            }
        }

    }
}
