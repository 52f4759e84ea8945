/*
 * One test makes a links table with MasterID, SlaveID, Context and Direction columns and writes a
 * single row, 9 to 5, with Direction 0. It describes an asymmetric link between groups 10 and 20
 * and an owner group 20 as in-memory ParameterGroup objects. LinkQueriesBuilder then puts the
 * delete queries into a Batch, the batch runs, and the remaining rows are read back. WithDatabase
 * creates and drops the database around the test body.
 */
using System;
using System.Linq;
using Npgsql;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference.Links;
using Xunit;
using static SelroLia.DOCs.Tests.Helpers.PostgreSql;

namespace SelroLia.DOCs.Tests.Part021
{
    /// <summary>
    /// Deleting one direction of an asymmetric link, run on a small links table: the undirected
    /// row of the pair is split into its two directions and only the deleted one goes.
    /// </summary>
    public class LinkQueriesBuilderPostgreSqlTests
    {
        [Fact]
        public void DeletingTheSlaveDirectionOfAnUndirectedRowKeepsTheMasterDirection()
        {
            WithDatabase(database =>
            {
                var create = new CreateTableQueryBuilder(database.GetTableName("Links_30"), database);
                foreach (string column in new[] { "MasterID", "SlaveID", "Context", "Direction" })
                    create.AddField(create.Field(column), ParameterTypeId.Int, 0, false, null);
                create.ExecuteNonQuery();

                var insert = InsertQueryBuilder.Create(database.GetTableName("Links_30"), database);
                insert.SetFieldValue(insert.Field("MasterID"), 9);
                insert.SetFieldValue(insert.Field("SlaveID"), 5);
                insert.SetFieldValue(insert.Field("Context"), 0);
                insert.SetFieldValue(insert.Field("Direction"), 0);
                insert.ExecuteNonQuery();

                // The owner is group 20, the link's SlaveGroupId, which makes this deletion one
                // seen from the slave side.
                var owner = new ParameterGroup { Key = new GuidKey(20, Guid.NewGuid()), GroupType = ParameterGroupType.Reference, TableName = "Ref_20" };
                var link = new ParameterGroup
                {
                    Key = new GuidKey(30, Guid.NewGuid()), GroupType = ParameterGroupType.Link, TableName = "Links_30",
                    MasterGroupId = 10, SlaveGroupId = 20, IsAsymmetricLink = true,
                };

                // Seen from the slave group: object 5 drops its link to master 9.
                var batch = new Batch(database);
                // The builder only adds statements to the batch; the table is unchanged until
                // Execute runs them together.
                new LinkQueriesBuilder(database, null, owner, 0, false).BuildDeleteLinkQueries(batch, link, true, 5, 9);
                batch.Execute();

                var select = SelectQueryBuilder.Create("Links_30", "l", database);
                select.AddField("l", "MasterID");
                select.AddField("l", "SlaveID");
                select.AddField("l", "Direction");
                // Each row reads as master/slave:direction.
                var rows = select.ExecuteReader(r => r.GetInt32(0) + "/" + r.GetInt32(1) + ":" + r.GetInt32(2)).OrderBy(s => s).ToList();

                // Traced: the one row 9/5 with Direction 0 is replaced by one row 9/5 with
                // Direction 1, and no other row remains.
                Assert.Equal(new[] { "9/5:1" }, rows);
            });
        }

        private static void WithDatabase(Action<PostgreSqlDatabaseGateway> job)
        {
            // A new GUID's hex digits name each run's database; pools are cleared before the drop
            // because open connections block DROP DATABASE.
            string name = "docs_lqb021_" + Guid.NewGuid().ToString("N").Substring(0, 12);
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
