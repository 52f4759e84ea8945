using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Npgsql;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.Tests.Helpers;
using static SelroLia.DOCs.Tests.Helpers.PostgreSql;
using Xunit;
using Texts = SelroLia.DOCs.ServerResources.Strings.Texts;

namespace SelroLia.DOCs.Tests.Part070
{
    // The setup console run as a user runs it on a fresh PostgreSQL database: the first run creates
    // the product database, a second run on it updates it and leaves what is current as it was.
    public class ProductDatabaseTests : IDisposable
    {
        readonly string _folder = Path.Combine(Path.GetTempPath(), "docs-setup-" + Guid.NewGuid().ToString("N"));
        readonly string _database = "t23_setup_" + Guid.NewGuid().ToString("N").Substring(0, 12);

        public ProductDatabaseTests() => Directory.CreateDirectory(_folder);

        public void Dispose()
        {
            NpgsqlConnection.ClearAllPools();
            Execute(ServerConnectionString, $"DROP DATABASE IF EXISTS \"{_database}\" WITH (FORCE)");
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void CreatesTheProductDatabaseAndASecondRunUpdatesItWithoutChangingWhatIsCurrent()
        {
            var (exitCode, output) = SetupConsole.CreateProductDatabase(_folder, _database);

            Assert.True(exitCode == 0, output);
            Assert.Contains(Texts.SetupFinished, output);
            var tables = Rows("SELECT table_name::text FROM information_schema.tables WHERE table_schema = 'dbo'").Select(r => (string)r[0]).ToList();
            Assert.Contains("ParameterGroups", tables);
            Assert.Contains("Users", tables);
            Assert.Contains("UsersHierarchy", tables);
            Assert.Contains("FileServers", tables);
            // The Files package, after which the create run registers the settings' file storage.
            Assert.Contains("Files", tables);
            Assert.Equal(1L, Rows("SELECT count(*) FROM dbo.\"FileServers\"").Single()[0]);
            using (var info = new PostgreSqlDatabaseInfo("127.0.0.1", "postgres", "postgres", _database))
            {
                Assert.True(info.Exists && info.IsDOCsDatabase);
                Assert.Equal(FormatVersion.Database, info.DatabaseVersion);
            }
            // The Users package: the administrators group holds the system user and the administrator.
            Assert.Equal(3L, Rows("SELECT count(*) FROM dbo.\"Users\"").Single()[0]);
            Assert.Equal(2L, Rows("SELECT count(*) FROM dbo.\"UsersHierarchy\" WHERE \"ParentId\" = 1").Single()[0]);
            // The access-rights cache is rebuilt without an error: everybody (user 0) may read the
            // objects of the Users reference, by its default rule of the object view group.
            Assert.DoesNotContain(nameof(AccessRightsCacheGateway), output);
            Assert.Equal(new object[] { 0, 1, 0, 0 }, Rows(
                "SELECT c.\"arc_UserID\", c.\"arc_Enabled\", c.\"arc_s_AccessObjectID\", c.\"arc_s_StageID\" FROM dbo.\"AccessRightsCache\" c " +
                "JOIN dbo.\"ParameterGroups\" g ON g.\"PK\" = c.\"arc_ReferenceID\" AND g.\"TableName\" = 'Users' " +
                $"WHERE c.\"arc_CommandID\" = {(int)AccessCommandId.ObjectRead}").Single());

            var before = RowCounts(tables);
            (exitCode, output) = SetupConsole.Run(SetupConsole.WriteSettings(_folder, _database));

            Assert.True(exitCode == 0, output);
            Assert.Contains(Texts.SetupFinished, output);
            var after = RowCounts(tables);
            // The update rewrites the storage it registered; only the update history grows.
            Assert.True(after["UpdatesHistory"] > before["UpdatesHistory"]);
            Assert.Empty(tables.Where(t => t != "UpdatesHistory" && before[t] != after[t]));
        }

        [Fact]
        public void TheCacheRowsOfAStageAreRebuiltAndRemovedByTheStageProceduresTheSetupMakes()
        {
            var (exitCode, output) = SetupConsole.CreateProductDatabase(_folder, _database);
            Assert.True(exitCode == 0, output);
            // A rule of the administrators group (1) on stage 7, with an access group that allows reading objects.
            var group = (int)Rows($"SELECT min(\"GroupID\") FROM dbo.\"AccessGroupCommands\" WHERE \"CommandID\" = {(int)AccessCommandId.ObjectRead} AND \"Enable\" = 1").Single()[0];
            Execute(ServerConnectionString + ";Database=" + _database,
                "INSERT INTO dbo.\"xAccessRights\" (\"AccessTypeID\", \"AccessGroupID\", \"UserID\", \"ReferenceID\", \"ObjectID\", \"StageID\", \"LinkID\", \"StartDate\", \"EndDate\") " +
                $"VALUES ({(int)AccessTypeID.Object}, {group}, 1, 0, 0, 7, 0, '1753-01-01', '3000-12-31')");
            string StageRows() => string.Join(",", Rows($"SELECT \"arc_UserID\", \"arc_Enabled\" FROM dbo.\"AccessRightsCache\" WHERE \"arc_s_StageID\" = 7 AND \"arc_CommandID\" = {(int)AccessCommandId.ObjectRead}")
                .Select(r => r[0] + "/" + r[1]));

            // As the server and the setup run them: on a database of their own, with no session open
            // (and the cache on, as the server has it: a setup run in this process switches it off).
            AccessRightsCacheGateway.Enabled = true;
            using (var database = DatabaseGateway.CreatePostgreSqlGateway("127.0.0.1", _database, "postgres", "postgres"))
            {
                AccessRightsCacheGateway.Execute(database, false, false, StoredProcedures.accessCache_RefreshStage, (int)AccessCommandId.Any, 7);
                Assert.Equal("1/1", StageRows());

                AccessRightsCacheGateway.Execute(database, false, false, StoredProcedures.accessCache_DeleteStage, (int)AccessCommandId.ObjectRead, 7);
                Assert.Equal("", StageRows());
            }
        }

        [Fact]
        public void WhatIfListsTheActionsAndLeavesTheDatabaseAsItFoundIt()
        {
            var settings = SetupConsole.WriteSettings(_folder, _database);
            var (exitCode, output) = SetupConsole.Run(settings);
            Assert.True(exitCode == 0, output);
            var tables = Rows("SELECT table_name::text FROM information_schema.tables WHERE table_schema = 'dbo'").Select(r => (string)r[0]).ToList();
            var before = RowCounts(tables);
            var history = (int)Rows("SELECT max(\"PK\") FROM dbo.\"UpdatesHistory\"").Single()[0];

            (exitCode, output) = SetupConsole.Run(settings, "/WhatIf");

            Assert.True(exitCode == 0, output);
            Assert.Contains(Texts.ActionsList, output);
            Assert.DoesNotContain(Texts.ActionsRunning, output);
            var after = RowCounts(tables);
            Assert.Empty(tables.Where(t => t != "UpdatesHistory" && before[t] != after[t]));
            // The actions' factory writes the start of an update to the history while it makes
            // the actions for an existing database, in this mode too (README); no action adds to it.
            Assert.Equal(new object[] { string.Format(Texts.UpdatingDatabase, _database) },
                Rows($"SELECT \"Comment\" FROM dbo.\"UpdatesHistory\" WHERE \"PK\" > {history}").Select(r => r[0]));
        }

        Dictionary<string, long> RowCounts(IEnumerable<string> tables) =>
            tables.ToDictionary(t => t, t => (long)Rows($"SELECT count(*) FROM dbo.\"{t}\"").Single()[0]);

        List<object[]> Rows(string sql) => Query(_database, sql);
    }
}
