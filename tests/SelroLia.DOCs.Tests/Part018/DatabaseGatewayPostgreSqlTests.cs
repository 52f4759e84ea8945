/*
 * Each test runs in a database of its own: WithDatabase creates it with the gateway's default
 * schema, opens a gateway session on it, runs the test body and drops the database afterwards.
 * Inside, tables are made with the create-table builder and rows are written with the insert
 * builder, or with raw SQL where a catalog object is needed. The select builder or other gateway
 * queries then read the data back against fixed expected values, so each assertion can be traced
 * from the inserted rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Npgsql;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Objects;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using Xunit;
using static SelroLia.DOCs.Tests.Helpers.PostgreSql;

namespace SelroLia.DOCs.Tests.Part018
{
    /// <summary>
    /// The database layer's job on PostgreSQL: a gateway made for a database creates tables, the
    /// insert and update builders write rows, and a select with a condition, a join and an order
    /// reads them back; a recursive query walks a hierarchy.
    /// </summary>
    public class DatabaseGatewayPostgreSqlTests
    {
        [Fact]
        public void CreateInsertUpdateAndSelectWithJoinAndOrder()
        {
            // The database is new for this test, so table names used by other tests here cannot
            // collide.
            WithDatabase(database =>
            {
                var createGroups = new CreateTableQueryBuilder(database.GetTableName("Groups"), database);
                createGroups.AddField(createGroups.Field("Id"), ParameterTypeId.Int, 0, false, null);
                createGroups.AddField(createGroups.Field("Title"), ParameterTypeId.NVarChar, 100, false, null);
                // Only Groups gets a primary key; Items is created without one, and the join below
                // does not depend on a key.
                createGroups.SetPrimaryKey(createGroups.Constraint("PK_Groups"), createGroups.Field("Id"));
                createGroups.ExecuteNonQuery();

                var createItems = new CreateTableQueryBuilder(database.GetTableName("Items"), database);
                createItems.AddField(createItems.Field("Id"), ParameterTypeId.Int, 0, false, null);
                createItems.AddField(createItems.Field("GroupId"), ParameterTypeId.Int, 0, false, null);
                createItems.AddField(createItems.Field("Name"), ParameterTypeId.NVarChar, 100, false, null);
                // The weights inserted below carry three decimals and are read back formatted to
                // three places, so this column has to keep them without rounding.
                createItems.AddField(createItems.Field("Weight"), ParameterTypeId.Decimal, 18, true, null, null, 3);
                createItems.ExecuteNonQuery();

                foreach (var group in new[] { (1, "Bolts"), (2, "Nuts") })
                {
                    var insert = InsertQueryBuilder.Create(database.GetTableName("Groups"), database);
                    insert.SetFieldValue(insert.Field("Id"), group.Item1);
                    // Strings go through Escape, while integer values are passed to SetFieldValue
                    // as they are.
                    insert.SetFieldValue(insert.Field("Title"), insert.Escape(group.Item2));
                    insert.ExecuteNonQuery();
                }

                // The fourth name holds a single quote, so the test also checks that Escape lets
                // "O'Brien M10" be written and read back unchanged.
                foreach (var item in new[] { (1, 1, "M8 x 40", 0.021m), (2, 2, "M8", 0.005m), (3, 1, "M6 x 20", 0.007m), (4, 2, "O'Brien M10", 0.011m) })
                {
                    var insert = InsertQueryBuilder.Create(database.GetTableName("Items"), database);
                    insert.SetFieldValue(insert.Field("Id"), item.Item1);
                    insert.SetFieldValue(insert.Field("GroupId"), item.Item2);
                    insert.SetFieldValue(insert.Field("Name"), insert.Escape(item.Item3));
                    // Decimals are escaped with their parameter type given explicitly, as the
                    // update and the filter below also do.
                    insert.SetFieldValue(insert.Field("Weight"), insert.Escape(item.Item4, ParameterTypeId.Decimal));
                    insert.ExecuteNonQuery();
                }

                // Only "M6 x 20" matches, so its weight goes from 0.007 to 0.009; that is still
                // above the filter's 0.006, so the row stays in the result and shows the updated
                // value.
                var update = UpdateQueryBuilder.Create("Items", database);
                update.SetFieldValue(update.Field("Weight"), update.Escape(0.009m, ParameterTypeId.Decimal));
                update.Where.AddTerm(update.Field("Name"), OperationType.Equal, update.Escape("M6 x 20"));
                update.ExecuteNonQuery();

                var select = SelectQueryBuilder.Create("Items", "i", database);
                Join join = select.AddJoin("Groups", "g", JoinType.Inner);
                // The join is g.Id = i.GroupId; every item's GroupId is 1 or 2, so the inner join
                // drops no item.
                join.On.AddTerm(select.Field(join.Alias, "Id"), OperationType.Equal, select.Field(select.SelectAlias, "GroupId"));
                select.AddField(select.SelectAlias, "Name");
                select.AddField(join.Alias, "Title");
                select.AddField(select.SelectAlias, "Weight");
                // Weight > 0.006 keeps 0.021, 0.009 and 0.011 and drops only "M8" at 0.005.
                select.Where.AddTerm(select.Field(select.SelectAlias, "Weight"), OperationType.GreaterThan, select.Escape(0.006m, ParameterTypeId.Decimal));
                // Ordering traced: Bolts comes before Nuts; within Bolts the names sort
                // descending, and "M8 x 40" precedes "M6 x 20" because '8' > '6'.
                select.AddOrder(select.Field(join.Alias, "Title"), SortOrder.Ascending);
                select.AddOrder(select.Field(select.SelectAlias, "Name"), SortOrder.Descending);

                // Columns are read by position in the order the fields were added (Name, Title,
                // Weight); the invariant culture keeps the decimal point a '.' whatever the
                // machine's culture.
                List<string> rows = select.ExecuteReader(reader => reader.GetString(0) + "|" + reader.GetString(1) + "|" + reader.GetDecimal(2).ToString("0.000", System.Globalization.CultureInfo.InvariantCulture)).ToList();

                Assert.Equal(new[] { "M8 x 40|Bolts|0.021", "M6 x 20|Bolts|0.009", "O'Brien M10|Nuts|0.011" }, rows);
            });
        }

        /// <summary>
        /// A hierarchy is walked by a recursive CTE: the anchor takes the children of node 1, the
        /// recursive part joins the CTE itself, and the main query reads the CTE.
        /// </summary>
        [Fact]
        public void RecursiveQueryWalksTheTree()
        {
            // Nodes 1, 2, 3 and 6 form one tree and nodes 4 and 5 another, both with root parent
            // 0; only descendants of node 1 may appear.
            WithDatabase(database =>
            {
                var createNodes = new CreateTableQueryBuilder(database.GetTableName("Nodes"), database);
                createNodes.AddField(createNodes.Field("Id"), ParameterTypeId.Int, 0, false, null);
                createNodes.AddField(createNodes.Field("ParentId"), ParameterTypeId.Int, 0, false, null);
                createNodes.ExecuteNonQuery();
                foreach (var node in new[] { (1, 0), (2, 1), (3, 2), (4, 0), (5, 4), (6, 1) })
                {
                    var insert = InsertQueryBuilder.Create(database.GetTableName("Nodes"), database);
                    insert.SetFieldValue(insert.Field("Id"), node.Item1);
                    insert.SetFieldValue(insert.Field("ParentId"), node.Item2);
                    insert.ExecuteNonQuery();
                }

                // The CTE name goes through GetFieldName, not GetTableName, and that one string
                // serves as the main query's source, the CTE's name and the recursive part's join
                // target.
                string tree = database.GetFieldName("Tree");
                var query = SelectQueryBuilder.Create(tree, database);
                query.AddField(query.Field(tree, "Id"));
                query.AddOrder(query.Field(tree, "Id"), SortOrder.Ascending);
                // The CTE declares the single column Id, which both union members must supply in
                // that position.
                CTEQueryBuilder cte = new CTEQueryBuilder(tree, query).AddField("Id");
                query.AddRecursiveQuery(cte);
                // UNION ALL keeps duplicates, but each node here has one parent, so no node is
                // reached twice.
                cte.RecursiveUnion.All = true;

                var anchor = cte.RecursiveUnion.AddSelect(database.GetTableName("Nodes"), "a");
                anchor.AddField("a", "Id");
                // Anchor traced: ParentId = 1 selects nodes 2 and 6, and node 1 itself is not
                // included.
                anchor.Where.AddTerm(anchor.Field("a", "ParentId"), OperationType.Equal, 1);

                var children = cte.RecursiveUnion.AddSelect(database.GetTableName("Nodes"), "c");
                children.AddField("c", "Id");
                Join parent = children.AddJoin(tree, "t", JoinType.Inner, true);
                // Recursion traced: node 3's parent 2 is in the CTE, so 3 is added; no node has 3
                // or 6 as parent, so the walk stops.
                parent.On.AddTerm(children.Field("t", "Id"), OperationType.Equal, children.Field("c", "ParentId"));

                // The result is 2, 3, 6 in ascending Id order; nodes 4 and 5 belong to the other
                // tree and never join.
                Assert.Equal(new[] { 2, 3, 6 }, query.ExecuteList<int>());
            });
        }

        /// <summary>
        /// The catalog lookups read the gateway's schema as its names are: the table list holds
        /// only the schema's tables, and an index named in mixed case leads to its table.
        /// </summary>
        [Fact]
        public void TableListAndIndexTableAreReadFromTheSchema()
        {
            WithDatabase(database =>
            {
                var create = new CreateTableQueryBuilder(database.GetTableName("Items"), database);
                create.AddField(create.Field("Id"), ParameterTypeId.Int, 0, false, null);
                create.ExecuteNonQuery();
                // The quoted name keeps its mixed case in the catalog, and the statement names the
                // dbo schema itself, so the table created just above must be there.
                database.ExecuteNonQuery("CREATE INDEX \"IX_Items_Id\" ON dbo.\"Items\" (\"Id\")");

                // The database is fresh, so Items is the only table the schema holds.
                Assert.Equal(new[] { "Items" }, DatabaseObjectExistQueries.GetAllTablesName(database));
                Assert.Equal("Items", DatabaseObjectExistQueries.GetIndexTable(database, "IX_Items_Id"));
            });
        }

        /// <summary>
        /// A generated column added with a default, as the other NOT NULL columns get one, is
        /// created from its expression alone and reads the computed value.
        /// </summary>
        [Fact]
        public void AGeneratedColumnGivenADefaultIsAddedFromItsExpression()
        {
            WithDatabase(database =>
            {
                var create = new CreateTableQueryBuilder(database.GetTableName("Parts"), database);
                create.AddField(create.Field("Name"), ParameterTypeId.NVarChar, 50, false, null);
                create.ExecuteNonQuery();
                // The expression references Name through GetFieldName so that the column is quoted
                // the way the gateway names it; the "none" default must not end up in the rows.
                new AlterFieldQueryBuilder("Parts", "NameUpper", ParameterTypeId.NVarChar, database, "UPPER(" + database.GetFieldName("Name") + ")") { Size = 50, DefaultValue = "none" }
                    .ExecuteNonQuery();
                // Only Name is written; NameUpper gets its value from the expression.
                var insert = InsertQueryBuilder.Create(database.GetTableName("Parts"), database);
                insert.SetFieldValue(insert.Field("Name"), insert.Escape("bolt"));
                insert.ExecuteNonQuery();

                var select = SelectQueryBuilder.Create("Parts", "p", database);
                select.AddField("p", "NameUpper");

                // "bolt" passes through UPPER and reads back as "BOLT", not the default "none".
                Assert.Equal(new[] { "BOLT" }, select.ExecuteReader(reader => reader.GetString(0)).ToList());
            });
        }

        /// <summary>
        /// A typed list reads a small-integer column into a property of a byte-based enum.
        /// </summary>
        [Fact]
        public void TypedListReadsByteEnumFromSmallIntColumn()
        {
            WithDatabase(database =>
            {
                var create = new CreateTableQueryBuilder(database.GetTableName("Kinds"), database);
                create.AddField(create.Field("Kind"), ParameterTypeId.TinyInt, 0, false, null);
                create.ExecuteNonQuery();
                var insert = InsertQueryBuilder.Create(database.GetTableName("Kinds"), database);
                // The stored value 2 must come back as ByteKind.Second.
                insert.SetFieldValue(insert.Field("Kind"), 2);
                insert.ExecuteNonQuery();

                var select = SelectQueryBuilder.Create("Kinds", "k", database);
                select.AddField("k", "Kind");

                // Column "Kind" is matched to the property of that name, and the integer read must
                // be converted to the enum's byte base type.
                Assert.Equal(ByteKind.Second, select.ExecuteTypedList<KindRow>(new[] { "Kind" }).Single().Kind);
            });
        }

        public enum ByteKind : byte { First = 1, Second = 2 }

        public class KindRow
        {
            public ByteKind Kind { get; set; }
        }

        /// <summary>
        /// Runs the job in a session of a gateway for a new database (with the gateway's default
        /// schema, which the setup of a database creates) and drops the database afterwards.
        /// </summary>
        private static void WithDatabase(Action<PostgreSqlDatabaseGateway> job)
        {
            // The name is a prefix plus the first 12 of the 32 lowercase hex digits of a new GUID,
            // so it is a valid unquoted identifier and differs per run.
            string name = "docs_db018_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            Execute(ServerConnectionString, "CREATE DATABASE " + name);
            try
            {
                // The schema is made through a connection to the new database before the gateway
                // exists, since the gateway's tables go into it.
                Execute(ServerConnectionString + ";Database=" + name, "CREATE SCHEMA " + PostgreSqlDatabaseGateway.DefaultSchema);

                PostgreSqlDatabaseGateway database = DatabaseGateway.CreatePostgreSqlGateway("127.0.0.1", name, "postgres", "postgres");
                // The session is disposed right after the job, before the finally block drops the
                // database.
                using (database.CreateSession())
                    job(database);
            }
            finally
            {
                // PostgreSQL refuses to drop a database that still has open connections, so pooled
                // idle connections to it are closed first.
                NpgsqlConnection.ClearAllPools();
                Execute(ServerConnectionString, "DROP DATABASE IF EXISTS " + name);
            }
        }

    }
}
