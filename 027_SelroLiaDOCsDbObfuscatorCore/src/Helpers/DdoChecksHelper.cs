using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database.Setup;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.DbObfuscatorCore.Properties;

namespace SelroLia.DOCs.DbObfuscatorCore.Helpers
{
    // Properties.Resources, not the namespace SelroLia.DOCs.Resources (058), which the name finds first.
    using Resources = SelroLia.DOCs.DbObfuscatorCore.Properties.Resources;

    internal static class DdoChecksHelper
    {
        internal static void CheckSettings(object settings)
        {
            // `as` yields null both for a null argument and for an object of another type, so both
            // cases throw the same ArgumentNullException, whose message names the expected type.
            var ddoSettings = settings as DdoSettings;

            if (ddoSettings == null)
            {
                throw new ArgumentNullException(nameof(settings), $"{Resources.SettingsObjectIsNotTypeOf} {typeof(DdoSettings)}");
            }

            if (string.IsNullOrWhiteSpace(ddoSettings.DdoDatabaseName))
            {
                throw new ArgumentNullException(nameof(ddoSettings.DdoDatabaseName), Resources.DdoDatabaseNameIsNotSet);
            }

            // This runs before the platform lookup below, so a null Database is reported here as
            // an ArgumentNullException instead of failing when Platform is read.
            CheckDatabase(ddoSettings.Database);

            if (!Consts.SupportedPlatforms.Contains(ddoSettings.Database.Platform))
            {
                throw new PlatformNotSupportedException($"{Resources.PlatformNotSupportedInCurrentApp} '{ddoSettings.Database.Platform}'");
            }
        }

        /// <summary>
        /// With checkIsDocsDatabase false, any existing database passes the common checks.
        /// DatabaseServer values other than SqlServer and PostgreSql get no server-specific check
        /// at all.
        /// </summary>
        internal static void CheckDatabaseInfo(DatabaseInfo databaseInfo, bool checkIsDocsDatabase)
        {
            CheckCommonDatabaseInfo(databaseInfo, checkIsDocsDatabase);

            if (databaseInfo.DatabaseServer == DatabaseServerType.SqlServer)
            {
                CheckSqlServerDatabase(databaseInfo.Database);
            }
            else if (databaseInfo.DatabaseServer == DatabaseServerType.PostgreSql)
            {
                CheckPostgreSqlDatsbase(databaseInfo.Database);
            }
        }

        private static void CheckDatabase(SetupDatabaseInfo database)
        {
            if (database == null)
            {
                throw new ArgumentNullException(nameof(database));
            }

            if (string.IsNullOrWhiteSpace(database.Server))
            {
                throw new ArgumentNullException(nameof(database.Server));
            }

            if (string.IsNullOrWhiteSpace(database.DatabaseName))
            {
                throw new ArgumentNullException(nameof(database.DatabaseName));
            }

            // The accepted range is 1024 to 65535 inclusive. For example, 1433 and 5432 pass,
            // while 0 or 80 throw ArgumentOutOfRangeException.
            if (database.Port < 1024 || database.Port > 65535)
            {
                throw new ArgumentOutOfRangeException(nameof(database.Port));
            }
        }

        private static void CheckCommonDatabaseInfo(DatabaseInfo databaseInfo, bool checkIsDocsDatabase)
        {
            if (databaseInfo == null)
            {
                throw new ArgumentNullException(nameof(databaseInfo), Resources.DatabaseInfoIsNull);
            }

            // A missing gateway is reported with the connection as server:port/user, and
            // placeholder resource strings stand in for a null server or user.
            if (databaseInfo.Database == null)
            {
                string exceptionMessage = Resources.DbServerNotAvaliable +
                                          string.Format(": '{0}:{1}/{2}'", databaseInfo.Server ?? Resources.ServerPlaceHolder, databaseInfo.Port, databaseInfo.User ?? Resources.UserPlaceHolder);

                throw new ArgumentNullException(nameof(databaseInfo.Database), exceptionMessage);
            }

            // Exists and IsDOCsDatabase are read only after the gateway is known to be non-null.
            if (!databaseInfo.Exists)
            {
                throw new ArgumentException(Resources.DatabaseNotAvaliableOrFound +
                                            string.Format(": '{0}' ({1}:{2}/{3})", databaseInfo.DatabaseName, databaseInfo.Server, databaseInfo.Port, databaseInfo.User));
            }

            if (checkIsDocsDatabase && !databaseInfo.IsDOCsDatabase)
            {
                throw new ArgumentException(Resources.SelroLiaDOCsDatabaseOnly +
                                            string.Format(": '{0}' ({1}:{2}/{3})", databaseInfo.DatabaseName, databaseInfo.Server, databaseInfo.Port, databaseInfo.User));
            }
        }

        private static void CheckSqlServerDatabase(Database.DatabaseGateway databaseGateway)
        {
            var database = databaseGateway as Database.SqlDatabaseGateway;

            if (database == null)
            {
                throw new PlatformNotSupportedException(Resources.SqlServerNotFound);
            }

            // Variables are loaded lazily. When they are absent, a session is opened only for the
            // reload and disposed right after, so the read below sees the loaded values.
            if (database.Features.SystemVariables == null)
            {
                using (database.CreateSession())
                {
                    database.Features.ReloadDatabaseVariables(databaseGateway.DatabaseName);
                }
            }

            var variables = database.Features.SystemVariables as Database.SqlSystemVariables;

            // Versions compare component by component: 4.0.30319 passes and 2.0.50727 fails. Null
            // variables or a null ClrVersion also fail, and the message then shows an empty
            // version through the null-conditional.
            if (variables == null || variables.ClrVersion == null || variables.ClrVersion < new Version("4.0"))
            {
                throw new PlatformNotSupportedException(Resources.RequiredSqlServerSupportedNETFramework4 +
                                                        Environment.NewLine + $"{Resources.AvaliableVersion}: '{variables?.ClrVersion}')");
            }
        }

        private static void CheckPostgreSqlDatsbase(Database.DatabaseGateway databaseGateway)
        {
            var database = databaseGateway as Database.PostgreSqlDatabaseGateway;

            if (database == null)
            {
                throw new PlatformNotSupportedException(Resources.PostgreSqlNotFound);
            }

            if (database.Features.SystemVariables == null)
            {
                using (database.CreateSession())
                {
                    database.Features.ReloadDatabaseVariables(databaseGateway.DatabaseName);
                }
            }

            // Only the type of the loaded variables is checked for PostgreSQL; no minimum version
            // applies.
            if (!(database.Features.SystemVariables is Database.PostgreSqlSystemVariables))
            {
                throw new PlatformNotSupportedException(Resources.PostgreSqlVersionNotDefined);
            }
        }
    }
}
