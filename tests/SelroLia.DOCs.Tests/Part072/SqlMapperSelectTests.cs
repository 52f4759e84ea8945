/*
 * Runs the SqlMapper gateway against PostgreSQL, in a database created and dropped per test, and
 * against SQLite, in a temporary file. Both backends run the same job in AssertSelectJob, which
 * fills an items table through CreateItems and checks a filtered, descending select. Further tests
 * cover SQLite paging with Skip/Take and a PostgreSQL multi-row update of a nullable time column.
 * That update is read back over a raw Npgsql connection built from Server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Npgsql;
using SelroLia.DOCs.SqlMapper;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;
using Xunit;

namespace SelroLia.DOCs.Tests.Part072
{
    /// <summary>
    /// The mapper's job: a gateway made from a connection string creates a table, inserts rows
    /// and maps a filtered, ordered select onto objects, on PostgreSQL and on SQLite.
    /// </summary>
    public class SqlMapperSelectTests
    {
        /// <summary>
        /// This is Npgsql's own connection-string format, used outside the mapper. With pooling
        /// off, disposing a connection really closes it, so the read-back connection on a test
        /// database does not linger and block its DROP DATABASE.
        /// </summary>
        private const string Server = "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres;Pooling=false";

        private sealed class Item
        {
            public int Id;
            public string Name;
        }

        [Fact]
        public void PostgreSqlSelectMapsRowsToObjects()
        {
            // "N" formatting gives lowercase hex, so the unquoted name in CREATE and DROP DATABASE
            // matches as written.
            string name = "docs_mapper_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            Execute("CREATE DATABASE " + name);
            try
            {
                // The mapper takes its own key format (Provider, ServerName as host:port,
                // UserName, DatabaseName), not Npgsql's.
                var database = DatabaseFactory.CreateGateway(
                    "Provider=PostgreSql;ServerName=127.0.0.1:5432;UserName=postgres;Password=postgres;DatabaseName=" + name);
                AssertSelectJob(database);
            }
            finally
            {
                // The gateway's connections go through Npgsql pools; clearing them closes idle
                // connections to the test database, which PostgreSQL requires before it can drop
                // it.
                NpgsqlConnection.ClearAllPools();
                Execute("DROP DATABASE IF EXISTS " + name);
            }
        }

        [Fact]
        public void SQLiteSelectMapsRowsToObjects()
        {
            string file = Path.Combine(Path.GetTempPath(), "docs_mapper_" + Guid.NewGuid().ToString("N") + ".db");
            try
            {
                var database = DatabaseFactory.CreateGateway("Provider=SQLite;Data Source=" + file);
                AssertSelectJob(database);
            }
            finally
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                if (File.Exists(file))
                    File.Delete(file);
            }
        }

        /// <summary>
        /// SQLite writes paging as LIMIT n OFFSET m after ORDER BY, so Skip/Take page the ordered rows.
        /// </summary>
        [Fact]
        public void SQLiteSkipTakePagesOrderedRows()
        {
            string file = Path.Combine(Path.GetTempPath(), "docs_mapper_" + Guid.NewGuid().ToString("N") + ".db");
            try
            {
                var database = DatabaseFactory.CreateGateway("Provider=SQLite;Data Source=" + file);
                CreateItems(database);

                // Rows were inserted with ids 1, 3, 2; ordered they are 1, 2, 3, so
                // Skip(1).Take(1) leaves only id 2. Only id is mapped, so Name stays unset.
                List<Item> items = database.SelectQuery<Item>("items")
                    .AddIntField("id", (item, value) => item.Id = value)
                    .OrderBy("id")
                    .Skip(1)
                    .Take(1)
                    .Get();

                Assert.Single(items);
                Assert.Equal(2, items[0].Id);
            }
            finally
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                if (File.Exists(file))
                    File.Delete(file);
            }
        }

        /// <summary>
        /// PostgreSQL's multi-row update writes each value with its type; a missing time is a null
        /// time, so a time column takes rows where some times are missing.
        /// </summary>
        [Fact]
        public void PostgreSqlMultiUpdateSetsTimeColumnWithMissingTime()
        {
            string name = "docs_mapper_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            Execute("CREATE DATABASE " + name);
            try
            {
                var database = DatabaseFactory.CreateGateway(
                    "Provider=PostgreSql;ServerName=127.0.0.1:5432;UserName=postgres;Password=postgres;DatabaseName=" + name);
                // The third argument marks starts as nullable, which the second row needs.
                database.Schema.CreateTableQuery("shifts")
                    .AddField("id", DataTypes.Int)
                    .AddField("starts", DataTypes.Time, true)
                    .Run();
                database.InsertQuery("shifts").AddField("id", 1).Run();
                database.InsertQuery("shifts").AddField("id", 2).Run();

                // Values are paired by position and matched to rows on id: row 1 gets 08:30 and
                // row 2 gets null. The date part of the DateTime is not part of a time value.
                database.MultiUpdateQuery("shifts")
                    .AddField("id", new[] { 1, 2 })
                    .AddFieldTime("starts", new DateTime?[] { new DateTime(2000, 1, 1, 8, 30, 0), null })
                    .OnField("id")
                    .Run();

                var starts = new List<object>();
                using (var connection = new NpgsqlConnection(Server + ";Database=" + name))
                {
                    connection.Open();
                    using (var command = new NpgsqlCommand("SELECT starts FROM shifts ORDER BY id", connection))
                    using (var reader = command.ExecuteReader())
                        while (reader.Read())
                            starts.Add(reader.GetValue(0));
                }

                // Npgsql reads a time column as a TimeSpan and a SQL null as DBNull.Value, so the
                // stored 08:30 and the missing time come back as shown.
                Assert.Equal(new object[] { new TimeSpan(8, 30, 0), DBNull.Value }, starts);
            }
            finally
            {
                NpgsqlConnection.ClearAllPools();
                Execute("DROP DATABASE IF EXISTS " + name);
            }
        }

        /// <summary>
        /// Ids go in out of order (1, 3, 2) so that any ordering seen later comes from the query,
        /// not from insertion order.
        /// </summary>
        private static void CreateItems(SelroLia.DOCs.SqlMapper.Databases.Database database)
        {
            database.Schema.CreateTableQuery("items")
                .AddField("id", DataTypes.Int)
                .AddField("name", DataTypes.String, true, 50)
                .Run();

            database.InsertQuery("items").AddField("id", 1).AddField("name", "Bolt").Run();
            database.InsertQuery("items").AddField("id", 3).AddField("name", "Nut").Run();
            // The cast picks the string overload for a null, which gives id 2 the null name that
            // AssertSelectJob expects.
            database.InsertQuery("items").AddField("id", 2).AddField("name", (string)null).Run();
        }

        private static void AssertSelectJob(SelroLia.DOCs.SqlMapper.Databases.Database database)
        {
            CreateItems(database);

            var query = database.SelectQuery<Item>("items")
                .AddIntField("id", (item, value) => item.Id = value)
                .AddStringField("name", (item, value) => item.Name = value)
                .OrderBy("id", SortOrder.Descending);
            // id > 1 drops Bolt (id 1); the descending order then yields Nut (3) before the
            // null-named row (2).
            query.Where.WithValueFieldTerm("id", Oper.GreaterThan, 1);

            List<Item> items = query.Get();

            Assert.Equal(2, items.Count);
            Assert.Equal(3, items[0].Id);
            Assert.Equal("Nut", items[0].Name);
            Assert.Equal(2, items[1].Id);
            // A database null in a string column maps to a null Name, not an empty string.
            Assert.Null(items[1].Name);
        }

        /// <summary>
        /// Connects to the postgres maintenance database, because a database cannot be created or
        /// dropped over a connection to itself.
        /// </summary>
        private static void Execute(string sql)
        {
            using (var connection = new NpgsqlConnection(Server + ";Database=postgres"))
            {
                connection.Open();
                using (var command = new NpgsqlCommand(sql, connection))
                    command.ExecuteNonQuery();
            }
        }
    }
}
