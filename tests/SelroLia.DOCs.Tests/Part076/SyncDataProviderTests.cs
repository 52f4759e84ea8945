/*
 * Checks that a database adapter built with ProxyAdapter=True runs schema, select, scalar and
 * chunked queries through a separate provider process against a PostgreSQL database. Each test
 * instance creates its own database with a three-row items table, and Dispose force-drops it.
 * Provider processes are found by scanning /proc command lines for the provider's name and this
 * test process's id. Comparing that set before and after a test isolates the provider it started.
 * The theory starts the provider executable by hand under mono, with a short-lived sleep process
 * as its parent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Npgsql;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SyncData.Model;
using SelroLia.DOCs.SyncData.Model.Service;
using static SelroLia.DOCs.Tests.Helpers.PostgreSql;
using Xunit;

namespace SelroLia.DOCs.Tests.Part076
{
    // The sync data provider (076) as 075's proxy adapter starts it: a process beside the adapter's
    // assembly that serves an external database over its named pipe.
    public class SyncDataProviderTests : IDisposable
    {
        static string BinDir => AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// xUnit makes a new instance for each test, so twelve hex digits of a fresh GUID give
        /// every test its own database.
        /// </summary>
        readonly string _database = "t17b_sync_" + Guid.NewGuid().ToString("N").Substring(0, 12);

        public SyncDataProviderTests()
        {
            // CREATE DATABASE runs on the server connection, which names no database; only the
            // next statement connects to the new one.
            Execute(ServerConnectionString, $"CREATE DATABASE \"{_database}\"");
            // The third row has a NULL price, so reads must carry nulls through the provider.
            Execute(ServerConnectionString + ";Database=" + _database,
                "CREATE TABLE items (id integer PRIMARY KEY, name text, price double precision);" +
                "INSERT INTO items VALUES (1, 'Bolt', 0.5), (2, 'Nut', 0.25), (3, 'Washer', NULL)");
        }

        public void Dispose()
        {
            // Pooled connections would still hold sessions on the database; clearing the pools
            // first, plus WITH (FORCE), lets the drop end any sessions that remain.
            NpgsqlConnection.ClearAllPools();
            Execute(ServerConnectionString, $"DROP DATABASE IF EXISTS \"{_database}\" WITH (FORCE)");
        }

        /// <summary>
        /// With ProxyAdapter=True the test expects DatabaseAdapter.Create to return a
        /// ProxyDatabaseAdapter.
        /// </summary>
        string ConnectionString => "Provider=PostgreSql;ServerName=127.0.0.1:5432;UserName=postgres;Password=postgres;SchemaName=public;DatabaseName=" + _database + ";ProxyAdapter=True";

        // The providers this process runs now, by their command lines (the first argument is the
        // parent's id): other test runs on the machine have providers of their own.
        static HashSet<int> ProviderProcesses() => new HashSet<int>(Directory.GetDirectories("/proc")
            .Select(d => int.TryParse(Path.GetFileName(d), out var pid) ? pid : 0)
            .Where(pid => pid > 0 && CommandLine(pid) is var line && line.Contains("SelroLia.DOCs.SyncData.Provider")
                && line.Contains("\0" + Process.GetCurrentProcess().Id + "|")));

        /// <summary>
        /// /proc cmdline separates arguments with NUL bytes, so the "\0" + id + "|" match above
        /// needs an argument that starts with this process's id followed by a pipe.
        /// </summary>
        static string CommandLine(int pid)
        {
            // A process can exit between listing /proc and reading its file; the IOException then
            // yields an empty string, which matches nothing.
            try
            {
                return File.ReadAllText($"/proc/{pid}/cmdline");
            }
            catch (IOException)
            {
                return string.Empty;
            }
        }

        [Fact]
        public async Task ReadsRowsOfAPostgreSqlTableThroughTheProviderProcess()
        {
            // This snapshot of the providers already running lets later checks count only the one
            // this test starts.
            var before = ProviderProcesses();
            // The filter id > 1 with a descending sort should give ids 3 then 2, reading only the
            // id and name columns.
            var settings = new TableReadSettings(Guid.NewGuid(), "items", "id", new[] { "id", "name" }, new SelectQueryOptions
            {
                Where = new SyncData.Model.Service.TermGroup { Terms = new List<Term> { new FieldTerm { Name = "id", Operator = Oper.GreaterThan, Value = DynamicData.Create(1) } } },
                SortOrders = new List<SortOrderField> { new SortOrderField { FieldName = "id", Order = SyncData.Model.Service.SortOrder.Descending } },
            }, null);

            using (var adapter = DatabaseAdapter.Create(CommunicationMode.GRPC, DataSerializerAlgorithm.Default, ConnectionString))
            {
                Assert.IsType<ProxyDatabaseAdapter>(adapter);

                var schema = await adapter.GetSchemaAsync(CancellationToken.None);
                var rows = (await adapter.ExecuteSelectQueryAsync(settings, 60, CancellationToken.None)).Tables.Single();
                var count = await adapter.ExecuteSelectScalarQueryAsync(new SelectQueryOptions { TableName = "items" }, "id", 60, CancellationToken.None);

                var items = schema.FindTable("items");
                Assert.Equal(new[] { "id", "name", "price" }, items.Fields.OrderBy(f => f.Index).Select(f => f.Name));
                // The result table is named by the settings' rule GUID.
                Assert.Equal(settings.RuleGuid.ToString(), rows.Name);
                // GetWrappedValue returns boxed values, so the expected values are compared as an
                // object array.
                Assert.Equal(new object[] { 3, 2 }, Enumerable.Range(0, rows.RowCount).Select(r => rows.FindIgnoreCase("id").GetWrappedValue(r)));
                Assert.Equal(new object[] { "Washer", "Nut" }, Enumerable.Range(0, rows.RowCount).Select(r => rows.FindIgnoreCase("name").GetWrappedValue(r)));
                Assert.Equal(3, count);
                // One provider served all three calls.
                Assert.Single(ProviderProcesses().Except(before));
            }

            // The adapter ends its provider.
            await Task.Delay(500);
            // The half-second delay gives the provider time to exit after the adapter is disposed.
            Assert.Empty(ProviderProcesses().Except(before));
        }

        [Fact]
        public async Task ReadsInChunksTheClientAsksFor()
        {
            var chunks = new List<int>();
            using (var adapter = DatabaseAdapter.Create(CommunicationMode.GRPC, DataSerializerAlgorithm.Default, ConnectionString))
            {
                // With no field list and no options, all three rows are read in chunks of at most
                // 2.
                await adapter.ExecuteChunkSelectQueryAsync(new TableReadSettings(Guid.NewGuid(), "items", "id", null, null, null),
                    part => { chunks.Add(part.Tables.Single().RowCount); return default; }, 2, 60, CancellationToken.None);
            }

            // Three rows in chunks of 2 arrive as one chunk of 2 followed by a chunk of 1.
            Assert.Equal(new[] { 2, 1 }, chunks);
        }

        /// <summary>
        /// The provider started by hand for a parent that ends: it serves while the parent lives and
        /// ends with it; an argument string it cannot read ends it at once.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void EndsWithItsParentOrOnArgumentsItCannotRead(bool validArguments)
        {
            // The sleep process is a parent that ends after about three seconds on its own.
            using (var parent = Process.Start(new ProcessStartInfo("sleep", "3") { UseShellExecute = false }))
            {
                // The fields are pipe-joined with the parent's id first, and the connection string
                // drops ProxyAdapter. The string "12" cannot be split into those fields.
                var arguments = validArguments
                    ? string.Join("|", parent.Id, Guid.NewGuid(), (int)CommunicationMode.GRPC, (int)DataSerializerAlgorithm.Default, false, false, true, ConnectionString.Replace(";ProxyAdapter=True", ""))
                    : "12";
                using (var provider = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(BinDir, "SelroLia.DOCs.SyncData.Provider.exe") + "\" " + arguments) { UseShellExecute = false }))
                {
                    if (validArguments)
                    {
                        // The provider is still running after 1.5 s while the parent lives, and it
                        // exits within 15 s once the parent has ended.
                        Assert.False(provider.WaitForExit(1500));
                        Assert.True(provider.WaitForExit(15000));
                        Assert.True(parent.HasExited);
                    }
                    else
                    {
                        // The provider exits even though the parent is still alive.
                        Assert.True(provider.WaitForExit(15000));
                        Assert.False(parent.HasExited);
                    }
                }
            }
        }
    }
}
