using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Npgsql;
using SelroLia.DOCs.Common;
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
        readonly string _database = "docs_setup_" + Guid.NewGuid().ToString("N").Substring(0, 12);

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
            using (var info = new PostgreSqlDatabaseInfo("127.0.0.1", "postgres", "postgres", _database))
            {
                Assert.True(info.Exists && info.IsDOCsDatabase);
                Assert.Equal(FormatVersion.Database, info.DatabaseVersion);
            }
            // The Users package: the administrators group holds the system user and the administrator.
            Assert.Equal(3L, Rows("SELECT count(*) FROM dbo.\"Users\"").Single()[0]);
            Assert.Equal(2L, Rows("SELECT count(*) FROM dbo.\"UsersHierarchy\" WHERE \"ParentId\" = 1").Single()[0]);

            var before = RowCounts(tables);
            (exitCode, output) = SetupConsole.Run(SetupConsole.WriteSettings(_folder, _database));

            Assert.True(exitCode == 0, output);
            Assert.Contains(Texts.SetupFinished, output);
            var after = RowCounts(tables);
            // The update registers the settings' file storage once; only the update history grows.
            Assert.Equal(1L, after["FileServers"]);
            Assert.True(after["UpdatesHistory"] > before["UpdatesHistory"]);
            Assert.Empty(tables.Where(t => t != "UpdatesHistory" && t != "FileServers" && before[t] != after[t]));
        }

        Dictionary<string, long> RowCounts(IEnumerable<string> tables) =>
            tables.ToDictionary(t => t, t => (long)Rows($"SELECT count(*) FROM dbo.\"{t}\"").Single()[0]);

        List<object[]> Rows(string sql) => Query(_database, sql);
    }
}
