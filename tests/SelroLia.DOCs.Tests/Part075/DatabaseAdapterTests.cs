/*
 * Checks how DatabaseAdapter.Create chooses an adapter from a connection string, and how the CSV
 * adapter turns files into tables. Each test instance has its own temporary folder, created in the
 * constructor and deleted with its contents in Dispose. The tests write the text files the adapter
 * reads into that folder. A file's table is named by its file name with '#' for the dot, so
 * items.csv becomes items#csv. A folder gives one table per .csv or .txt file.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SyncData.Model;
using SelroLia.DOCs.SyncData.Model.Service;
using Xunit;
using Texts = SelroLia.DOCs.Resources.Strings.Texts;

namespace SelroLia.DOCs.Tests.Part075
{
    // 075's adapters on an external database given by its connection string: which adapter serves
    // it, and a CSV file or folder read by the CSV adapter.
    public class DatabaseAdapterTests : IDisposable
    {
        readonly string _folder = Path.Combine(Path.GetTempPath(), "t17b-csv-" + Guid.NewGuid().ToString("N"));

        public DatabaseAdapterTests() => Directory.CreateDirectory(_folder);

        public void Dispose() => Directory.Delete(_folder, true);

        /// <summary>
        /// Every adapter is made with gRPC mode and the default serializer, so only the connection
        /// string differs between cases.
        /// </summary>
        static DatabaseAdapter Create(string connectionString) =>
            DatabaseAdapter.Create(CommunicationMode.GRPC, DataSerializerAlgorithm.Default, connectionString);

        [Fact]
        public async Task ReadsTheRowsOfACsvFile()
        {
            var path = Path.Combine(_folder, "items.csv");
            // The header ends with a comma, so the third column has a blank name (later F3), and
            // "1,Bolt,a" is the first row its types are guessed from.
            File.WriteAllLines(path, new[] { "id,name,", "1,Bolt,a", "2,Nut,b", "3,Washer,c" });

            using (var adapter = Create("Provider=csv;Data Source=" + path + ";ProxyAdapter=True"))
            {
                var schema = await adapter.GetSchemaAsync(CancellationToken.None);
                // The result table is named by the rule Guid given here, as the assert on
                // rows.Name shows.
                var settings = new TableReadSettings(Guid.NewGuid(), "items#csv", "id", null, null, null);
                var rows = (await adapter.ExecuteSelectQueryAsync(settings, 60, CancellationToken.None)).Tables.Single();
                // No table name is given, and the single file's one table is counted: three data
                // rows, header excluded.
                var count = await adapter.ExecuteSelectScalarQueryAsync(new SelectQueryOptions(), "id", 60, CancellationToken.None);
                // Asking for a table the source does not have throws InvalidOperationException,
                // with the TableNotFoundFormat text for that name.
                var missing = await Assert.ThrowsAsync<InvalidOperationException>(async () =>
                    await adapter.ExecuteSelectQueryAsync(new TableReadSettings(Guid.NewGuid(), "parts#csv", "id", null, null, null), 60, CancellationToken.None));

                // The file is its one table; the types are guessed from the first row, a blank header
                // is named by its position.
                var table = schema.FindTable("items#csv");
                Assert.True(schema.IsReadOnly);
                Assert.Equal(new[] { "id Int", "name String", "F3 String" }, table.Fields.OrderBy(f => f.Index).Select(f => f.Name + " " + f.Type));
                Assert.Equal(settings.RuleGuid.ToString(), rows.Name);
                Assert.Equal("items#csv", rows.Tags["Table"]);
                // The id column was typed Int, so its values come back as the ints 1, 2, 3, not as
                // text.
                Assert.Equal(new object[] { 1, 2, 3 }, Enumerable.Range(0, rows.RowCount).Select(r => rows.FindIgnoreCase("id").GetWrappedValue(r)));
                Assert.Equal(new object[] { "Bolt", "Nut", "Washer" }, Enumerable.Range(0, rows.RowCount).Select(r => rows.FindIgnoreCase("name").GetWrappedValue(r)));
                Assert.Equal(3, count);
                Assert.Equal(string.Format(Texts.TableNotFoundFormat, "parts#csv"), missing.Message);
            }
        }

        [Fact]
        public async Task AFolderHasATableForEachTextFile()
        {
            File.WriteAllLines(Path.Combine(_folder, "parts.csv"), new[] { "id,weight", "1,2.5" });
            File.WriteAllLines(Path.Combine(_folder, "notes.txt"), new[] { "id,text", "1,first" });
            // The .md file is not a text table and must not appear in the schema.
            File.WriteAllText(Path.Combine(_folder, "readme.md"), "not a table");

            // The trailing backslash makes Data Source a folder.
            using (var adapter = Create("Provider=csv;Data Source=" + _folder + "\\"))
            {
                var schema = await adapter.GetSchemaAsync(CancellationToken.None);

                Assert.IsType<CsvDatabaseAdapter>(adapter);
                // The names are sorted before comparing, so the schema's own table order is not
                // part of the check.
                Assert.Equal(new[] { "notes#txt", "parts#csv" }, schema.Tables.Select(t => t.Name).OrderBy(n => n));
                Assert.Equal(new[] { "id", "text" }, schema.FindTable("notes#txt").Fields.OrderBy(f => f.Index).Select(f => f.Name));
            }
        }

        [Fact]
        public async Task AFolderCountsTheRowsOfTheAskedTable()
        {
            File.WriteAllLines(Path.Combine(_folder, "parts.csv"), new[] { "id,weight", "1,2.5", "2,4" });
            File.WriteAllLines(Path.Combine(_folder, "notes.txt"), new[] { "id,text", "1,first" });

            using (var adapter = Create("Provider=csv;Data Source=" + _folder + "\\"))
            {
                // With two tables in the folder, TableName selects parts#csv; its two data rows
                // are counted, not the one in notes.
                var count = await adapter.ExecuteSelectScalarQueryAsync(new SelectQueryOptions { TableName = "parts#csv" }, "id", 60, CancellationToken.None);

                Assert.Equal(2, count);
            }
        }

        /// <summary>
        /// A database runs in this process unless the connection string asks for the provider process
        /// (ProxyAdapter=True, and only that value); a text file is read by the CSV adapter, a file
        /// that does not exist yet is a new database.
        /// </summary>
        [Theory]
        [InlineData("Provider=PostgreSql;ServerName=127.0.0.1;DatabaseName=x", typeof(SyncDatabaseAdapter), false)]
        [InlineData("Provider=PostgreSql;ServerName=127.0.0.1;DatabaseName=x;ProxyAdapter=True", typeof(ProxyDatabaseAdapter), false)]
        [InlineData("Provider=PostgreSql;ServerName=127.0.0.1;DatabaseName=x;ProxyAdapter=yes", typeof(SyncDatabaseAdapter), false)]
        [InlineData("Provider=csv;Data Source={folder}/items.csv", typeof(CsvDatabaseAdapter), false)]
        [InlineData("Provider=SQLite;Data Source={folder}/new.db", typeof(SyncDatabaseAdapter), true)]
        public void TheConnectionStringChoosesTheAdapter(string connectionString, Type adapterType, bool createNewDatabase)
        {
            // Only the csv case reads this file. new.db is never written, so the SQLite case sees
            // a file that does not exist yet and reports CreateNewDatabase.
            File.WriteAllLines(Path.Combine(_folder, "items.csv"), new[] { "id", "1" });

            // InlineData takes only constants, so the per-test folder is put in here in place of
            // {folder}.
            using (var adapter = Create(connectionString.Replace("{folder}", _folder)))
            {
                Assert.IsType(adapterType, adapter);
                Assert.Equal(createNewDatabase, adapter.CreateNewDatabase);
                // The ProxyAdapter key is absent from the adapter's connection string in every
                // case, including the "yes" value that does not choose the proxy.
                Assert.DoesNotContain("ProxyAdapter", adapter.ConnectionString);
            }
        }
    }
}
