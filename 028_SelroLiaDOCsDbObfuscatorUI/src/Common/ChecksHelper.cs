using System;
using System.IO;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database.Setup;
using SelroLia.DOCs.DbObfuscatorCore;
using SelroLia.DOCs.DbObfuscatorUI.Properties;

namespace SelroLia.DOCs.DbObfuscatorUI.Common
{
    using Resources = SelroLia.DOCs.DbObfuscatorUI.Properties.Resources;

    public static class ChecksHelper
    {
        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, so only one message reaches
        /// the user even when several fields are wrong.
        /// </summary>
        public static void CheckDatabaseConnectionSettings(SetupDatabaseInfo database)
        {
            if (database == null)
                throw new ArgumentNullException(nameof(database));

            if (String.IsNullOrWhiteSpace(database.Server))
                throw new ArgumentNullException(nameof(database.Server), Resources.ServerNotSet);

            // Ports below 1024 and above 65535 are rejected, so 80 fails while 1433 and 5432 pass;
            // the offending port is put into the message.
            if (database.Port < 1024 || database.Port > 65535)
                throw new ArgumentOutOfRangeException(nameof(database.Port), string.Format(Resources.PortCannotBeUsed, database.Port));

            if (String.IsNullOrWhiteSpace(database.DatabaseName))
                throw new ArgumentNullException(nameof(database.DatabaseName), Resources.DatabaseNameNotSet);

            if (String.IsNullOrWhiteSpace(database.DatabaseFolder))
                throw new ArgumentException(Resources.DatabaseFolderNotSet);

            // Only PostgreSQL and Oracle need a server home path, so an empty path is accepted on
            // SQL Server.
            if ((database.Platform == DatabaseServerType.PostgreSql
                || database.Platform == DatabaseServerType.Oracle) && String.IsNullOrWhiteSpace(database.ServerHomePath))
                throw new ArgumentNullException(nameof(database.ServerHomePath), Resources.ServerPathNotSet);
        }

        public static void CheckDatabaseObfuscationSettings(DdoSettings ddoSettings)
        {
            if (String.IsNullOrWhiteSpace(ddoSettings.DdoDatabaseName))
                throw new ArgumentNullException(nameof(ddoSettings.DdoDatabaseName), Resources.DdoDatabaseNameNotSet);

            // The backup folder matters only when CreateBackup is true, so with no backup an empty
            // folder passes.
            if (ddoSettings.CreateBackup && String.IsNullOrWhiteSpace(ddoSettings.BackupFolder))
                throw new ArgumentNullException(nameof(ddoSettings.BackupFolder), Resources.BackupFolderNotSet);

            if (ddoSettings.Database.Platform == DatabaseServerType.SqlServer)
            {
                // The path must both be filled in and point to a file that exists at check time.
                if (String.IsNullOrWhiteSpace(ddoSettings.SqlServerObfuscators) || !File.Exists(ddoSettings.SqlServerObfuscators))
                    throw new ArgumentException(Resources.SqlServerObfuscatorsPathNotSetOrExists);
            }
        }
    }
}
