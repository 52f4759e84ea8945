/*
 * Checks LockObjectExtParametersQueryBuilder against a throwaway PostgreSQL database holding one
 * extended-parameter values table. The first test fills rows that differ in group or object, runs
 * the batch the builder returns and reads back each row's client view. The second test covers the
 * cases where Build returns no batch or throws. WithDatabase creates the database before each job
 * and drops it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Npgsql;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using Xunit;
using static SelroLia.DOCs.Tests.Helpers.PostgreSql;

namespace SelroLia.DOCs.Tests.Part021
{
    /// <summary>
    /// Locking objects' extended parameters to a client view (check-out): the batch the builder
    /// makes sets the client view of the value rows of the given group and objects only, in the
    /// values table of the parameters' type.
    /// </summary>
    public class LockObjectExtParametersQueryBuilderTests
    {
        [Fact]
        public void SetsClientViewOfTheGroupsObjectsOnly()
        {
            WithDatabase(database =>
            {
                // The table name comes from the same helper with the Int type, so it is the table
                // the builder targets for the group's Int parameter.
                string table = ExtendedParameterTypeTables.GetExtendedParameterValuesTableName(ParameterTypeId.Int, 0);
                var create = new CreateTableQueryBuilder(database.GetTableName(table), database);
                foreach (string column in new[] { "GroupID", "ObjectID", "ObjectVersion", "ClientViewID", "ParameterID", "Value" })
                    create.AddField(create.Field(column), ParameterTypeId.Int, 0, false, null);
                create.ExecuteNonQuery();

                // Row 10/2 shares the group but not the object, and row 11/1 the object but not
                // the group, so each of the two filters is tested on its own.
                foreach (var row in new[] { (10, 1), (10, 2), (11, 1) })
                {
                    var insert = InsertQueryBuilder.Create(database.GetTableName(table), database);
                    insert.SetFieldValue(insert.Field("GroupID"), row.Item1);
                    insert.SetFieldValue(insert.Field("ObjectID"), row.Item2);
                    insert.SetFieldValue(insert.Field("ObjectVersion"), 1);
                    insert.SetFieldValue(insert.Field("ClientViewID"), 0);
                    insert.SetFieldValue(insert.Field("ParameterID"), 100);
                    insert.SetFieldValue(insert.Field("Value"), 5);
                    insert.ExecuteNonQuery();
                }

                // Key id 10 matches the GroupID of the first two rows, and the one Int extended
                // parameter, id 100, matches their ParameterID.
                var group = new ParameterGroup
                {
                    Key = new GuidKey(10, Guid.NewGuid()),
                    GroupType = ParameterGroupType.Reference,
                    SupportsExtendedParameters = true,
                    Parameters = new ParameterInfoCollection { new ExtendedParameterInfo(ParameterTypeId.Int) { Key = new GuidKey(100, Guid.NewGuid()) } },
                };

                // 7 is the client view to set and the array holds the object ids; the batch is
                // only built here and runs on Execute.
                Batch batch = LockObjectExtParametersQueryBuilder.Build(database, group, 7, new[] { 1 });
                batch.Execute();

                // Ordering by GroupID and then ObjectID makes the row list match the expected
                // array position by position.
                var select = SelectQueryBuilder.Create(table, "v", database);
                select.AddField("v", "GroupID");
                select.AddField("v", "ObjectID");
                select.AddField("v", "ClientViewID");
                select.AddOrder(select.Field("v", "GroupID"), SortOrder.Ascending);
                select.AddOrder(select.Field("v", "ObjectID"), SortOrder.Ascending);
                List<string> rows = select.ExecuteReader(r => r.GetInt32(0) + "/" + r.GetInt32(1) + ":" + r.GetInt32(2)).ToList();

                Assert.Equal(new[] { "10/1:7", "10/2:0", "11/1:0" }, rows);
            });
        }

        [Fact]
        public void GroupWithoutExtendedParametersGivesNoBatch()
        {
            WithDatabase(database =>
            {
                // A reference group that supports extended parameters but has none gives null
                // rather than an empty batch; a Link group throws NotSupportedException.
                var group = new ParameterGroup { Key = new GuidKey(10, Guid.NewGuid()), GroupType = ParameterGroupType.Reference, SupportsExtendedParameters = true, Parameters = new ParameterInfoCollection() };

                Assert.Null(LockObjectExtParametersQueryBuilder.Build(database, group, 7, new[] { 1 }));
                Assert.Throws<NotSupportedException>(() => LockObjectExtParametersQueryBuilder.Build(database, new ParameterGroup { GroupType = ParameterGroupType.Link, Parameters = new ParameterInfoCollection() }));
            });
        }

        private static void WithDatabase(Action<PostgreSqlDatabaseGateway> job)
        {
            string name = "docs_db021_" + Guid.NewGuid().ToString("N").Substring(0, 12);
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
                // Pooled connections are cleared first so open sessions do not block the drop.
                NpgsqlConnection.ClearAllPools();
                Execute(ServerConnectionString, "DROP DATABASE IF EXISTS " + name);
            }
        }

    }
}
