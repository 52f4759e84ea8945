/*
 * Runs access-setup steps against throwaway PostgreSQL databases and checks the rows and function
 * results they leave. WithSystemTables creates a uniquely named database with the default schema
 * and every SystemTables table except Count. It then builds a SetupConfiguration pointing at that
 * database, hands both to the test body, and drops the database even if the body throws. RunSteps
 * opens one connection on a bare SetupRoot, parents each step to it and runs the steps in the
 * given order, so later steps see what earlier ones wrote. Results are read back with the shared
 * Query helper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Npgsql;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.ServerSetup.Actions;
using Xunit;
using static SelroLia.DOCs.Tests.Helpers.PostgreSql;

namespace SelroLia.DOCs.Tests.Part068
{
    /// <summary>
    /// The access part of a new database on PostgreSQL as the create path makes it: the system access
    /// groups and windows imported from the files shipped beside the setup console, and the access-rights
    /// functions that AccessRightsActionsFactory queues, created from 057's PostgreSQL scripts.
    /// </summary>
    public class AccessSetupPostgreSqlTests
    {
        /// <summary>
        /// Memberless concrete subclass used only as the parent whose open connection the steps run
        /// under.
        /// </summary>
        private sealed class SetupRoot : SetupAction
        {
        }

        // tests/SelroLia.DOCs.Tests/bin/<Configuration> -> 070_ServerSetupConsole/ServerSetup/ru
        private static string ShippedSetupFolder => Path.GetFullPath(Path.Combine(
            AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "070_ServerSetupConsole", "ServerSetup", "ru"));

        [Fact]
        public void NewDatabaseGetsTheSystemAccessGroupsWithTheirCommands()
        {
            WithSystemTables((name, configuration) =>
            {
                RunSteps(name, new SetupAction[]
                {
                    new ImportAccessGroupsAction(ShippedSetupFolder, true, Array.Empty<Guid>()),
                    new ImportWindowsInCompatibilityModeAction(ShippedSetupFolder, configuration),
                });

                var guids = Query(name, "SELECT \"Guid\" FROM dbo.\"AccessGroups\"").Select(r => (Guid)r[0]).ToList();
                // Except leaves only the system group guids missing from the table, so an empty
                // result means all of them were imported; extra groups in the table do not fail
                // the check.
                Assert.Empty(SystemAccessGroups.GetGroups().Except(guids));

                // The administrators' system group allows the security administrator's command.
                var commands = Query(name, "SELECT c.\"CommandID\" FROM dbo.\"AccessGroupCommands\" c JOIN dbo.\"AccessGroups\" g ON g.\"PK\" = c.\"GroupID\" " +
                    "WHERE g.\"Guid\" = '" + SystemAccessGroups.SystemGroups.Administrate + "' AND c.\"Enable\" = 1").Select(r => (int)r[0]);
                Assert.Contains((int)AccessCommandId.SystemSecurityAdministrator, commands);

                // A new installation lists no window in compatibility mode.
                Assert.Empty(Query(name, "SELECT 1 FROM dbo.\"WindowsInCompatibilityMode\""));
            });
        }

        [Fact]
        public void ObjectWithOwnRulesTakesThemAndOtherObjectsTakeTheReferences()
        {
            WithSystemTables((name, configuration) =>
            {
                var group = new SetupActionGroup("access rights");
                // All three factory calls add their actions to the same group, which is then run
                // as a single step under the root.
                AccessRightsActionsFactory.AddPostgreARFunctionActions(configuration, group);
                AccessRightsActionsFactory.CreateSpecialARFunctionActions(configuration, group);
                AccessRightsActionsFactory.CreateARFunctionActions(configuration, group);
                RunSteps(name, new SetupAction[] { group });

                // Reference 10: user 5 holds group 100 on the reference and group 200 on object 20;
                // a link rule passes group 300 on to object 21.
                Query(name, "INSERT INTO dbo.\"xAccessRights\" (\"PrimaryKey\", \"AccessTypeID\", \"AccessGroupID\", \"UserID\", \"ReferenceID\", \"ObjectID\", \"StageID\", \"LinkID\", \"xReferenceID\", \"xObjectID\") VALUES " +
                    "(1, 1, 100, 5, 10, 0, 0, 0, 0, 0), (2, 2, 200, 5, 10, 20, 0, 0, 0, 0), (3, 5, 300, 5, 11, 7, 0, 4, 10, 21) RETURNING 0");
                // Group 300 gets command 1 with Enable 0; the link-rights checks below query
                // command 1 and expect 0 only for object 21, the target of the link rule.
                Query(name, "INSERT INTO dbo.\"AccessGroupCommands\" (\"CommandID\", \"GroupID\", \"Enable\") VALUES (1, 300, 0) RETURNING 0");

                // Local helper that calls f_objectmainaccessgroups for reference 10 with the given
                // object and parent, keeping the other arguments fixed. It joins the returned
                // group ids in ascending order, so two groups would read as "100,200".
                string MainGroups(int objectId, int parentId) => string.Join(",", Query(name,
                    $"SELECT \"AccessGroupID\" FROM dbo.f_objectmainaccessgroups(10, {objectId}, {parentId}, 0, 0, 0, 5, ARRAY[0, 5], ARRAY[100, 200], ARRAY[]::int[]) ORDER BY 1")
                    .Select(r => r[0]));

                // Object 20 has its own row, giving group 200, while object 21 has none and falls
                // back to the reference row with group 100.
                Assert.Equal("200", MainGroups(20, 0));
                Assert.Equal("100", MainGroups(21, 0));
                // A child without rules of its own takes its parent's.
                Assert.Equal("200", MainGroups(22, 20));

                // The link rule denies reading object 21 only.
                Assert.Equal(0, Query(name, "SELECT \"arc_Enabled\" FROM dbo.f_xgetlinkaccessrights(10, 21, 1, ARRAY[5])").Single()[0]);
                // Object 20 is not the target of any link rule, so command 1 stays enabled for it.
                Assert.Equal(1, Query(name, "SELECT \"arc_Enabled\" FROM dbo.f_xgetlinkaccessrights(10, 20, 1, ARRAY[5])").Single()[0]);
                Assert.Equal(new object[] { 300 }, Query(name, "SELECT \"AccessGroupID\" FROM dbo.f_xgetaccessobjectgroupsall(10, 21, ARRAY[5], ARRAY[]::int[], 0)").Select(r => r[0]));
            });
        }

        private static void WithSystemTables(Action<string, SetupConfiguration> job)
        {
            // Twelve hex characters of a fresh GUID keep the database names of separate runs
            // apart.
            string name = "docs_db068a_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            Execute(ServerConnectionString, "CREATE DATABASE " + name);
            try
            {
                Execute(ServerConnectionString + ";Database=" + name, "CREATE SCHEMA " + PostgreSqlDatabaseGateway.DefaultSchema);
                // Every SystemTables value except Count gets a CreateSystemTableAction, run in
                // enum order.
                var tables = Enum.GetValues(typeof(SystemTables)).Cast<SystemTables>().Where(t => t != SystemTables.Count);
                RunSteps(name, tables.Select(t => (SetupAction)new CreateSystemTableAction(t)));

                // The configuration names the same server, database and credentials that RunSteps
                // connects with.
                var configuration = new SetupConfiguration();
                configuration.Database.Platform = DatabaseServerType.PostgreSql;
                configuration.Database.Server = "127.0.0.1";
                configuration.Database.Port = 5432;
                configuration.Database.User = "postgres";
                configuration.Database.Password = "postgres";
                configuration.Database.DatabaseName = name;
                job(name, configuration);
            }
            finally
            {
                // PostgreSQL refuses to drop a database that still has connections, so pooled ones
                // are cleared first.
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
                    // Parent is set before Run so each step runs under the root whose connection
                    // was just opened.
                    step.Parent = root;
                    step.Run();
                }
            }
            finally
            {
                // Closed even when a step throws, before the calling helper drops the database.
                root.CloseConnection();
            }
        }

    }
}
