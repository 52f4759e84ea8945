/*
 * Exercises two reads and writes over a hand-built reference table "Ref_10" that can hold several
 * version rows per object id. CreateReferenceTable creates the table and writes one row per tuple,
 * using the tuple's last value as both Version and StageID. WithDatabase wraps each test in its
 * own database and an open session. One test checks RecordsIdReader.GetObjectActualGuids against
 * rows with values 1 and 0. The other runs the initial stage-history insert from
 * ObjectStagesGateway and checks that it gives one row per object, taken from that object's
 * highest version.
 */
using System;
using System.Linq;
using Npgsql;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;
using Xunit;
using static SelroLia.DOCs.Tests.Helpers.PostgreSql;

namespace SelroLia.DOCs.Tests.Part021
{
    /// <summary>
    /// Reads and backfills over a small reference table that keeps several version rows of one
    /// object: the unique check's lookup of actual versions, and the initial stage history that
    /// activation writes when stages are turned on for an existing table.
    /// </summary>
    public class ReferenceRecordsPostgreSqlTests
    {
        /// <summary>
        /// Both tests share this group, but each runs in a fresh database, so its table name never
        /// collides between tests.
        /// </summary>
        private static readonly ParameterGroup Reference = new ParameterGroup { Key = new GuidKey(10, Guid.NewGuid()), GroupType = ParameterGroupType.Reference, TableName = "Ref_10" };

        [Fact]
        public void ActualGuidsOfSeveralObjectsAreAllFound()
        {
            WithDatabase(database =>
            {
                Guid first = Guid.NewGuid(), second = Guid.NewGuid(), notActual = Guid.NewGuid();
                // The first and second rows have version and stage 1, and the third has 0. The
                // test expects the third row's Guid to be left out of the result.
                CreateReferenceTable(database, (1, 5, first, 1), (2, 6, second, 1), (3, 7, notActual, 0));

                var found = RecordsIdReader.GetObjectActualGuids(database, Reference, false, new[] { first, second, notActual });

                // Both sides are sorted, so the assertion checks which Guids were found but not
                // the order they came back in.
                Assert.Equal(new[] { first, second }.OrderBy(g => g), found.OrderBy(g => g));
            });
        }

        [Fact]
        public void InitialStageHistoryHasOneRowPerObjectFromItsLastVersion()
        {
            WithDatabase(database =>
            {
                // pk, object id, stage, version
                CreateReferenceTable(database, (1, 5, Guid.NewGuid(), 2), (2, 5, Guid.NewGuid(), 3), (3, 6, Guid.NewGuid(), 2));
                // The stage-history table is built by hand with the columns the insert writes and
                // the test reads back. ReferenceId, ObjectId, StageId, UserId and ProcessActionId
                // are ints, with a date and a boolean added.
                var history = new CreateTableQueryBuilder(database.GetTableName(SystemTables.StagesHistory.ToString()), database);
                foreach (var column in new[] { Fields.StagesHistory.ReferenceId, Fields.StagesHistory.ObjectId, Fields.StagesHistory.StageId, Fields.StagesHistory.UserId, Fields.StagesHistory.ProcessActionId })
                    history.AddField(history.Field(column), ParameterTypeId.Int, 0, false, null);
                history.AddField(history.Field(Fields.StagesHistory.StartDate), ParameterTypeId.DateTime, 0, false, null);
                history.AddField(history.Field(Fields.StagesHistory.IsActual), ParameterTypeId.Boolean, 0, false, null);
                history.ExecuteNonQuery();

                // The gateway only builds the query, and the test runs it right away against the
                // table prepared above.
                new ObjectStagesGateway(database, ClientSessionData.CreateAdministratorSession()).BuildRegenerateInitialStagesHistoryInsertQuery(Reference).ExecuteNonQuery();

                // Each row becomes "objectId/stageId" and the list is sorted, which makes the
                // assertion independent of the order in which rows were inserted.
                var rows = SelectQueryBuilder.Create(SystemTables.StagesHistory, database).AddField(Fields.StagesHistory.ObjectId).AddField(Fields.StagesHistory.StageId)
                    .ExecuteReader(r => r.GetInt32(0) + "/" + r.GetInt32(1)).OrderBy(s => s);
                // Object 5 has versions 2 and 3 and gets a single row with stage 3, taken from its
                // last version. Object 6 has only version 2 and so gets stage 2.
                Assert.Equal(new[] { "5/3", "6/2" }, rows);
            });
        }

        /// <summary>
        /// Every tuple becomes one row. Pk and Id go in as given, Guid is escaped, and CreationDate
        /// is set to the current time.
        /// </summary>
        private static void CreateReferenceTable(PostgreSqlDatabaseGateway database, params (int Pk, int Id, Guid Guid, int Value)[] rows)
        {
            // The last value is both the row's version and its stage.
            var create = new CreateTableQueryBuilder(database.GetTableName(Reference.TableName), database);
            // PK, Id, Version and StageID are plain integer columns. ObjectGuid and CreationDate
            // are added separately with their own types.
            foreach (var column in new[] { SystemFields.PK, SystemFields.Id, SystemFields.Version, SystemFields.StageID })
                create.AddField(create.Field(column), ParameterTypeId.Int, 0, false, null);
            create.AddField(create.Field(SystemFields.ObjectGuid), ParameterTypeId.UniqueIdentifier, 0, false, null);
            create.AddField(create.Field(SystemFields.CreationDate), ParameterTypeId.DateTime, 0, false, null);
            create.ExecuteNonQuery();

            foreach (var row in rows)
            {
                var insert = InsertQueryBuilder.Create(database.GetTableName(Reference.TableName), database);
                insert.SetFieldValue(insert.Field(SystemFields.PK), row.Pk);
                insert.SetFieldValue(insert.Field(SystemFields.Id), row.Id);
                insert.SetFieldValue(insert.Field(SystemFields.ObjectGuid), insert.Escape(row.Guid));
                insert.SetFieldValue(insert.Field(SystemFields.Version), row.Value);
                insert.SetFieldValue(insert.Field(SystemFields.StageID), row.Value);
                insert.SetFieldValue(insert.Field(SystemFields.CreationDate), insert.Escape(DateTime.Now));
                insert.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Creates a uniquely named database and its schema, runs the job inside an open gateway
        /// session, and always clears pools and drops the database afterwards, even when the job
        /// throws.
        /// </summary>
        private static void WithDatabase(Action<PostgreSqlDatabaseGateway> job)
        {
            string name = "docs_rec021_" + Guid.NewGuid().ToString("N").Substring(0, 12);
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
