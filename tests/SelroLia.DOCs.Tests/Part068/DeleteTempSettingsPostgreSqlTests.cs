using System;
using System.Collections.Generic;
using Npgsql;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.ServerSetup.Actions;
using Xunit;
using static SelroLia.DOCs.Tests.Helpers.PostgreSql;

namespace SelroLia.DOCs.Tests.Part068
{
    /// <summary>
    /// The old-database step that removes duplicate shared settings rows on PostgreSQL: of each
    /// group of identical keys among shared rows (user 0, group above 0) only the highest Id stays;
    /// user rows, rows of group 0 and single rows are kept.
    /// </summary>
    public class DeleteTempSettingsPostgreSqlTests
    {
        [Fact]
        public void DuplicateSharedRowsKeepOnlyTheHighestId()
        {
            WithDatabase((database, connectionString) =>
            {
                Guid type = Guid.NewGuid();
                Guid otherType = Guid.NewGuid();
                Execute(connectionString,
                    "CREATE TABLE " + PostgreSqlDatabaseGateway.DefaultSchema + ".\"Settings\" (\"Id\" int PRIMARY KEY, \"GroupID\" int, " +
                    "\"GroupIndex\" int, \"ModeTypeId\" int, \"ObjectID\" int, \"ReportTypeId\" int, \"ObjectTypeID\" int, \"Type\" uuid, \"UserID\" int)");
                string insert = "INSERT INTO " + PostgreSqlDatabaseGateway.DefaultSchema + ".\"Settings\" VALUES ";
                Execute(connectionString, insert +
                    // three copies of one shared key: 1 and 2 go, 3 stays
                    $"(1, 5, 0, 1, 7, 0, 2, '{type}', 0), (2, 5, 0, 1, 7, 0, 2, '{type}', 0), (3, 5, 0, 1, 7, 0, 2, '{type}', 0), " +
                    // same keys but another type: a single row, kept
                    $"(4, 5, 0, 1, 7, 0, 2, '{otherType}', 0), " +
                    // user rows and rows outside a group are never grouped
                    $"(5, 5, 0, 1, 7, 0, 2, '{type}', 9), (6, 0, 0, 1, 7, 0, 2, '{type}', 0), (7, 0, 0, 1, 7, 0, 2, '{type}', 0)");

                new DeleteTempSettingsAction { Database = database }.Run();

                Assert.Equal(new[] { 3, 4, 5, 6, 7 }, ReadIds(connectionString));
            });
        }

        private static List<int> ReadIds(string connectionString)
        {
            var ids = new List<int>();
            using (var connection = new NpgsqlConnection(connectionString))
            {
                connection.Open();
                using (var command = new NpgsqlCommand("SELECT \"Id\" FROM " + PostgreSqlDatabaseGateway.DefaultSchema + ".\"Settings\" ORDER BY 1", connection))
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        ids.Add(reader.GetInt32(0));
            }
            return ids;
        }

        private static void WithDatabase(Action<PostgreSqlDatabaseGateway, string> job)
        {
            string name = "docs_db068ts_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            Execute(ServerConnectionString, "CREATE DATABASE " + name);
            try
            {
                string connectionString = ServerConnectionString + ";Database=" + name;
                Execute(connectionString, "CREATE SCHEMA " + PostgreSqlDatabaseGateway.DefaultSchema);

                PostgreSqlDatabaseGateway database = DatabaseGateway.CreatePostgreSqlGateway("127.0.0.1", name, "postgres", "postgres");
                using (database.CreateSession())
                    job(database, connectionString);
            }
            finally
            {
                NpgsqlConnection.ClearAllPools();
                Execute(ServerConnectionString, "DROP DATABASE IF EXISTS " + name);
            }
        }

    }
}
