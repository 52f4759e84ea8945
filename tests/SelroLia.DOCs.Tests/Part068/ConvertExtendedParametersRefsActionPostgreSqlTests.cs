/*
 * Runs ConvertExtendedParametersRefsAction on a hand-built PostgreSQL schema and compares the
 * links table before and after. WithDatabase creates a uniquely named database with the default
 * schema and opens a session on a PostgreSqlDatabaseGateway for it. It passes both the gateway and
 * a raw connection string to the test. The action runs through the gateway, while ReadLinks and
 * TableExists check the results over separate Npgsql connections. CreateSchema seeds the lookup
 * tables and one existing link, and optionally the two legacy tables; the database is dropped
 * afterwards even if the test fails.
 */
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
    /// The update step that moves an old database's extended-parameter refs and aliases into the
    /// links table on PostgreSQL: the links table is emptied, every ref and alias row that names a
    /// class comes over with the parameter, group and class guids, and both legacy tables are
    /// dropped; without the legacy tables the step does nothing.
    /// </summary>
    public class ConvertExtendedParametersRefsActionPostgreSqlTests
    {
        /// <summary>
        /// Fixed guids make the expected link strings predictable; the leading digit groups only
        /// tell the roles apart.
        /// </summary>
        private static readonly Guid Parameter1 = new Guid("11111111-0000-0000-0000-000000000001");
        private static readonly Guid Parameter2 = new Guid("11111111-0000-0000-0000-000000000002");
        private static readonly Guid Group = new Guid("22222222-0000-0000-0000-000000000001");
        private static readonly Guid Class = new Guid("33333333-0000-0000-0000-000000000001");
        private static readonly Guid Ref = new Guid("44444444-0000-0000-0000-000000000001");
        private static readonly Guid Alias = new Guid("55555555-0000-0000-0000-000000000001");

        [Fact]
        public void RefsAndAliasesMoveIntoTheLinksTableAndTheLegacyTablesAreDropped()
        {
            WithDatabase((database, connectionString) =>
            {
                // Link 99 is seeded here, and its absence from the expected result shows the old
                // link rows are cleared.
                CreateSchema(connectionString, withLegacyTables: true);

                new ConvertExtendedParametersRefsAction { Database = database }.Run();

                // Each row reads PK|Guid|ParameterGuid|GroupGuid|ClassGuid|Alias|Comment. Ref 10
                // keeps its PK and guid and has an empty alias; alias 20 brings the text "Second".
                // Both turn the IDs 1 or 2, 7 and 5 into the seeded parameter, group and class
                // guids.
                Assert.Equal(new[]
                {
                    $"10|{Ref}|{Parameter1}|{Group}|{Class}||",
                    $"20|{Alias}|{Parameter2}|{Group}|{Class}|Second|",
                }, ReadLinks(connectionString));
                Assert.False(TableExists(connectionString, "ExtendedParameterRefs"));
                Assert.False(TableExists(connectionString, "ExtendedParametersAliases"));
            });
        }

        [Fact]
        public void WithoutTheLegacyTablesTheLinksAreLeftAlone()
        {
            WithDatabase((database, connectionString) =>
            {
                CreateSchema(connectionString, withLegacyTables: false);

                new ConvertExtendedParametersRefsAction { Database = database }.Run();

                // Link 99 is read back exactly as seeded, including its empty guid and "Kept"
                // alias.
                Assert.Equal(new[] { $"99|{Guid.Empty}|{Parameter1}|{Group}|{Class}|Kept|" }, ReadLinks(connectionString));
            });
        }

        private static void CreateSchema(string connectionString, bool withLegacyTables)
        {
            // The links table columns are all NOT NULL, so any row the action inserts must supply
            // Alias and Comment; the expected output shows them as empty strings where the source
            // has none.
            Execute(connectionString,
                "CREATE TABLE dbo.\"ExtendedParameters\" (\"PK\" int NOT NULL PRIMARY KEY, \"Guid\" uuid NOT NULL);" +
                "CREATE TABLE dbo.\"ParameterGroups\" (\"PK\" int NOT NULL PRIMARY KEY, \"Guid\" uuid NOT NULL);" +
                "CREATE TABLE dbo.\"Classes\" (\"PK\" int NOT NULL PRIMARY KEY, \"Guid\" uuid NOT NULL);" +
                "CREATE TABLE dbo.\"ExtendedParameterRefLinks\" (\"PK\" int NOT NULL PRIMARY KEY, \"Guid\" uuid NOT NULL, " +
                "\"ParameterGuid\" uuid NOT NULL, \"GroupGuid\" uuid NOT NULL, \"ClassGuid\" uuid NOT NULL, \"Alias\" varchar(255) NOT NULL, \"Comment\" varchar(255) NOT NULL);" +
                $"INSERT INTO dbo.\"ExtendedParameters\" VALUES (1, '{Parameter1}'), (2, '{Parameter2}');" +
                $"INSERT INTO dbo.\"ParameterGroups\" VALUES (7, '{Group}');" +
                $"INSERT INTO dbo.\"Classes\" VALUES (5, '{Class}');" +
                $"INSERT INTO dbo.\"ExtendedParameterRefLinks\" VALUES (99, '{Guid.Empty}', '{Parameter1}', '{Group}', '{Class}', 'Kept', '');");

            // With false the legacy tables are never created, which is the case the second test
            // covers.
            if (!withLegacyTables)
                return;

            // Parameter 2 has no ref row and parameter 1 no alias row: the class join leaves
            // those out.
            Execute(connectionString,
                "CREATE TABLE dbo.\"ExtendedParameterRefs\" (\"PK\" int NOT NULL, \"Guid\" uuid NOT NULL, \"ParameterID\" int NOT NULL, \"GroupID\" int NOT NULL, \"ClassID\" int NOT NULL);" +
                "CREATE TABLE dbo.\"ExtendedParametersAliases\" (\"PK\" int NOT NULL, \"Guid\" uuid NOT NULL, \"ParameterID\" int NOT NULL, \"GroupID\" int NOT NULL, \"ClassID\" int NOT NULL, \"Alias\" varchar(255) NOT NULL);" +
                $"INSERT INTO dbo.\"ExtendedParameterRefs\" VALUES (10, '{Ref}', 1, 7, 5);" +
                $"INSERT INTO dbo.\"ExtendedParametersAliases\" VALUES (20, '{Alias}', 2, 7, 5, 'Second');");
        }

        /// <summary>
        /// Flattens each link row into one "|"-joined string in PK order so a whole table compares
        /// with one Assert.Equal; GetString and GetGuid would throw on NULL, which the NOT NULL
        /// columns rule out.
        /// </summary>
        private static List<string> ReadLinks(string connectionString)
        {
            var rows = new List<string>();
            using (var connection = new NpgsqlConnection(connectionString))
            {
                connection.Open();
                using (var command = new NpgsqlCommand(
                    "SELECT \"PK\", \"Guid\", \"ParameterGuid\", \"GroupGuid\", \"ClassGuid\", \"Alias\", \"Comment\" FROM dbo.\"ExtendedParameterRefLinks\" ORDER BY \"PK\"", connection))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        rows.Add(string.Join("|", reader.GetInt32(0), reader.GetGuid(1), reader.GetGuid(2), reader.GetGuid(3), reader.GetGuid(4), reader.GetString(5), reader.GetString(6)));
                }
            }
            return rows;
        }

        /// <summary>
        /// Looks up the exact table name in the dbo schema of information_schema.tables; mixed-case
        /// names match because the tables are created with quoted identifiers.
        /// </summary>
        private static bool TableExists(string connectionString, string table)
        {
            using (var connection = new NpgsqlConnection(connectionString))
            {
                connection.Open();
                using (var command = new NpgsqlCommand("SELECT count(*) FROM information_schema.tables WHERE table_schema = 'dbo' AND table_name = @t", connection))
                {
                    command.Parameters.AddWithValue("t", table);
                    return Convert.ToInt32(command.ExecuteScalar()) > 0;
                }
            }
        }

        private static void WithDatabase(Action<PostgreSqlDatabaseGateway, string> job)
        {
            string name = "docs_db068ep_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            Execute(ServerConnectionString, "CREATE DATABASE " + name);
            try
            {
                string connectionString = ServerConnectionString + ";Database=" + name;
                Execute(connectionString, "CREATE SCHEMA " + PostgreSqlDatabaseGateway.DefaultSchema);

                // The gateway uses the same host, database and credentials as the raw connection
                // string. Its session is opened around the job and disposed before the database is
                // dropped.
                PostgreSqlDatabaseGateway database = DatabaseGateway.CreatePostgreSqlGateway("127.0.0.1", name, "postgres", "postgres");
                using (database.CreateSession())
                    job(database, connectionString);
            }
            finally
            {
                // Pooled connections are cleared so DROP DATABASE finds none attached.
                NpgsqlConnection.ClearAllPools();
                Execute(ServerConnectionString, "DROP DATABASE IF EXISTS " + name);
            }
        }

    }
}
