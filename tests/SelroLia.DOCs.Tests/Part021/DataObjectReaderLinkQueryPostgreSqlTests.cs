/*
 * One test builds a five-column links table in a fresh database, fills it with three
 * master-to-slave rows and describes the groups with in-memory ParameterGroup objects instead of
 * tables. It asks DataObjectReader for the to-many link query from the slave group for object 5,
 * runs it and compares the returned slave/master pairs. WithDatabase creates and drops the
 * database around the test body.
 */
using System;
using System.Linq;
using Npgsql;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;
using Xunit;
using static SelroLia.DOCs.Tests.Helpers.PostgreSql;

namespace SelroLia.DOCs.Tests.Part021
{
    /// <summary>
    /// The link query of a reference's to-many link, run on a small links table: read from the
    /// slave side, with the master group among the loaded groups, it gives each slave object its
    /// masters.
    /// </summary>
    public class DataObjectReaderLinkQueryPostgreSqlTests
    {
        [Fact]
        public void SlaveSideReadsTheMastersOfItsObjects()
        {
            WithDatabase(database =>
            {
                // Only the links table exists; Ref_10 and Ref_20, named by the groups below, are
                // never created in this database.
                var create = new CreateTableQueryBuilder(database.GetTableName("Links_30"), database);
                foreach (string column in new[] { "MasterID", "SlaveID", "AddedClientViewID", "DeletedClientViewID", "DeletedChangelistID" })
                    create.AddField(create.Field(column), ParameterTypeId.Int, 0, false, null);
                create.ExecuteNonQuery();

                // Masters 1 and 2 link to slave 5 and master 3 links to slave 6, so object 5 has
                // two masters and object 6 has one.
                foreach (var row in new[] { (1, 5), (2, 5), (3, 6) })
                {
                    var insert = InsertQueryBuilder.Create(database.GetTableName("Links_30"), database);
                    insert.SetFieldValue(insert.Field("MasterID"), row.Item1);
                    insert.SetFieldValue(insert.Field("SlaveID"), row.Item2);
                    // These three columns get 0 on every row.
                    insert.SetFieldValue(insert.Field("AddedClientViewID"), 0);
                    insert.SetFieldValue(insert.Field("DeletedClientViewID"), 0);
                    insert.SetFieldValue(insert.Field("DeletedChangelistID"), 0);
                    insert.ExecuteNonQuery();
                }

                var master = new ParameterGroup { Key = new GuidKey(10, Guid.NewGuid()), GroupType = ParameterGroupType.Reference, TableName = "Ref_10" };
                var slave = new ParameterGroup { Key = new GuidKey(20, Guid.NewGuid()), GroupType = ParameterGroupType.Reference, TableName = "Ref_20" };
                // MasterGroupId 10 and SlaveGroupId 20 match the numeric parts of the master's and
                // slave's keys, which is how the link ties to both groups.
                var link = new ParameterGroup { Key = new GuidKey(30, Guid.NewGuid()), GroupType = ParameterGroupType.Link, TableName = "Links_30", MasterGroupId = 10, SlaveGroupId = 20 };

                // The id array holds only slave object 5, so row (3, 6) must not come back.
                var query = DataObjectReader.CreateLinkToManyQuery(database, false, 0, slave, link, new ParameterGroupCollection(new[] { master, slave }), new[] { 5 });

                Assert.NotNull(query);
                var rows = query.ExecuteReader(r => r.GetInt32(0) + "/" + r.GetInt32(1)).OrderBy(s => s).ToList();
                // Column 0 is the slave and column 1 the master: 5 with masters 1 and 2.
                Assert.Equal(new[] { "5/1", "5/2" }, rows);
            });
        }

        private static void WithDatabase(Action<PostgreSqlDatabaseGateway> job)
        {
            // A new GUID's hex digits give each run a database of its own; pools are cleared
            // before the drop because open connections block DROP DATABASE.
            string name = "docs_dor021_" + Guid.NewGuid().ToString("N").Substring(0, 12);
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
