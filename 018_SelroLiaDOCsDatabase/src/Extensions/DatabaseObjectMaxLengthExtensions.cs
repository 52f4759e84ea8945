/*
 * Resolves the longest allowed name for database system objects on a given server platform and
 * version. SystemObjectsMaxLengths holds entries for each platform. Each entry pairs a minimum
 * version with a limit, and the entries are listed in ascending version order.
 * FindPlatformMaxItemsLength scans them from the newest down and takes the first entry that is not
 * newer than the requested version. The result goes through GetOrAddWithWriteLock on a
 * per-platform dictionary keyed by version, which GetMaxItemsLengthDictionary selects. Platforms
 * absent from the table, and versions older than a platform's first entry, raise
 * PlatformNotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Database.Extensions
{
    internal static class DatabaseObjectMaxLengthExtensions
    {
        /// <summary>
        /// Only the gateway itself is checked for null here; its ServerVersion is handed to the
        /// variant that does no null check.
        /// </summary>
        internal static int GetSystemObjectNameMaxLen(this DatabaseGateway database)
            => database == null ? throw new ArgumentNullException(nameof(database)) : database.DatabaseServer.GetSystemObjectNameMaxLenUnsafe(database.ServerVersion);

        /// <summary>
        /// Example: Oracle at a version between V11GR1 and V12CR2 has the entries [V11GR1→30,
        /// V12CR2→128]; the search skips V12CR2 and returns 30.
        /// </summary>
        internal static int GetSystemObjectNameMaxLen(this DatabaseServerType platform, Version platformVersion)
        {
            if (platformVersion is null)
            {
                throw new ArgumentNullException(nameof(platformVersion));
            }

            if (!SystemObjectsMaxLengths.TryGetValue(platform, out var items))
            {
                throw new PlatformNotSupportedException(platform.EnumToString());
            }

            return platform.FindPlatformMaxItemsLength(platformVersion, items);
        }

        /// <summary>
        /// Same lookup as above, without any null check on the gateway or its version.
        /// </summary>
        internal static int GetSystemObjectNameMaxLenUnsafe(this DatabaseGateway database)
            => database.DatabaseServer.GetSystemObjectNameMaxLenUnsafe(database.ServerVersion);

        internal static int GetSystemObjectNameMaxLenUnsafe(this DatabaseServerType platform, Version platformVersion) => SystemObjectsMaxLengths.TryGetValue(platform, out var items) ? platform.FindPlatformMaxItemsLength(platformVersion, items) : throw new PlatformNotSupportedException(platform.EnumToString());

        private static int FindPlatformMaxItemsLength(
            this DatabaseServerType platform,
            Version platformVersion,
            DatabaseSystemObjectMaxLength[] items)
        {
            var dictionary = platform.GetMaxItemsLengthDictionary();

            // The scan below runs as the factory for the requested version's key in this
            // platform's dictionary.
            return dictionary.GetOrAddWithWriteLock(platformVersion, () =>
            {
                // Scans from the end, so each array must be sorted by ascending version; a version
                // below every entry falls through to the throw.
                for (var i = (items.Length - 1); i >= 0; i--)
                {
                    var item = items[i];
                    if (item.Version <= platformVersion)
                        return item.MaxLehgth;
                }
                throw new PlatformNotSupportedException(platform.EnumToString());
            });
        }

        /// <summary>
        /// Covers the same three platforms that SystemObjectsMaxLengths lists; any other value
        /// throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static Dictionary<Version, int> GetMaxItemsLengthDictionary(this DatabaseServerType platform)
        {
            switch (platform)
            {
                case DatabaseServerType.SqlServer:
                    return SqlServerMaxItemsLength;
                case DatabaseServerType.PostgreSql:
                    return PostgreSqlMaxItemsLength;
                case DatabaseServerType.Oracle:
                    return OracleMaxItemsLength;
                default:
                    throw new PlatformNotSupportedException(platform.EnumToString());
            }
        }

        /// <summary>
        /// Each platform has its own dictionary, so the same Version key on two platforms never
        /// shares a result.
        /// </summary>
        private static readonly Dictionary<Version, int> SqlServerMaxItemsLength = new Dictionary<Version, int>(4);

        private static readonly Dictionary<Version, int> PostgreSqlMaxItemsLength = new Dictionary<Version, int>(4);

        private static readonly Dictionary<Version, int> OracleMaxItemsLength = new Dictionary<Version, int>(4);

        /// <summary>
        /// Entries for a platform must stay in ascending version order, because
        /// FindPlatformMaxItemsLength takes the last one not newer than the requested version.
        /// </summary>
        private static readonly Dictionary<DatabaseServerType, DatabaseSystemObjectMaxLength[]> SystemObjectsMaxLengths =
            new Dictionary<DatabaseServerType, DatabaseSystemObjectMaxLength[]>
            {
                {
                    DatabaseServerType.SqlServer, new[]
                    {
                        // https://docs.microsoft.com/en-us/sql/sql-server/maximum-capacity-specifications-for-sql-server
                        new DatabaseSystemObjectMaxLength(DatabaseVersions.SqlServer.V2008R2, 128)
                    }
                },
                {
                    DatabaseServerType.PostgreSql, new[]
                    {
                        // https://npgsql.org/doc/index.html
                        new DatabaseSystemObjectMaxLength(DatabaseVersions.PostgteSql.V95, 63)
                    }
                },
                {
                    DatabaseServerType.Oracle, new[]
                    {
                        // https://docs.oracle.com/cd/E11882_01/server.112/e41084/sql_elements008.htm
                        new DatabaseSystemObjectMaxLength(DatabaseVersions.Oracle.V11GR1, 30),
                        // https://docs.oracle.com/en/database/oracle/oracle-database/12.2/sqlrf/Database-Object-Names-and-Qualifiers.html
                        new DatabaseSystemObjectMaxLength(DatabaseVersions.Oracle.V12CR2, 128)
                    }
                }
            };

        /// <summary>
        /// One step of the limit table: from Version onward, names may be up to MaxLehgth
        /// characters.
        /// </summary>
        private sealed class DatabaseSystemObjectMaxLength
        {
            public Version Version { get; }

            public int MaxLehgth { get; }

            public DatabaseSystemObjectMaxLength(Version version, int maxLength)
            {
                if (version is null)
                {
                    throw new ArgumentNullException(nameof(version));
                }

                // Lengths below 30 are rejected with IndexOutOfRangeException, so every table
                // entry holds at least 30.
                if (maxLength < 30)
                {
                    throw new IndexOutOfRangeException(nameof(maxLength));
                }

                this.Version = version;
                this.MaxLehgth = maxLength;
            }
        }
    }
}
