/*
 * Creates a PostgreSQL database with a unique name, fills one table, reads a filtered select
 * through DataRowReadAction into a table that already has a clashing column, then checks column
 * types, nullability, values and the renamed column. The database is dropped in a finally block,
 * so a failed assert leaves nothing behind.
 */
using System;
using Npgsql;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Extensions;
using Xunit;
using static SelroLia.DOCs.Tests.Helpers.PostgreSql;

namespace SelroLia.DOCs.Tests.Part014
{
    /// <summary>
    /// DataRowReadAction is how the database layer (018) and the SQL mapper (072) turn a query
    /// result into a DynamicDataTable; here it reads a select from a PostgreSQL database the test
    /// creates and drops.
    /// </summary>
    public class DataRowReadActionTests
    {
        [Fact]
        public void SelectResultBecomesTypedColumnsWithNulls()
        {
            // Twelve hex characters of a new GUID give each run its own database name.
            string database = "docs_rowread_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            // Connects to the postgres database because the one being created does not exist yet.
            Execute(ServerConnectionString + ";Database=postgres", "CREATE DATABASE " + database);
            try
            {
                using (var connection = new NpgsqlConnection(ServerConnectionString + ";Database=" + database))
                {
                    connection.Open();
                    using (var command = new NpgsqlCommand(
                        "CREATE TABLE items (id integer NOT NULL, name text, price numeric, name2 text);" +
                        "INSERT INTO items VALUES (1, 'Bolt', 2.5, 'x'), (2, NULL, NULL, 'y'), (3, 'Nut', 0.1, 'z');", connection))
                    {
                        command.ExecuteNonQuery();
                    }

                    var table = new DynamicDataTable("RESULT");
                    // This column is added before reading so that the reader's own name2 column
                    // clashes with it and must be renamed.
                    table.AddStringColumn("name2");
                    // Leaving out id 3 and ordering descending puts id 2, the row with NULL name
                    // and price, at row 0 and id 1 at row 1.
                    using (var command = new NpgsqlCommand("SELECT id, name, price, name2 FROM items WHERE id <> 3 ORDER BY id DESC", connection))
                    using (var reader = command.ExecuteReader())
                    {
                        // The action is built once on the open reader, and Read is then called
                        // once for each row the reader moves to.
                        var readAction = new DataRowReadAction(table, reader);
                        while (reader.Read())
                            readAction.Read();
                    }

                    Assert.Equal(2, table.RowCount);
                    var id = table.Find("id");
                    var name = table.Find("name");
                    var price = table.Find("price");
                    Assert.Equal(DynamicDataType.Int32, id.Type);
                    // The name column is nullable because row 0 holds a NULL.
                    Assert.True(name.IsNullable);
                    Assert.Equal(DynamicDataType.Decimal, price.Type);
                    Assert.Equal(new object[] { 2, 1 }, new[] { id.GetWrappedValue(0), id.GetWrappedValue(1) });
                    Assert.Null(name.GetWrappedValue(0));
                    Assert.Null(price.GetWrappedValue(0));
                    Assert.Equal("Bolt", name.GetWrappedValue(1));
                    Assert.Equal(2.5m, price.GetWrappedValue(1));
                    // the table already had a name2 column, so the reader's gets a new name
                    Assert.Equal("y", table.Find("name21").GetWrappedValue(0));
                }
            }
            finally
            {
                // IF EXISTS lets the drop run even when creating the database failed.
                Execute(ServerConnectionString + ";Database=postgres", "DROP DATABASE IF EXISTS " + database);
            }
        }

    }
}
