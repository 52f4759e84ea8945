/*
 * Runs the database toolkit's setup steps against PostgreSQL. ScriptStep is a QueryAction that
 * hands back a fixed script, so any placeholder filling is up to QueryAction, with the step's name
 * and parameters passed to its base. SetupRoot is an empty DatabaseAction that owns the connection
 * and serves as Parent. The tests check substituted values, the order of events raised on the
 * parent, and that a failing script leaves no table behind. They also check that info about a
 * database that does not exist reports version 0, and which tables each table-list option returns.
 */
using System;
using System.Collections.Generic;
using Npgsql;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.DatabaseToolkit.Actions;
using SelroLia.DOCs.DatabaseToolkit.Enums;
using Xunit;
using static SelroLia.DOCs.Tests.Helpers.PostgreSql;

namespace SelroLia.DOCs.Tests.Part022
{
    /// <summary>
    /// The toolkit's setup steps on PostgreSQL: a query step fills in its placeholders and
    /// parameters and runs under its parent's connection in a session of its own, its events bubble
    /// up to the parent, and a failing step is rolled back; the database info of a missing
    /// database reports version 0.
    /// </summary>
    public class SetupActionsPostgreSqlTests
    {
        private sealed class ScriptStep : QueryAction
        {
            private readonly string _script;

            /// <summary>
            /// The "Test" value, the step name and the parameters all go to the QueryAction base.
            /// The name is what the event handlers see as Action.
            /// </summary>
            public ScriptStep(string script, string name, params string[] parameters) : base("Test", name, parameters)
            {
                _script = script;
            }

            /// <summary>
            /// The script is returned exactly as given, and the session argument is not used.
            /// </summary>
            protected override string GetQuery(DatabaseSession session) => _script;
        }

        private sealed class SetupRoot : DatabaseAction
        {
        }

        [Fact]
        public void QueryStepRunsWithPlaceholdersUnderParentAndRaisesEventsOnParent()
        {
            WithDatabase(name =>
            {
                var root = new SetupRoot();
                root.OpenConnection(DatabaseServerType.PostgreSql, "127.0.0.1", name, "postgres", "postgres", 5432);
                var events = new List<string>();
                // Handlers are attached to the root only, so any entry recorded here must have
                // been raised on the parent when the child step ran.
                root.Running += a => events.Add("running " + a.Action);
                root.Completed += a => events.Add("completed " + a.Action);
                root.Failed += a => events.Add("failed " + a.Action);
                try
                {
                    // Parameters "steps" and "7" fill {0} and {1}, and {DatabaseName} is expected
                    // to become the database name. That gives a table steps holding the row (7,
                    // name).
                    var create = new ScriptStep("CREATE TABLE {0} (Id int, Db varchar(100)); INSERT INTO {0} VALUES ({1}, '{DatabaseName}')", "create", "steps", "7") { Parent = root };
                    create.Run();

                    // SELECT 1/0 raises a division-by-zero error after CREATE TABLE has already
                    // run. The table can therefore only be missing later if the step's work was
                    // rolled back.
                    var failing = new ScriptStep("CREATE TABLE rolled_back (Id int); SELECT 1/0", "failing") { Parent = root };
                    Assert.ThrowsAny<Exception>(() => failing.Run());

                    // The failing step raises Running and then Failed, with no Completed, and the
                    // events from both steps arrive in run order.
                    Assert.Equal(new[] { "running create", "completed create", "running failing", "failed failing" }, events);
                }
                finally
                {
                    root.CloseConnection();
                }

                // A separate plain Npgsql connection checks what was actually committed,
                // independent of the toolkit.
                using (var connection = new NpgsqlConnection(ServerConnectionString + ";Database=" + name))
                {
                    connection.Open();
                    // Id, Db and steps were all created unquoted, so PostgreSQL folds them to
                    // lowercase both here and in the script. The result is "7 " followed by the
                    // database name.
                    using (var command = new NpgsqlCommand("SELECT Id::text || ' ' || Db FROM steps", connection))
                        Assert.Equal("7 " + name, command.ExecuteScalar());
                    // to_regclass returns NULL for a relation that does not exist, so true means
                    // the rolled-back table is gone.
                    using (var command = new NpgsqlCommand("SELECT to_regclass('rolled_back') IS NULL", connection))
                        Assert.True((bool)command.ExecuteScalar());
                }
            });
        }

        [Fact]
        public void MissingDatabaseHasVersionZeroAndDoesNotExist()
        {
            // This database is never created, so the test needs no cleanup.
            string name = "docs_db022_missing_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var info = new PostgreSqlDatabaseInfo("127.0.0.1", "postgres", "postgres", name))
            {
                Assert.Equal(0, info.DatabaseVersion);
                Assert.False(info.Exists);
            }
        }

        // The system tables asked for with the product tables list no other table of the database.
        [Fact]
        public void SystemAndProductTablesListLeavesOutOtherTables()
        {
            WithDatabase(name =>
            {
                // The quoted name keeps its capital letter and marks a table that no setup step
                // created.
                Execute(ServerConnectionString + ";Database=" + name, "CREATE TABLE " + PostgreSqlDatabaseGateway.DefaultSchema + ".\"Drawings\" (\"Id\" int)");
                var root = new SetupRoot();
                root.OpenConnection(DatabaseServerType.PostgreSql, "127.0.0.1", name, "postgres", "postgres", 5432);
                try
                {
                    // The combined system and product flags must list ParameterGroups but leave
                    // out Drawings. The UserTables option must include Drawings.
                    var tables = DatabaseTablesToolkit.ReadTablesList(root.Database, ReadTablesOptions.SystemTables | ReadTablesOptions.DocsTables);

                    Assert.Contains("ParameterGroups", tables);
                    Assert.DoesNotContain("Drawings", tables);
                    Assert.Contains("Drawings", DatabaseTablesToolkit.ReadTablesList(root.Database, ReadTablesOptions.UserTables));
                }
                finally
                {
                    root.CloseConnection();
                }
            });
        }

        /// <summary>
        /// Gives each job the name of a fresh database that has its schema, and drops the database
        /// after clearing pools, even when the job fails.
        /// </summary>
        private static void WithDatabase(Action<string> job)
        {
            string name = "docs_db022_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            Execute(ServerConnectionString, "CREATE DATABASE " + name);
            try
            {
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
