/*
 * Runs the mail AccountsGateway against a throwaway PostgreSQL database that holds only the mail
 * tables these tests touch. WithMailTables creates the database, the schema, the shared tables and
 * the folder rows, hands a gateway to the test, then clears MailCache, disposes the gateway and
 * drops the database. Each test seeds rows with raw SQL through the Execute helpers. It reads
 * results back with Scalar, and each of these helpers opens its own unpooled connection outside
 * the gateway.
 */
using System;
using System.IO;
using Npgsql;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Server.Mail;
using SelroLia.DOCs.Server.Mail.Cache;
using Xunit;
using MailFolders = SelroLia.DOCs.Common.Mail.MailFolders;

namespace SelroLia.DOCs.Tests.Part061
{
    /// <summary>
    /// The mail server's accounts and folders on 021's mail tables. Folder counts: a folder counts
    /// the user's message rows in it and those without a ReadDate as unread; the Inbox also counts
    /// messages sent to the user that have not yet reached a folder (a recipient row not marked
    /// Deleted and no incoming user row). Deleting an account removes its folders' and the
    /// Outbox's messages and the files of their file attachments, in the table and on disk.
    /// </summary>
    [Collection("MailCache")]
    public class AccountsGatewayPostgreSqlTests
    {
        /// <summary>
        /// Pooling is off, so connections from these helpers do not stay open and hold the database
        /// when it is dropped. The helpers append the Database key to this string.
        /// </summary>
        private const string Server = "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres;Pooling=false";
        /// <summary>
        /// The user whose counts and deletions are checked. Rows for user 9 are there to be left
        /// out.
        /// </summary>
        private const int UserId = 5;

        [Fact]
        public void InboxCountsFolderRowsAndMessagesNotYetReceived()
        {
            WithMailTables(database =>
            {
                Guid[] all = MailFolders.GetFolders();
                // WithMailTables gives the system folders PKs from 101 onward in GetFolders order,
                // so the Inbox's PK is 101 plus its index.
                int inbox = 101 + Array.IndexOf(all, MailFolders.Inbox);

                // 1 unread and 2 read in the Inbox; 3 sent to the user and not received; 4 sent
                // but deleted by the user; 6 a draft (no SentDate).
                Execute(database, "INSERT INTO dbo.\"MailItems\" (\"PK\", \"Type\", \"SentDate\") VALUES (1, 0, now()), (2, 0, now()), (3, 0, now()), (4, 0, now()), (6, 0, NULL)");
                // Params rows 1 and 2 put item 1 (unread) and item 2 (read) in user 5's Inbox. Row
                // 3 belongs to user 9 and must not count.
                Execute(database, "INSERT INTO dbo.\"MailMessageUserParams\" (\"PK\", \"ItemID\", \"UserID\", \"IsSender\", \"FolderID\", \"ReadDate\") VALUES " +
                    "(1, 1, 5, 0, " + inbox + ", NULL), (2, 2, 5, 0, " + inbox + ", now()), (3, 2, 9, 0, " + inbox + ", NULL)");
                // Item 1 already has a params row. Item 3 has no params row and is pending. Item 4
                // is marked Deleted, and item 6 has no SentDate. Row 5 is a second row for item 3
                // with Type 0.
                Execute(database, "INSERT INTO dbo.\"MailMessageUsers\" (\"PK\", \"ItemID\", \"UserID\", \"Type\", \"Deleted\") VALUES " +
                    "(1, 1, 5, 1, 0), (2, 3, 5, 1, 0), (3, 4, 5, 1, 1), (4, 6, 5, 1, 0), (5, 3, 5, 0, 0)");

                // Filled after the rows are seeded and before the gateway is created.
                // WithMailTables clears it afterwards.
                MailCache.InitializeSystemCache(database);
                var gateway = new AccountsGateway(database, null);

                // Count: items 1 and 2 from params rows, plus pending item 3, gives 3. Unread:
                // item 1 (no ReadDate) plus item 3 gives 2.
                Assert.True(gateway.GetFolderMessageCount(inbox, UserId, out int count, out int unread));
                Assert.Equal(3, count);
                Assert.Equal(2, unread);

                // Another user's private folder is not found.
                Assert.False(gateway.GetFolderMessageCount(7, UserId, out count, out unread));
                // When the folder is not found, the out count is still set to zero.
                Assert.Equal(0, count);
            });
        }

        [Fact]
        public void DeleteAccountRemovesItsMessagesAndTheirFileAttachmentsOnly()
        {
            WithMailTables(database =>
            {
                Guid account = Guid.NewGuid();
                Guid[] all = MailFolders.GetFolders();
                // Uses the same rule as the Inbox: 101 plus the folder's index in GetFolders.
                int outbox = 101 + Array.IndexOf(all, MailFolders.Outbox);
                Execute(database, "CREATE TABLE dbo.\"MailAccounts\" (\"PK\" int NOT NULL, \"Guid\" uuid NOT NULL, \"ParentID\" int NULL)");
                Execute(database, "CREATE TABLE dbo.\"MailAttachments\" (\"PK\" int NOT NULL, \"ItemID\" int NOT NULL, \"AttachmentID\" int NOT NULL, \"AttachmentType\" int NOT NULL)");
                Execute(database, "CREATE TABLE dbo.\"MailAttachedFiles\" (\"PK\" int NOT NULL, \"Name\" varchar(255) NULL)");
                Execute(database, "INSERT INTO dbo.\"MailAccounts\" VALUES (1, '" + account + "', NULL), (2, '" + Guid.NewGuid() + "', NULL)");
                // The system folders get account 0, so neither seeded account owns them. Folders
                // 11 and 13 then belong to accounts 1 and 2.
                Execute(database, "UPDATE dbo.\"MailFolders\" SET \"AccountID\" = 0");
                Execute(database, "INSERT INTO dbo.\"MailFolders\" (\"PK\", \"Guid\", \"UserID\", \"AccountID\") VALUES (11, '" + Guid.NewGuid() + "', 5, 1), (13, '" + Guid.NewGuid() + "', 5, 2)");
                // 100 in the account's folder, 200 in the Outbox, 300 in another account's folder.
                Execute(database, "INSERT INTO dbo.\"MailItems\" (\"PK\", \"Type\", \"SentDate\") VALUES (100, 0, now()), (200, 0, NULL), (300, 0, now())");
                Execute(database, "INSERT INTO dbo.\"MailMessageUserParams\" (\"PK\", \"ItemID\", \"UserID\", \"IsSender\", \"FolderID\", \"ReadDate\") VALUES " +
                    "(1, 100, 5, 0, 11, NULL), (2, 200, 5, 1, " + outbox + ", NULL), (3, 300, 5, 0, 13, NULL)");
                // A file and an object attached to 100 (the object's id equals a file row's id),
                // and a file attached to 300.
                Execute(database, "INSERT INTO dbo.\"MailAttachments\" VALUES (1, 100, 501, 0), (2, 100, 601, 1), (3, 300, 502, 0)");
                // File rows are keyed by attachment id. Row 601 is linked only through an object
                // attachment (type 1), and both its row and its file survive.
                Execute(database, "INSERT INTO dbo.\"MailAttachedFiles\" VALUES (501, 'a'), (502, 'b'), (601, 'c')");

                string folder = Path.Combine(Path.GetTempPath(), "docs061_" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(folder);
                try
                {
                    // Each file on disk is named after its MailAttachedFiles PK, inside the folder
                    // later passed to DeleteAccount.
                    foreach (string file in new[] { "501", "502", "601" })
                        File.WriteAllText(Path.Combine(folder, file), file);

                    // As the server calls it: inside the client method's session, committed after.
                    var gateway = new AccountsGateway(database, null);
                    // Run inside a session and committed afterwards. The assertions below read
                    // over their own connections, so they see the committed state.
                    using (DatabaseSession session = database.CreateSession())
                    {
                        Assert.True(gateway.DeleteAccount(new GuidKey(1, account), true, folder));
                        session.Commit();
                    }

                    // 501 (a file on item 100) is gone. 502 (on item 300 of account 2) stays, and
                    // 601 stays because it was attached as an object.
                    Assert.Equal("502,601", Scalar(database, "SELECT string_agg(\"PK\"::text, ',' ORDER BY \"PK\") FROM dbo.\"MailAttachedFiles\""));
                    // Item 100 from the account's folder and item 200 from the Outbox are deleted.
                    // Item 300 in account 2's folder remains.
                    Assert.Equal("300", Scalar(database, "SELECT string_agg(\"PK\"::text, ',' ORDER BY \"PK\") FROM dbo.\"MailItems\""));
                    Assert.Equal("2", Scalar(database, "SELECT string_agg(\"PK\"::text, ',' ORDER BY \"PK\") FROM dbo.\"MailAccounts\""));
                    // The deleted account's folder 11 is removed as well.
                    Assert.Equal("0", Scalar(database, "SELECT count(*)::text FROM dbo.\"MailFolders\" WHERE \"PK\" = 11"));
                    Assert.False(File.Exists(Path.Combine(folder, "501")));
                    Assert.True(File.Exists(Path.Combine(folder, "502")));
                    Assert.True(File.Exists(Path.Combine(folder, "601")));

                    // Once the account row is gone, deleting the same key again returns false.
                    // This session is never committed.
                    using (database.CreateSession())
                        Assert.False(gateway.DeleteAccount(new GuidKey(1, account), true, folder));
                }
                finally
                {
                    Directory.Delete(folder, true);
                }
            });
        }

        private static void WithMailTables(Action<DatabaseGateway> job)
        {
            // A fresh database for each call keeps the tests independent. Its name takes 12 hex
            // digits of a new GUID.
            string name = "docs_db061a_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            Execute(Server, "CREATE DATABASE " + name);
            try
            {
                string connection = Server + ";Database=" + name;
                // The raw SQL qualifies every table with dbo, which has to be the schema created
                // here.
                Execute(connection, "CREATE SCHEMA " + PostgreSqlDatabaseGateway.DefaultSchema);
                Execute(connection, "CREATE TABLE dbo.\"MailFolders\" (\"PK\" int NOT NULL, \"Guid\" uuid NOT NULL, \"UserID\" int NOT NULL, \"AccountID\" int NULL)");
                Execute(connection, "CREATE TABLE dbo.\"MailItems\" (\"PK\" int NOT NULL, \"Type\" int NOT NULL, \"SentDate\" timestamp NULL)");
                Execute(connection, "CREATE TABLE dbo.\"MailMessageUserParams\" (\"PK\" int NOT NULL, \"ItemID\" int NOT NULL, \"UserID\" int NOT NULL, \"IsSender\" int NOT NULL, \"FolderID\" int NOT NULL, \"ReadDate\" timestamp NULL)");
                Execute(connection, "CREATE TABLE dbo.\"MailMessageUsers\" (\"PK\" int NOT NULL, \"ItemID\" int NOT NULL, \"UserID\" int NOT NULL, \"Type\" int NOT NULL, \"Deleted\" int NOT NULL)");

                Guid[] all = MailFolders.GetFolders();
                // Folder 7 is a private folder of user 9. The system folders follow with PKs from
                // 101 onward and UserID 0, in GetFolders order.
                string rows = "(7, '" + Guid.NewGuid() + "', 9)";
                for (int i = 0; i < all.Length; i++)
                    rows += ", (" + (101 + i) + ", '" + all[i] + "', 0)";
                Execute(connection, "INSERT INTO dbo.\"MailFolders\" (\"PK\", \"Guid\", \"UserID\") VALUES " + rows);

                PostgreSqlDatabaseGateway database = DatabaseGateway.CreatePostgreSqlGateway("127.0.0.1", name, "postgres", "postgres");
                try
                {
                    job(database);
                }
                finally
                {
                    // MailCache is used through static calls, so it is cleared here. The next test
                    // then fills it from its own database. The Collection attribute keeps classes
                    // that share it from running in parallel.
                    MailCache.Clear();
                    database.Dispose();
                }
            }
            finally
            {
                // Pools are cleared so that no idle connection blocks DROP DATABASE, which is run
                // here without FORCE.
                NpgsqlConnection.ClearAllPools();
                Execute(Server, "DROP DATABASE IF EXISTS " + name);
            }
        }

        private static string Scalar(DatabaseGateway database, string sql)
        {
            // Opens a fresh connection to the test database by name and returns the first column
            // of the first row as text. A NULL aggregate comes back as an empty string.
            using (var connection = new NpgsqlConnection(Server + ";Database=" + database.DatabaseName))
            {
                connection.Open();
                using (var command = new NpgsqlCommand(sql, connection))
                    return Convert.ToString(command.ExecuteScalar());
            }
        }

        private static void Execute(DatabaseGateway database, string sql)
        {
            // Sends the statement to the test database, outside any gateway session.
            Execute(Server + ";Database=" + database.DatabaseName, sql);
        }

        private static void Execute(string connectionString, string sql)
        {
            using (var connection = new NpgsqlConnection(connectionString))
            {
                connection.Open();
                using (var command = new NpgsqlCommand(sql, connection))
                    command.ExecuteNonQuery();
            }
        }
    }
}
