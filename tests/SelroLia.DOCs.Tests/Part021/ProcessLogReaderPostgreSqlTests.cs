/*
 * Checks that the process-log reader obtained through LogReader.Create honours a filter on an
 * entry's primary key. The test creates a database and opens a connection through an empty
 * SetupAction subclass that acts as parent. A CreateSystemTableAction run under that parent
 * creates the ProcessLog table. Three entries that differ only in Result are then inserted, and
 * the read is filtered on PK = 2. Teardown runs in a fixed order: the root connection is closed,
 * then server caches and Npgsql pools are cleared, and only then is the database dropped.
 */
using System;
using System.Collections.Generic;
using Npgsql;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Logging;
using SelroLia.DOCs.ServerSetup.Actions;
using Xunit;
using static SelroLia.DOCs.Tests.Helpers.PostgreSql;

namespace SelroLia.DOCs.Tests.Part021
{
    /// <summary>
    /// The process log read through the log reader the server hands out, filtered by an entry's key.
    /// </summary>
    public class ProcessLogReaderPostgreSqlTests
    {
        /// <summary>
        /// An empty subclass that only owns the connection opened below and serves as Parent to the
        /// setup steps.
        /// </summary>
        private sealed class SetupRoot : SetupAction
        {
        }

        [Fact]
        public void FilterByKeyReadsThatEntry()
        {
            string name = "docs_plg021_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            Execute(ServerConnectionString, "CREATE DATABASE " + name);
            try
            {
                Execute(ServerConnectionString + ";Database=" + name, "CREATE SCHEMA " + PostgreSqlDatabaseGateway.DefaultSchema);
                var root = new SetupRoot();
                root.OpenConnection(DatabaseServerType.PostgreSql, "127.0.0.1", name, "postgres", "postgres", 5432);
                try
                {
                    // Setting Parent before Run makes the step create the table over the root's
                    // connection.
                    new CreateSystemTableAction(SystemTables.ProcessLog) { Parent = root }.Run();
                    var database = root.Database;
                    using (new DatabaseSession(database))
                    {
                        // The test expects the key column to number the rows 1, 2 and 3 in insert
                        // order, so the filter on PK = 2 should pick out "second".
                        foreach (var result in new[] { "first", "second", "third" })
                        {
                            var insert = InsertQueryBuilder.Create(SystemTables.ProcessLog, database);
                            // Every Guid field gets a fresh random value and every numeric field
                            // gets 0, so Result is the only value that tells the three rows apart.
                            foreach (var field in new[] { Fields.ProcessLog.Task, Fields.ProcessLog.Process, Fields.ProcessLog.MainProcess, Fields.ProcessLog.ActiveAction,
                                                          Fields.ProcessLog.ParentActiveAction, Fields.ProcessLog.Procedure, Fields.ProcessLog.State, Fields.ProcessLog.Transition })
                                insert.SetFieldValue(insert.Field(field), insert.Escape(Guid.NewGuid()));
                            foreach (var field in new[] { Fields.ProcessLog.Event, Fields.ProcessLog.ThreadId, Fields.ProcessLog.ThreadCount, Fields.ProcessLog.TaskCount })
                                insert.SetFieldValue(insert.Field(field), 0);
                            insert.SetFieldValue(insert.Field(Fields.ProcessLog.StartDate), insert.Escape(DateTime.Now));
                            insert.SetFieldValue(insert.Field(Fields.ProcessLog.Result), insert.Escape(result));
                            insert.ExecuteNonQuery();
                        }

                        // The search term compares the log field "PK" to 2. The operand is a long,
                        // built with 2L.
                        var terms = new TermGroup { Items = new List<TermGroupItem> { new SearchTerm { First = new LogSearchField("PK"), Operation = OperationType.Equal, Second = ValueOperand.Create(2L) } } };
                        // The reader is created with an administrator session and disposed when
                        // the block ends.
                        using (var reader = LogReader.Create(LogManagerType.Process, new LogLoadSettings { Filter = new LoadSettingsFilter { Terms = terms } }, database, ClientSessionData.CreateAdministratorSession()))
                        {
                            Assert.True(reader.MoveNext());
                            // The first batch must hold exactly one row, which shows the filter
                            // dropped the other two entries.
                            Assert.Equal(1, reader.Current.RowCount);
                            // Columns is indexed by the numeric value of the ProcessLog.Result
                            // field, and row 0 of that column is the filtered entry.
                            Assert.Equal("second", reader.Current.Columns[(int)Fields.ProcessLog.Result].GetStringValue(0));
                        }
                    }
                }
                finally
                {
                    // The connection is closed in its own finally block so it is already closed by
                    // the time the outer block drops the database.
                    root.CloseConnection();
                }
            }
            finally
            {
                // Server caches and Npgsql pools are both cleared before the DROP, so nothing set
                // up for this database is still held when it goes away.
                ClearServerCaches();
                NpgsqlConnection.ClearAllPools();
                Execute(ServerConnectionString, "DROP DATABASE IF EXISTS " + name);
            }
        }
    }
}
