/*
 * Holds the table aliases used for mail system tables and maps each well-known mail folder GUID to
 * its integer primary key. InitializeSystemCache sets the aliases, then queries the folders table
 * by GUID inside a database session and fills Folders. Clear only sets IsValid to false. Both
 * dictionaries stay as they are until the next initialization, which sets IsValid back to true
 * only once every folder has been found.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;


namespace SelroLia.DOCs.Server.Mail.Cache
{
    /// <summary>
    /// Thrown by InitializeSystemCache when the query returns fewer distinct folders than the GUIDs
    /// it asked for.
    /// </summary>
    public class MailFoldersNotFoundException : Exception { }

    public static class MailCache
    {
        /// <summary>
        /// Starts as true even though Folders and Aliases are null until InitializeSystemCache
        /// runs.
        /// </summary>
        public static bool IsValid { get; set; } = true;

        public static Dictionary<Guid, int> Folders { get; private set; }

        public static Dictionary<SystemTables, string> Aliases { get; private set; }

        public static void Clear()
        {
            IsValid = false;
        }

        public static void InitializeSystemCache(DatabaseGateway database)
        {
            Aliases = new Dictionary<SystemTables, string>
            {
                { SystemTables.MailItems, "m" },
                { SystemTables.MailAttachments, "mat" },
                { SystemTables.MailAttachedObjects, "mato" },
                { SystemTables.MailAttachedFiles, "matf" },
                { SystemTables.MailAccess, "mac" },
                { SystemTables.MailAccounts, "macc" },
                { SystemTables.MailCategories, "mc" },
                { SystemTables.MailFolders, "mf" },
                { SystemTables.MailItemCategories, "mic" },
                { SystemTables.MailMessageParameters, "mmp" },
                { SystemTables.MailMessageUserParams, "mmup" },
                { SystemTables.MailMessageUsers, "mmu" },
                { SystemTables.MailRules, "mr" },
                { SystemTables.MailTaskParameters, "mtp" },
                { SystemTables.MailTaskUsers, "mtu" },
            };

            var folderGuids = SelroLia.DOCs.Common.Mail.MailFolders.GetFolders();
            Folders = new Dictionary<Guid, int>(folderGuids.Length);
            SelectQueryBuilder getFoldersQuery = BuildGetFoldersQuery(database, folderGuids);

            using (database.CreateSession(null, true, System.Data.IsolationLevel.Unspecified))
            {
                // Column 0 is the PK and column 1 is the GUID, following the AddField order in
                // BuildGetFoldersQuery.
                using (var reader = getFoldersQuery.ExecuteReader())
                    while (reader.Read())
                        Folders[reader.GetGuid(1)] = reader.GetInt32(0);

                // For example, 5 requested GUIDs but only 4 rows found throws here. IsValid is
                // then left unchanged and Folders is left partly filled.
                if (Folders.Count != folderGuids.Length)
                    throw new MailFoldersNotFoundException();

                IsValid = true;
            }
        }

        private static SelectQueryBuilder BuildGetFoldersQuery(DatabaseGateway database, Guid[] folderGuids)
        {
            return SelectQueryBuilder
                .Create(SystemTables.MailFolders, database)
                .AddField(MailFolders.PK)
                .AddField(MailFolders.Guid)
                .WithOneOfTerm(MailFolders.Guid, folderGuids);
        }
    }
}
