/*
 * Checks the reference rights query against a throwaway PostgreSQL database holding only the two
 * tables the query reads. WithDatabase creates the database and its schema, opens a session for
 * the test and drops everything afterwards. CreateTable and Insert build tables and rows through
 * the project's own query builders, so table names and value literals come from the same gateway
 * the query uses. The test fills the rights table with rows that each fail a different condition,
 * then compares what the query returns for reference 10.
 */
using System;
using System.Linq;
using Npgsql;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using Xunit;
using static SelroLia.DOCs.Tests.Helpers.PostgreSql;

namespace SelroLia.DOCs.Tests.Part021
{
    /// <summary>
    /// The rights query of a reference, run on a small rights schema: only rights in force now,
    /// of the asked references, whose access group exists; reference rights (ObjectID 0) apart
    /// from object rights.
    /// </summary>
    public class AccessRightsQueryPostgreSqlTests
    {
        /// <summary>
        /// Only two of the five rights pass: (1, 10, 0) is the reference right and (2, 10, 5) an
        /// object right. (2, 10, 6) ended yesterday, (3, 10, 7) names group 3, which has no
        /// AccessGroups row, and (1, 11, 0) belongs to reference 11.
        /// </summary>
        [Fact]
        public void ReadsRightsInForceOfTheReference()
        {
            WithDatabase(database =>
            {
                // AccessGroups gets no date columns, hence the empty array.
                CreateTable(database, SystemTables.AccessGroups.ToString(), new[] { "PK", "TypeID" }, new string[0]);
                CreateTable(database, SystemTables.xAccessRights.ToString(),
                    new[] { "AccessTypeID", "AccessGroupID", "UserID", "ReferenceID", "ObjectID", "LinkID", "AccessDirection" }, new[] { "StartDate", "EndDate" });

                Insert(database, SystemTables.AccessGroups.ToString(), ("PK", 1), ("TypeID", 1));
                Insert(database, SystemTables.AccessGroups.ToString(), ("PK", 2), ("TypeID", 2));
                // One day on either side of now keeps each start and end clearly before or after
                // the moment the query runs.
                DateTime past = DateTime.Now.AddDays(-1), future = DateTime.Now.AddDays(1);
                // group, reference, object, type, start, end
                foreach (var right in new[] { (1, 10, 0, 1, past, future), (2, 10, 5, 2, past, future), (2, 10, 6, 2, past, past),
                                              (3, 10, 7, 2, past, future), (1, 11, 0, 1, past, future) })
                    Insert(database, SystemTables.xAccessRights.ToString(), ("AccessGroupID", right.Item1), ("ReferenceID", right.Item2), ("ObjectID", right.Item3),
                        ("AccessTypeID", right.Item4), ("UserID", 0), ("LinkID", 0), ("AccessDirection", 0), ("StartDate", right.Item5), ("EndDate", right.Item6));

                // Each row is written as its first and fourth column, and the strings are sorted
                // so the query's row order does not matter. By the data, "1/0" comes from the
                // group 1 reference right.
                string Read(bool references, bool objects) => string.Join(",", AccessGatewayQueries.BuildGetAccessesQuery(database, new[] { 10 }, references, objects)
                    .ExecuteReader(r => r.GetInt32(0) + "/" + r.GetInt32(3)).OrderBy(s => s));

                // The two flags pick reference rights, object rights or both; with both set, the
                // two single results simply add up.
                Assert.Equal("1/0", Read(true, false));
                Assert.Equal("2/5", Read(false, true));
                Assert.Equal("1/0,2/5", Read(true, true));
            });
        }

        private static void CreateTable(PostgreSqlDatabaseGateway database, string table, string[] intColumns, string[] dateColumns)
        {
            var create = new CreateTableQueryBuilder(database.GetTableName(table), database);
            foreach (string column in intColumns)
                create.AddField(create.Field(column), ParameterTypeId.Int, 0, false, null);
            foreach (string column in dateColumns)
                create.AddField(create.Field(column), ParameterTypeId.DateTime, 0, false, null);
            create.ExecuteNonQuery();
        }

        /// <summary>
        /// Each value passes through database.Escape before it is set, the DateTime values
        /// included.
        /// </summary>
        private static void Insert(PostgreSqlDatabaseGateway database, string table, params (string Column, object Value)[] values)
        {
            var insert = InsertQueryBuilder.Create(database.GetTableName(table), database);
            foreach (var value in values)
                insert.SetFieldValue(insert.Field(value.Column), database.Escape(value.Value));
            insert.ExecuteNonQuery();
        }

        private static void WithDatabase(Action<PostgreSqlDatabaseGateway> job)
        {
            string name = "docs_acc021_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            Execute(ServerConnectionString, "CREATE DATABASE " + name);
            try
            {
                Execute(ServerConnectionString + ";Database=" + name, "CREATE SCHEMA " + PostgreSqlDatabaseGateway.DefaultSchema);
                PostgreSqlDatabaseGateway database = DatabaseGateway.CreatePostgreSqlGateway("127.0.0.1", name, "postgres", "postgres");
                // The session stays open for the whole job and is disposed before the finally
                // runs.
                using (database.CreateSession())
                    job(database);
            }
            finally
            {
                // Pooled connections still open on the test database would make PostgreSQL refuse
                // the DROP DATABASE below.
                NpgsqlConnection.ClearAllPools();
                Execute(ServerConnectionString, "DROP DATABASE IF EXISTS " + name);
            }
        }

    }
}
