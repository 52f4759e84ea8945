/*
 * Creates or drops a database on SQL Server, Oracle or PostgreSQL. Each method first opens a
 * gateway to the server's system database with an administrative account, then hands it to that
 * platform's own toolkit class. The system database name is chosen from the platform. The gateway
 * lives in a using block, so it is disposed once the platform call returns. Each method returns
 * whatever the platform toolkit returns.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.DatabaseToolkit
{
    public static class DatabaseToolkit
    {
        /// <param name="platform">Целевая СУБД</param>
        /// <param name="server">Сервер</param>
        /// <param name="evreTro">Пользователь СУБД с правами создания новой БД</param>
        /// <param name="systemPassword">Пароль пользователя СУБД с правами создания новой БД</param>
        /// <param name="databasePort">Порт сервера</param>
        /// <param name="newDatabaseName">Имя новой БД </param>
        /// <param name="newDatabasePassword">Пароль нового пользователя БД (если необходимо)</param>
        /// <param name="newDatabaseFolder">Положение новой БД (если необходимо)</param>
        public static bool CreateDatabase(DatabaseServerType platform, string server, string evreTro,
             string systemPassword, int databasePort, string newDatabaseName, string newDatabasePassword = null, string newDatabaseFolder = null)
        {
            // Each supported platform has a fixed system database to connect to while the new
            // database does not exist yet. Any other platform is rejected here, before a
            // connection is attempted.
            string systemDatabaseName;
            switch (platform)
            {
                case DatabaseServerType.SqlServer:
                    systemDatabaseName = "master";
                    break;
                case DatabaseServerType.Oracle:
                    systemDatabaseName = "system";
                    break;
                case DatabaseServerType.PostgreSql:
                    systemDatabaseName = "postgres";
                    break;
                default:
                    throw new PlatformNotSupportedException(platform.EnumToString());
            }
            // The last argument is computed as 60 * 10 = 600. The gateway is disposed when the
            // platform call returns or throws.
            using (var database = DatabaseGateway.Create(platform, server, evreTro, systemPassword, systemDatabaseName, databasePort, 60 * 10))
            {
                // Only the three platforms accepted by the first switch get this far, so no value
                // that passed it lands in the default branch.
                switch (platform)
                {
                    case DatabaseServerType.Oracle:
                        // Oracle receives the new password, SQL Server the folder and PostgreSQL
                        // neither, so each platform ignores the optional arguments it does not
                        // use.
                        return OracleDbToolkit.CreateOracleDatabase(database, newDatabaseName, newDatabasePassword);

                    case DatabaseServerType.SqlServer:
                        return SqlServerDbToolkit.CreateDatabase(database, newDatabaseName, newDatabaseFolder);

                    case DatabaseServerType.PostgreSql:
                        return PostgreDbToolkit.CreateDatabase(database, newDatabaseName);

                    default:
                        throw new InvalidOperationException();
                }
            }
        }

        public static bool DropDatabase(DatabaseServerType platform, string server, string evreTro,
             string systemPassword, int databasePort, string databaseName)
        {
            // Oracle has no case here. For Oracle, and for any unlisted platform, the name stays
            // null and is passed that way to DatabaseGateway.Create.
            string systemDatabaseName = null;
            switch (platform)
            {
                case DatabaseServerType.SqlServer:
                    systemDatabaseName = "master";
                    break;

                case DatabaseServerType.PostgreSql:
                    systemDatabaseName = "postgres";
                    break;
            }

            // Unsupported platforms are rejected only inside the using block, after the gateway
            // has been created.
            using (var database = DatabaseGateway.Create(platform, server, evreTro, systemPassword, systemDatabaseName, databasePort, 60 * 10))
            {
                switch (platform)
                {
                    case DatabaseServerType.SqlServer:
                        return SqlServerDbToolkit.DropDatabase(database, databaseName);

                    case DatabaseServerType.PostgreSql:
                        // Unlike the other branches, the PostgreSQL drop goes through an instance
                        // built with a null constructor argument.
                        return new PostgreDbToolkit(null).DropDatabase(database, databaseName);

                    case DatabaseServerType.Oracle:
                        return OracleDbToolkit.DropOracleDatabase(database, databaseName);

                    default:
                        throw new PlatformNotSupportedException(platform.EnumToString());
                }
            }
        }
    }
}
