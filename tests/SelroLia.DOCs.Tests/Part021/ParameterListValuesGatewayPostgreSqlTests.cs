/*
 * Runs the list-values gateway against a throwaway PostgreSQL database and checks what a save with
 * reload leaves behind. Each test creates a database with a unique name and its default schema,
 * then opens a gateway session. It builds the list-values table with CreateListValuesTable and
 * calls SaveListValues with the reload flag set. It then inspects either the attribute's
 * ListValues or the stored attribute values. Cleanup clears Npgsql's pools before dropping the
 * database, because PostgreSQL will not drop a database that still has open connections, and
 * pooled ones would otherwise stay open.
 */
using System;
using System.Linq;
using Npgsql;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using Xunit;
using static SelroLia.DOCs.Tests.Helpers.PostgreSql;

namespace SelroLia.DOCs.Tests.Part021
{
    /// <summary>
    /// The allowed list values of an attribute as the attribute editor saves them: a save with
    /// reload hands the attribute back with the list as it is stored now.
    /// </summary>
    public class ParameterListValuesGatewayPostgreSqlTests
    {
        [Fact]
        public void SavingWithReloadAfterDeletingAllValuesLeavesAnEmptyList()
        {
            // The "N" format gives 32 lowercase hex digits with no dashes, and the first 12 are
            // kept, as in "docs_db021_3f9a0c1b2d4e". The result is a lowercase unquoted identifier
            // that differs on every run, so parallel or failed runs never share a database.
            string name = "docs_db021_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            // The database is created over the server-level connection before the try, so the
            // finally block only ever drops a database that this test created.
            Execute(ServerConnectionString, "CREATE DATABASE " + name);
            try
            {
                // Appending ";Database=" points the connection at the new database. The gateway
                // puts its tables in DefaultSchema, which must exist before any CREATE TABLE.
                Execute(ServerConnectionString + ";Database=" + name, "CREATE SCHEMA " + PostgreSqlDatabaseGateway.DefaultSchema);
                PostgreSqlDatabaseGateway database = DatabaseGateway.CreatePostgreSqlGateway("127.0.0.1", name, "postgres", "postgres");
                // The table creation, the seed insert and the save all run inside this one
                // session, which is disposed before the finally block drops the database.
                using (database.CreateSession())
                {
                    // The table name must match SystemTables.ParameterListValues, which the
                    // gateway below is built on. Otherwise the gateway would read and write a
                    // table that does not exist.
                    CreateListValuesTable(database, "ParameterListValues");

                    // The same Guid keys the stored row and the in-memory value, so the deletion
                    // marker below refers to a row that is really in the table.
                    Guid steel = Guid.NewGuid();
                    var insert = InsertQueryBuilder.Create(database.GetTableName("ParameterListValues"), database);
                    insert.SetFieldValue(insert.Field("Guid"), insert.Escape(steel));
                    // ParameterID 7 matches material.Key.Id, which ties the row to the attribute.
                    // Text and Guid values go through Escape, while integers are passed as they
                    // are.
                    insert.SetFieldValue(insert.Field("ParameterID"), 7);
                    insert.SetFieldValue(insert.Field("Name"), insert.Escape("Steel"));
                    insert.SetFieldValue(insert.Field("Value"), insert.Escape("Steel"));
                    insert.SetFieldValue(insert.Field("Order"), 0);
                    insert.ExecuteNonQuery();

                    // The in-memory attribute mirrors the stored row: id 7 with one list value,
                    // Steel.
                    var material = new ParameterInfo(ParameterTypeId.NVarChar) { ListType = ParameterValueListType.Fixed };
                    material.Key.Id = 7;
                    material.ListValues = new ParameterListValueCollection { new ParameterListValue { Key = steel, Name = "Steel", Value = "Steel" } };

                    var gateway = new ParameterListValuesGateway<SystemTables>(database, null, SystemTables.ParameterListValues);
                    // The changes hold only a deletion marker for the Steel key. With reload set
                    // to true, the attribute's list is expected to be read back from the table
                    // after the delete.
                    gateway.SaveListValues(material, new ParameterListValueCollection { new UpdatedParameterListValue { Key = steel, Deleted = true } }, true);

                    // The table holds no row left for parameter 7, so the reloaded list has to be
                    // empty rather than still holding Steel.
                    Assert.Empty(material.ListValues);
                }
            }
            finally
            {
                // Pools are cleared before the drop so that no idle pooled connection keeps the
                // database in use.
                NpgsqlConnection.ClearAllPools();
                Execute(ServerConnectionString, "DROP DATABASE IF EXISTS " + name);
            }
        }
        [Fact]
        public void TwoNewValuesOfAnExtendedAttributeAreSavedTogether()
        {
            string name = "docs_db021_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            Execute(ServerConnectionString, "CREATE DATABASE " + name);
            try
            {
                Execute(ServerConnectionString + ";Database=" + name, "CREATE SCHEMA " + PostgreSqlDatabaseGateway.DefaultSchema);
                PostgreSqlDatabaseGateway database = DatabaseGateway.CreatePostgreSqlGateway("127.0.0.1", name, "postgres", "postgres");
                using (database.CreateSession())
                {
                    // This table is named after
                    // ExtendedParameters.Tables.ExtendedParameterListValues, which the
                    // extended-attribute gateway below uses.
                    CreateListValuesTable(database, "ExtendedParameterListValues");

                    // No rows are seeded for id 12, and the list starts empty, so everything the
                    // reload returns must come from this save.
                    var colour = new ExtendedParameterInfo { ParameterType = ParameterTypeId.NVarChar, ListType = ParameterValueListType.Fixed };
                    colour.Key.Id = 12;
                    colour.ListValues = new ParameterListValueCollection();

                    var gateway = new ParameterListValuesGateway<ExtendedParameters.Tables>(database, null, ExtendedParameters.Tables.ExtendedParameterListValues);
                    // Neither value carries a Key, so both are new rows. Order 0 and 1 set the
                    // order the reload is expected to return.
                    gateway.SaveListValues(colour, new ParameterListValueCollection
                    {
                        new UpdatedParameterListValue { Name = "Red", Value = "Red", Order = 0 },
                        new UpdatedParameterListValue { Name = "Blue", Value = "Blue", Order = 1 },
                    }, true);

                    // The reloaded list must hold both values in Order sequence, Red and then
                    // Blue, and not just one of them.
                    Assert.Equal(new[] { "Red", "Blue" }, colour.ListValues.Select(v => v.Value));
                }
            }
            finally
            {
                NpgsqlConnection.ClearAllPools();
                Execute(ServerConnectionString, "DROP DATABASE IF EXISTS " + name);
            }
        }

        /// <summary>
        /// A list value of an extended attribute saved with another text rewrites the attribute's
        /// stored values that held the old text, and no other attribute's.
        /// </summary>
        [Fact]
        public void ChangingAnExtendedListValueRewritesTheAttributesStoredValues()
        {
            string name = "docs_db021_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            Execute(ServerConnectionString, "CREATE DATABASE " + name);
            // The attribute is created before the try so the finally block can take its id out of
            // ParameterInfoCache even when the test fails.
            var colour = new ExtendedParameterInfo { ParameterType = ParameterTypeId.NVarChar, ListType = ParameterValueListType.Fixed };
            colour.Key.Id = 91012;
            try
            {
                Execute(ServerConnectionString + ";Database=" + name, "CREATE SCHEMA " + PostgreSqlDatabaseGateway.DefaultSchema);
                PostgreSqlDatabaseGateway database = DatabaseGateway.CreatePostgreSqlGateway("127.0.0.1", name, "postgres", "postgres");
                using (database.CreateSession())
                {
                    CreateListValuesTable(database, "ExtendedParameterListValues");
                    // The values table name is derived from the attribute's Table. The rows
                    // written here have to sit in the same table the gateway rewrites.
                    string valuesTable = database.GetTableName(ExtendedParameterTypeTables.GetExtendedParameterValuesTableName(colour.Table));
                    var values = new CreateTableQueryBuilder(valuesTable, database);
                    values.AddField(values.Field("ObjectId"), ParameterTypeId.Int, 0, false, null);
                    values.AddField(values.Field("ParameterId"), ParameterTypeId.Int, 0, false, null);
                    values.AddField(values.Field("Value"), ParameterTypeId.NVarChar, 255, false, null);
                    values.ExecuteNonQuery();
                    // Objects 1 and 2 belong to attribute 91012 with Red and Blue. Object 3 holds
                    // Red under a different attribute, 91013, and serves as a control that must
                    // stay untouched.
                    database.ExecuteNonQuery("INSERT INTO " + valuesTable + " VALUES (1, 91012, 'Red'), (2, 91012, 'Blue'), (3, 91013, 'Red')");

                    var gateway = new ParameterListValuesGateway<ExtendedParameters.Tables>(database, null, ExtendedParameters.Tables.ExtendedParameterListValues);
                    colour.ListValues = new ParameterListValueCollection();
                    // The first save creates Red, and the reload gives it a stored Key, which the
                    // second save refers to.
                    gateway.SaveListValues(colour, new ParameterListValueCollection { new UpdatedParameterListValue { Name = "Red", Value = "Red", Order = 0 } }, true);
                    // The second save runs with the attribute in the process-wide
                    // ParameterInfoCache. The finally block removes it again so later tests do not
                    // see it.
                    ParameterInfoCache.Add(colour);
                    // Reusing the stored Key turns this entry into an update of Red to Crimson
                    // instead of a new value.
                    gateway.SaveListValues(colour, new ParameterListValueCollection
                    {
                        new UpdatedParameterListValue { Key = colour.ListValues.Single().Key, Name = "Crimson", Value = "Crimson", Order = 0 },
                    }, true);

                    // Rows are ordered by ObjectId so that the expected list lines up with objects
                    // 1, 2 and 3.
                    var select = SelectQueryBuilder.Create(valuesTable, "v", database);
                    select.AddField("v", "Value");
                    select.AddOrder(select.Field("v", "ObjectId"), SortOrder.Ascending);
                    // Object 1 changes from Red to Crimson. Object 2 keeps Blue because its text
                    // differs. Object 3 keeps Red because it belongs to attribute 91013.
                    Assert.Equal(new[] { "Crimson", "Blue", "Red" }, select.ExecuteReader(reader => reader.GetString(0)).ToList());
                }
            }
            finally
            {
                // The cache is shared across the test run, so the id is removed whatever the
                // outcome of the test.
                ParameterInfoCache.Remove(new[] { colour.Key.Id });
                NpgsqlConnection.ClearAllPools();
                Execute(ServerConnectionString, "DROP DATABASE IF EXISTS " + name);
            }
        }

        /// <summary>The list values table as the gateway reads and writes it.</summary>
        private static void CreateListValuesTable(DatabaseGateway database, string tableName)
        {
            // The columns are Guid, ParameterID, Name, Value, Icon and Order. These are the fields
            // the seed insert and the gateway's saves use, and each test passes the table name its
            // gateway expects.
            var table = new CreateTableQueryBuilder(database.GetTableName(tableName), database);
            table.AddField(table.Field("Guid"), ParameterTypeId.UniqueIdentifier, 0, false, null);
            table.AddField(table.Field("ParameterID"), ParameterTypeId.Int, 0, false, null);
            table.AddField(table.Field("Name"), ParameterTypeId.NVarChar, 255, false, null);
            table.AddField(table.Field("Value"), ParameterTypeId.NVarChar, 255, false, null);
            // Icon is the only column declared with true in this argument position, and none of
            // the inserts in these tests set it.
            table.AddField(table.Field("Icon"), ParameterTypeId.VarBinary, 0, true, null);
            table.AddField(table.Field("Order"), ParameterTypeId.Int, 0, false, null);
            table.ExecuteNonQuery();
        }
    }
}
