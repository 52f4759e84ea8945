/*
 * Exercises the PostgreSQL structure builders that read, drop and create a primary key and that
 * rename a column. Each test runs in a fresh database that WithDatabase creates and drops. The key
 * test reads the catalog after each step, so a key that was left behind or built in the wrong
 * column order shows up in the field list.
 */
using System;
using System.Collections.Generic;
using Npgsql;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using Xunit;
using PrimaryKey = SelroLia.DOCs.Database.Structure.PrimaryKey;
using static SelroLia.DOCs.Tests.Helpers.PostgreSql;

namespace SelroLia.DOCs.Tests.Part018
{
    /// <summary>
    /// The structure queries that rebuild a link table's key on PostgreSQL: the key is read from
    /// the catalog, dropped and added again over other columns; a column is renamed.
    /// </summary>
    public class PrimaryKeyAndRenameQueriesPostgreSqlTests
    {
        [Fact]
        public void KeyIsReadDroppedAndRebuiltOverOtherColumns()
        {
            WithDatabase(database =>
            {
                string tableName = database.GetTableName("Links");
                var create = new CreateTableQueryBuilder(tableName, database);
                create.AddField(create.Field("MasterID"), ParameterTypeId.Int, 0, false, null);
                create.AddField(create.Field("SlaveID"), ParameterTypeId.Int, 0, false, null);
                // The first key covers MasterID alone, so rebuilding it over both columns is a
                // visible change.
                create.SetPrimaryKey(create.Constraint("PK_Links"), create.Field("MasterID"));
                create.ExecuteNonQuery();

                // GetPrimaryKey reads the key's name and columns from the catalog; the drop below
                // is given the name read here.
                PrimaryKey key = GetPrimaryKeysQueryBuilder.GetPrimaryKey(database, tableName);
                Assert.NotNull(key);
                Assert.Equal(new[] { "MasterID" }, key.Fields);

                new DeletePrimaryKeyQueryBuilder(tableName, key.KeyName, database).ExecuteNonQuery();
                // Once the key is gone, GetPrimaryKey returns null rather than an empty key.
                Assert.Null(GetPrimaryKeysQueryBuilder.GetPrimaryKey(database, tableName));

                // The columns are listed with SlaveID first. The assertion below expects that
                // order back, so the key keeps the order it was given rather than the table's
                // column order.
                CreatePrimaryKeyQueryBuilder.Create(database, tableName, "PK_Links_Both", new[] { "SlaveID", "MasterID" })
                    .ExecuteNonQuery();

                PrimaryKey rebuilt = GetPrimaryKeysQueryBuilder.GetPrimaryKey(database, tableName);
                Assert.Equal(new[] { "SlaveID", "MasterID" }, rebuilt.Fields);
            });
        }

        [Fact]
        public void RenamedColumnIsReadUnderItsNewName()
        {
            WithDatabase(database =>
            {
                string tableName = database.GetTableName("Items");
                var create = new CreateTableQueryBuilder(tableName, database);
                create.AddField(create.Field("Id"), ParameterTypeId.Int, 0, false, null);
                create.AddField(create.Field("Caption"), ParameterTypeId.NVarChar, 50, true, null);
                create.SetPrimaryKey(create.Constraint("PK_Items"), create.Field("Id"));
                create.ExecuteNonQuery();

                // The column names may come quoted, as the parameter gateway passes them.
                new RenameFieldQueryBuilder(tableName, database.Naming.GetFieldName("Caption"), "Title", database).ExecuteNonQuery();

                var columns = new List<string>();
                // The table was created with a quoted name, so 'Items' has to match its case
                // exactly; the fresh database holds no other table of that name in any schema.
                var read = new RawQuery(database,
                    "SELECT column_name FROM information_schema.columns WHERE table_name = 'Items' ORDER BY ordinal_position", true);
                using (var reader = read.ExecuteReader())
                    while (reader.Read())
                        columns.Add(reader.GetString(0));

                // ordinal_position does not change on a rename, so Title is still the second
                // column and Caption no longer appears.
                Assert.Equal(new[] { "Id", "Title" }, columns);
            });
        }

        private static void WithDatabase(Action<PostgreSqlDatabaseGateway> job)
        {
            // The setup is the same as in the gateway tests, with a prefix of its own, and the
            // pools are cleared before the drop for the same reason.
            string name = "docs_db018pk_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            Execute(ServerConnectionString, "CREATE DATABASE " + name);
            try
            {
                Execute(ServerConnectionString + ";Database=" + name, "CREATE SCHEMA " + PostgreSqlDatabaseGateway.DefaultSchema);

                PostgreSqlDatabaseGateway database = DatabaseGateway.CreatePostgreSqlGateway("127.0.0.1", name, "postgres", "postgres");
                using (database.CreateSession())
                    job(database);
            }
            finally
            {
                NpgsqlConnection.ClearAllPools();
                Execute(ServerConnectionString, "DROP DATABASE IF EXISTS " + name);
            }
        }

    }
}
