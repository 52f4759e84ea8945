/*
 * Runs the setup's column rename against a fresh PostgreSQL database for each test and compares
 * the table's column names, in order, before and after. WithDatabase creates the database, adds
 * the default schema and opens a session on a gateway that it hands to the test. Each test then
 * builds a two-column Items table with CreateItemsTable and reads the columns back with
 * ReadColumns. The first test runs RenameFieldAction twice and clears the cached column state
 * between the runs. The second test calls RenameFieldQueryBuilder directly, both with its
 * SkipRenameIfNotExists guard and without it.
 */
using System;
using System.Collections.Generic;
using Npgsql;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.ServerSetup.Actions;
using Xunit;
using static SelroLia.DOCs.Tests.Helpers.PostgreSql;

namespace SelroLia.DOCs.Tests.Part068
{
    /// <summary>
    /// The setup's column rename on PostgreSQL: the action renames a column and, with the skip
    /// flag, does nothing when run again; the query builder's own skip guard leaves a table
    /// without the column alone, where the plain rename fails.
    /// </summary>
    public class RenameFieldActionPostgreSqlTests
    {
        [Fact]
        public void ActionRenamesTheColumnAndARerunWithSkipChangesNothing()
        {
            WithDatabase(database =>
            {
                string tableName = CreateItemsTable(database);

                // Both runs pass the same trailing true. The rerun depends on it: when it runs,
                // Caption is already gone and the table must be left as it is.
                var action = new RenameFieldAction(tableName, "Caption", "Title", true) { Database = database };
                action.Run();
                Assert.Equal(new[] { "Id", "Title" }, ReadColumns(database));

                // The rerun must see the table as it is after the first rename. The cached
                // column-existence entry for this table is therefore removed, so the rerun does
                // not answer from what was cached during the first run.
                TableColumnsExistCache.Instance.RemoveTable(database, tableName);
                var rerun = new RenameFieldAction(tableName, "Caption", "Title", true) { Database = database };
                rerun.Run();
                Assert.Equal(new[] { "Id", "Title" }, ReadColumns(database));
            });
        }

        [Fact]
        public void SkipGuardOfTheQueryLeavesATableWithoutTheColumnAlone()
        {
            WithDatabase(database =>
            {
                string tableName = CreateItemsTable(database);

                // With the guard on, renaming a column that does not exist raises no exception and
                // leaves both columns where they were.
                new RenameFieldQueryBuilder(tableName, "Missing", "Other", database) { SkipRenameIfNotExists = true }.ExecuteNonQuery();
                Assert.Equal(new[] { "Id", "Caption" }, ReadColumns(database));

                // The guard blocks only a missing source column. A rename whose source column
                // exists still goes through, and Caption becomes Title.
                new RenameFieldQueryBuilder(tableName, "Caption", "Title", database) { SkipRenameIfNotExists = true }.ExecuteNonQuery();
                Assert.Equal(new[] { "Id", "Title" }, ReadColumns(database));

                // Without the guard, the same missing-column rename fails on the server. ThrowsAny
                // accepts any exception type here, because the exception comes from the data
                // provider.
                Assert.ThrowsAny<Exception>(() =>
                    new RenameFieldQueryBuilder(tableName, "Missing", "Other", database).ExecuteNonQuery());
            });
        }

        private static string CreateItemsTable(DatabaseGateway database)
        {
            // ReadColumns filters information_schema by the literal table_name 'Items'. The tests
            // therefore rely on the name from GetTableName keeping that table_name on PostgreSQL.
            string tableName = database.GetTableName("Items");
            var create = new CreateTableQueryBuilder(tableName, database);
            create.AddField(create.Field("Id"), ParameterTypeId.Int, 0, false, null);
            create.AddField(create.Field("Caption"), ParameterTypeId.NVarChar, 50, true, null);
            // Id is created with the false flag and becomes the primary key. Caption is given a
            // length of 50.
            create.SetPrimaryKey(create.Constraint("PK_Items"), create.Field("Id"));
            create.ExecuteNonQuery();
            return tableName;
        }

        private static List<string> ReadColumns(DatabaseGateway database)
        {
            var columns = new List<string>();
            // The query orders by ordinal_position, so a renamed column keeps its place. Caption
            // at position 2 becomes Title at position 2, which is the order the assertions expect.
            var read = new RawQuery(database,
                "SELECT column_name FROM information_schema.columns WHERE table_name = 'Items' ORDER BY ordinal_position", true);
            using (var reader = read.ExecuteReader())
                while (reader.Read())
                    columns.Add(reader.GetString(0));
            return columns;
        }

        private static void WithDatabase(Action<PostgreSqlDatabaseGateway> job)
        {
            // The N format gives lower-case hex without hyphens. Twelve of those characters make a
            // unique database name that is also a valid unquoted identifier.
            string name = "docs_db068rn_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            Execute(ServerConnectionString, "CREATE DATABASE " + name);
            try
            {
                // The new database has no default schema of the gateway yet. The schema is created
                // before the gateway connects and any table is built.
                Execute(ServerConnectionString + ";Database=" + name, "CREATE SCHEMA " + PostgreSqlDatabaseGateway.DefaultSchema);

                PostgreSqlDatabaseGateway database = DatabaseGateway.CreatePostgreSqlGateway("127.0.0.1", name, "postgres", "postgres");
                // The session is disposed when the job returns or throws, which happens before the
                // finally block drops the database.
                using (database.CreateSession())
                    job(database);
            }
            finally
            {
                // PostgreSQL will not drop a database that still has open connections. Pooled
                // connections to it are closed first.
                NpgsqlConnection.ClearAllPools();
                Execute(ServerConnectionString, "DROP DATABASE IF EXISTS " + name);
            }
        }

    }
}
