using System;
using System.Collections.Generic;
using System.IO;
using Npgsql;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.Tests.Helpers;
using Xunit;
using Texts = SelroLia.DOCs.ServerResources.Strings.Texts;

namespace SelroLia.DOCs.Tests.Part070
{
    // The setup console run as a user runs it, on PostgreSQL at 127.0.0.1: the first run creates the
    // product database, a second run on it updates it and changes nothing that is current.
    public class SetupConsoleDatabaseTests : IDisposable
    {
        const string Server = "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres;Database=postgres";

        readonly string _folder = Path.Combine(Path.GetTempPath(), "docs-setup-" + Guid.NewGuid().ToString("N"));
        readonly string _database = "docs_setup_" + Guid.NewGuid().ToString("N").Substring(0, 12);

        public SetupConsoleDatabaseTests() => Directory.CreateDirectory(_folder);

        public void Dispose()
        {
            NpgsqlConnection.ClearAllPools();
            using (var connection = new NpgsqlConnection(Server))
            {
                connection.Open();
                using (var command = new NpgsqlCommand("DROP DATABASE IF EXISTS " + _database + " WITH (FORCE)", connection))
                    command.ExecuteNonQuery();
            }
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void CreatesTheProductDatabaseAndASecondRunChangesNothingCurrent()
        {
            var (exitCode, output) = SetupConsole.CreateProductDatabase(_folder, _database);

            Assert.True(exitCode == 0, output);
            Assert.Contains(Texts.SetupFinished, output);
            var created = RowCounts();
            Assert.Contains("ParameterGroups", created.Keys);
            Assert.Contains("AccessGroups", created.Keys);
            Assert.NotEqual(0L, created["AccessGroups"]);
            int version;
            using (var info = new PostgreSqlDatabaseInfo("127.0.0.1", "postgres", "postgres", _database))
            {
                Assert.True(info.Exists);
                version = info.DatabaseVersion;
                Assert.True(version > 0, "format version " + version);
            }

            (exitCode, output) = SetupConsole.Run(SetupConsole.WriteSettings(_folder, _database));

            Assert.True(exitCode == 0, output);
            Assert.Contains(Texts.SetupFinished, output);
            using (var info = new PostgreSqlDatabaseInfo("127.0.0.1", "postgres", "postgres", _database))
                Assert.Equal(version, info.DatabaseVersion);
            var updated = RowCounts();
            // The update run records itself in the update history; every other table keeps its rows.
            created.Remove("UpdatesHistory");
            updated.Remove("UpdatesHistory");
            Assert.Equal(created, updated);
        }

        // Every table of the product schema with its row count.
        Dictionary<string, long> RowCounts()
        {
            var counts = new Dictionary<string, long>();
            var builder = new NpgsqlConnectionStringBuilder(Server) { Database = _database };
            using (var connection = new NpgsqlConnection(builder.ConnectionString))
            {
                connection.Open();
                var tables = new List<string>();
                using (var command = new NpgsqlCommand("SELECT table_name FROM information_schema.tables WHERE table_schema = 'dbo' AND table_type = 'BASE TABLE'", connection))
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        tables.Add(reader.GetString(0));
                foreach (var table in tables)
                    using (var command = new NpgsqlCommand("SELECT count(*) FROM dbo.\"" + table + "\"", connection))
                        counts.Add(table, (long)command.ExecuteScalar());
            }
            return counts;
        }
    }
}
