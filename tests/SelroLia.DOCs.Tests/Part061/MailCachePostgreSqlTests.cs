/*
 * Checks the mail cache's start-up against a fresh PostgreSQL database that holds only a
 * MailFolders table. WithMailFolders creates a uniquely named database with its schema and table,
 * inserts one non-system row plus a row for each given folder, runs the test body inside a gateway
 * session, and drops the database even when the body fails. Each system folder row gets id 101
 * plus the folder's position in MailFolders.GetFolders, so the tests can predict the ids.
 * MailCache is static, and the shared xUnit collection keeps these tests from running in parallel
 * with others in it.
 */
using System;
using Npgsql;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Server.Mail.Cache;
using Xunit;
using MailFolders = SelroLia.DOCs.Common.Mail.MailFolders;
using static SelroLia.DOCs.Tests.Helpers.PostgreSql;

namespace SelroLia.DOCs.Tests.Part061
{
    /// <summary>
    /// The mail server's start-up job: the cache maps every system mail folder guid to its row id
    /// in the MailFolders table, and refuses to start when a system folder row is missing.
    /// </summary>
    [Collection("MailCache")]
    public class MailCachePostgreSqlTests
    {
        [Fact]
        public void InitializeSystemCacheMapsSystemFolderGuidsToRowIds()
        {
            WithMailFolders(MailFolders.GetFolders(), database =>
            {
                MailCache.InitializeSystemCache(database);

                Assert.True(MailCache.IsValid);
                // The extra row with id 7 has a random guid that is not a system folder, so the
                // count stays at the number of system folders.
                Assert.Equal(MailFolders.GetFolders().Length, MailCache.Folders.Count);
                // Inbox is at position 0 of GetFolders, so its id is 101 + 0; Outbox at position 1
                // gives 102, and DeletedItems at position 4 gives 105.
                Assert.Equal(101, MailCache.Folders[MailFolders.Inbox]);
                Assert.Equal(102, MailCache.Folders[MailFolders.Outbox]);
                Assert.Equal(105, MailCache.Folders[MailFolders.DeletedItems]);
                Assert.Equal("mtu", MailCache.Aliases[DatabaseObjects.SystemTables.MailTaskUsers]);
            });
        }

        [Fact]
        public void InitializeSystemCacheThrowsWhenASystemFolderIsMissing()
        {
            // Drafts gets no row, and the other folders keep their ids because the helper takes
            // positions from the full list.
            Guid[] withoutDrafts = Array.FindAll(MailFolders.GetFolders(), g => g != MailFolders.Drafts);
            WithMailFolders(withoutDrafts, database =>
            {
                // Resets the static cache so that a valid state left by another test cannot
                // satisfy the later IsValid check.
                MailCache.Clear();
                Assert.Throws<MailFoldersNotFoundException>(() => MailCache.InitializeSystemCache(database));
                Assert.False(MailCache.IsValid);
            });
        }

        private static void WithMailFolders(Guid[] folders, Action<DatabaseGateway> job)
        {
            string name = "docs_db061_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            Execute(ServerConnectionString, "CREATE DATABASE " + name);
            try
            {
                Execute(ServerConnectionString + ";Database=" + name, "CREATE SCHEMA " + PostgreSqlDatabaseGateway.DefaultSchema);
                PostgreSqlDatabaseGateway database = DatabaseGateway.CreatePostgreSqlGateway("127.0.0.1", name, "postgres", "postgres");
                using (database.CreateSession())
                {
                    string table = database.GetTableName("MailFolders");
                    var create = new CreateTableQueryBuilder(table, database);
                    create.AddField(create.Field("PK"), ParameterTypeId.Int, 0, false, null);
                    create.AddField(create.Field("Guid"), ParameterTypeId.UniqueIdentifier, 0, false, null);
                    create.ExecuteNonQuery();

                    // A user's own folder, not a system one, must not disturb the count.
                    Insert(database, table, 7, Guid.NewGuid());
                    Guid[] all = MailFolders.GetFolders();
                    foreach (Guid folder in folders)
                        Insert(database, table, 101 + Array.IndexOf(all, folder), folder);

                    job(database);
                }
            }
            finally
            {
                // Pooled connections to the new database must be closed first, or DROP DATABASE
                // fails while they are still open.
                NpgsqlConnection.ClearAllPools();
                Execute(ServerConnectionString, "DROP DATABASE IF EXISTS " + name);
            }
        }

        private static void Insert(DatabaseGateway database, string table, int id, Guid guid)
        {
            var insert = InsertQueryBuilder.Create(table, database);
            insert.SetFieldValue(insert.Field("PK"), id);
            insert.SetFieldValue(insert.Field("Guid"), insert.Escape(guid));
            insert.ExecuteNonQuery();
        }

    }
}
