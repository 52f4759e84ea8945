/*
 * Describes one PostgreSQL database and its server for the toolkit. Construction opens a second
 * gateway to the same server with no database named, then reads the target database's version data
 * through the inherited Database gateway, turning PostgreSQL error codes into specific exceptions.
 * Backup, restore, create, drop and connection listing go to PostgreDbToolkit, along with the
 * server gateway, ServerHomePath and a tools folder derived from the server version.
 * ShrinkDatabase vacuums each base table of the database's schema. Drive and directory queries use
 * System.IO on the machine running this code.
 */
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel.Security;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Log;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using DatabaseEngine = SelroLia.DOCs.Database.DatabaseEngine;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Queries;
using SelroLia.DOCs.Server.Common.Validators;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.DatabaseToolkit
{
    /// <summary>
    /// Информация о базе данных PostgreSQL
    /// </summary>
    public sealed class PostgreSqlDatabaseInfo : DatabaseInfo
    {
        #region Fields

        /// <summary>
        /// Used both as switch labels matching a major server version and as the suffix of the
        /// tools folder name, giving "pg_tools15" or "pg_tools16".
        /// </summary>
        private const Int32 _version15 = 15;
        private const Int32 _version16 = 16;
        private const String _pgToolsString = "pg_tools";
        private const String _backupExtension = ".sql";

        /// <summary>
        /// Gateway created with a null database name, used for create, drop, backup and restore,
        /// separate from the base Database gateway. Dispose disposes it and sets it to null, and
        /// both Reconnect overloads recreate it when it is null.
        /// </summary>
        private DatabaseGateway _serverConnection;

        #endregion

        #region Static

        /// <summary>
        /// The server's own database, connected to when no product database is named.
        /// </summary>
        public const String PostgreDefaultDatabase = "postgres";

        /// <summary>
        /// Checked by IsForbiddenDatabaseName with the default ordinal comparer, so the match is
        /// case-sensitive and "Postgres" is not rejected.
        /// </summary>
        private static readonly HashSet<String> _forbiddenDatabaseNames = new HashSet<String>
        {
            "postgres",
        };

        #endregion

        #region Properties

        /// <summary>
        /// Recomputed on each access from DatabaseServerVersion through the Version overload, so it
        /// gives "/usr/bin" on Linux and a folder beside this assembly elsewhere.
        /// </summary>
        private String PostgreToolsPath => GetPostgresToolsSubFolder(DatabaseServerVersion);

        /// <inheritdoc />
        public override String BackupExtension => _backupExtension;

        /// <inheritdoc />
        public override Boolean NeedToCloseOpenedConnectionsBeforeRestore => true;

        /// <summary>
        /// Passed with PostgreToolsPath to PostgreDbToolkit to locate pg_dump and psql. Nothing in
        /// this class assigns it.
        /// </summary>
        public String ServerHomePath { get; set; }

        /// <inheritdoc />
        public override DatabaseGateway ServerConnection => _serverConnection;

        #endregion

        #region Constructor

        /// <summary>
        /// The server gateway must exist before ReadParametersFromDB runs, because that method
        /// casts its Connection to NpgsqlConnection. Name and port are copied from the given
        /// gateway.
        /// </summary>
        public PostgreSqlDatabaseInfo(DatabaseGateway gateway) : base(gateway)
        {
            _serverConnection = DatabaseGateway.Create(Platform, gateway.ServerName, gateway.UserName, gateway.Password, null, gateway.Port, gateway.ConnectionTimeout);

            DatabaseName = gateway.DatabaseName;
            Port = gateway.Port;

            ReadParametersFromDB(DatabaseName);
        }

        /// <summary>
        /// Same sequence as the gateway constructor, with port 5432 and a 600 timeout as defaults.
        /// </summary>
        public PostgreSqlDatabaseInfo(String server, String user, String password, String databaseName, Int32 port = 5432, Int32 connectionTimeout = 600)
            : base(server, user, password, databaseName, port, connectionTimeout)
        {
            Port = port;
            _serverConnection = DatabaseGateway.Create(Platform, server, user, password, null, port, connectionTimeout);
            ReadParametersFromDB(DatabaseName);
        }

        #endregion

        #region Methods

        /// <inheritdoc />
        public override DatabaseServerType Platform => DatabaseServerType.PostgreSql;

        /// <summary>
        /// Only the managed server gateway is released here. Setting it to null lets a later
        /// Reconnect build a fresh one instead of reusing a disposed object.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            if (disposing && _serverConnection != null)
            {
                _serverConnection.Dispose();
                _serverConnection = null;
            }

            base.Dispose(disposing);
        }

        public override void Reconnect()
        {
            if (_serverConnection != null)
            {
                _serverConnection.Reconnect();
            }
            else
            {
                // A recreated gateway always gets a 600 timeout, whatever timeout was first given.
                _serverConnection = DatabaseGateway.Create(Platform, Server, User, Password, null, Port, 600);
            }

            base.Reconnect();
        }

        public override void Reconnect(String server, String user, String password, String databaseName, Int32 port = 5432)
        {
            if (_serverConnection != null)
            {
                // The server gateway is pointed at the new server with no database. Only the base
                // call receives databaseName.
                _serverConnection.Reconnect(server, user, password, null, port, 600);
            }
            else
            {
                _serverConnection = DatabaseGateway.Create(Platform, server, user, password, null, port, 600);
            }

            base.Reconnect(server, user, password, databaseName, port);
        }

        /// <inheritdoc />
        public override void ReadParametersFromDB() => ReadParametersFromDB(DatabaseName);

        /// <summary>
        /// Reconnects to databaseName, then in one session checks the server version and, unless
        /// the name is "postgres", reads version data with the "Setup.GetDatabaseInfo" query.
        /// Outcomes: DatabaseVersion -1 for a database that has tables but no version rows, 0 when
        /// the database does not exist, otherwise whatever ReadDatabaseInfo stores. Other failures
        /// become exceptions.
        /// </summary>
        public void ReadParametersFromDB(String databaseName)
        {
            var npgsqlConnection = (NpgsqlConnection)_serverConnection.Connection;

            if (Database != null)
            {
                // Runs only when a base gateway already exists, reusing its credentials so that
                // only the database name changes.
                Reconnect(Database.ServerName, Database.UserName, Database.Password, databaseName, Port);
                MachineName = npgsqlConnection.Host ?? Database.ServerName;
            }

            DatabaseName = databaseName;

            try
            {
                using (new DatabaseSession(Database))
                {
                    ValidateServerVersion();

                    // The server's own database is only connected to, never queried for product
                    // version data.
                    if (DatabaseName != "postgres")
                    {
                        if (!CheckDBNameAvailableForWork())
                        {
                            // -1 marks a database that cannot be worked with, as distinct from 0,
                            // which ThrowException and the catch block use for a missing database.
                            DatabaseVersion = -1;
                            ProgramVersion = new Version("0.0.0.0");
                            return;
                        }

                        var query = Repository.GetQuery(
                            Platform,
                            "Setup.GetDatabaseInfo",
                            SqlValidatorMode.None,
                            DatabaseName);

                        ReadDatabaseInfo(Database, query);
                    }
                }

                // A MachineName still holding the literal "MachineName" is replaced by the
                // connection host, or by the server name when the host is null.
                if (MachineName == "MachineName")
                {
                    MachineName = npgsqlConnection.Host ?? Database.ServerName;
                }
            }
            catch (Exception ex)
            {
                ToolkitLogger.NLog.Error(ex);

                var pgException = ex as PostgresException;

                if (pgException != null)
                {
                    // Код по документации PGSQL :
                    // INVALID CATALOG NAME           3D000
                    // INVALID_PASSWORD               28P01
                    // INVALID_AUTHORIZATION_SPECIFICATION  28000

                    DatabaseVersion = 0;
                    // Version fields are reset before the switch, so a missing catalog returns
                    // with DatabaseVersion 0 and the two other codes throw with these values
                    // already set.
                    ProgramVersion = new Version("0.0.0.0");
                    MachineName = Database?.ServerName;

                    switch (pgException.SqlState)
                    {
                        case PostgresErrorCodes.InvalidCatalogName:
                            // База данных не существует.
                            return;
                        case PostgresErrorCodes.InvalidPassword:
                            throw new SecurityAccessDeniedException(Strings.Texts.WrongLoginOrPassword, ex);
                        case PostgresErrorCodes.InvalidAuthorizationSpecification:
                            // Remote access refused by the server's authorization rules is
                            // reported with a message that points to pg_hba.conf.
                            throw new NpgsqlException(Strings.Texts.PostgreRemoteAccessDeniedNeedsToVerifyPgHbaConf, ex);
                    }
                }

                // A wrapped PostgresException saying a function or schema is undefined means the
                // product's setup objects are absent. That is reported as a database not belonging
                // to this server product.
                var postgreInnerException = ex.InnerException as PostgresException;

                if (postgreInnerException != null)
                {
                    ToolkitLogger.NLog.Error(postgreInnerException);

                    // Код по документации PGSQL: UNDEFINED_FUNCTION = 42883, INVALID_SCHEMA_NAME = 3F000
                    if (postgreInnerException.SqlState == PostgresErrorCodes.UndefinedFunction ||
                        postgreInnerException.SqlState == PostgresErrorCodes.InvalidSchemaName)
                    {
                        ThrowException(databaseName, Strings.Texts.DatabaseNotFromDOCsServer, ex);
                    }
                }

                if (ex is NpgsqlException)
                {
                    var socketException = ex.InnerException as SocketException;

                    if (socketException?.ErrorCode == 10061)
                    {
                        // ошибка 10061 - подключение отклонено
                        ThrowException(databaseName, Strings.Texts.ExceptionWhileConnecting, ex);

                        return;
                    }
                }

                // проверяем исключения, которые были брошены в коде и не должны перехватываться
                // и перебрасываем дальше
                if (ex is SocketException)
                {
                    // A bare throw keeps the original stack trace for socket errors.
                    throw;
                }

                // Any exception not handled above, including a PostgresException with another SQL
                // state, ends here as an InvalidOperationException.
                ThrowException(databaseName, Strings.Texts.DatabaseNotFromDOCsServer, ex);
            }
        }

        /// <summary>
        /// Проверяет, что можно работать с этой БД.
        /// </summary>
        /// <returns>
        /// False - когда в БД есть таблицы, но нет данных о версии БД.
        /// True - в остальных случаях.
        /// </returns>
        private Boolean CheckDBNameAvailableForWork()
        {
            // Example of the two counts: 12 tables and 0 version rows returns false; 0 tables
            // returns true, since an empty database is usable; 5 tables and 1 version row returns
            // true. If no row comes back, the result is false.
            var query = Repository.GetQuery(Platform, "Setup.CheckIsDocsDatabase", SqlValidatorMode.None, DatabaseName);

            // 1-е поле: tableCount, 2-е поле: dbVersionCount
            using (var reader = Database.ExecuteReader(query))
            {
                if (!reader.Read())
                {
                    return false;
                }

                var haveTables = reader.GetInt32(0) != 0;

                return (reader.GetInt32(1) != 0) || !haveTables;
            }
        }

        /// <summary>
        /// Clears the version fields and machine name first, so callers that catch the exception
        /// see a "no database" state. errorText is a format string whose {0} receives databaseName.
        /// </summary>
        private void ThrowException(String databaseName, String errorText, Exception e)
        {
            // -1 would instead mean a database with tables but no version data.
            DatabaseVersion = 0;           // признак отсутствия БД вместо -1
            ProgramVersion  = new Version("0.0.0.0");
            MachineName     = "";

            throw new InvalidOperationException(String.Format(errorText, databaseName), e);
        }

        /// <inheritdoc />
        protected override Boolean IsServerSupported() => true;

        /// <summary>
        /// Проверяет наличие утилиты резервного копирования pg_dump.
        /// </summary>
        public Boolean IsPgDumpExists() =>
            File.Exists(PostgreDbToolkit.GetPgDumpFullPath(ServerHomePath, PostgreToolsPath, String.Empty));

        /// <summary>
        /// Same lookup as IsPgDumpExists but for psql, built from ServerHomePath and the
        /// version-specific tools folder.
        /// </summary>
        public Boolean IsPsqlExists() =>
            File.Exists(PostgreDbToolkit.GetPsqlFullPath(ServerHomePath, PostgreToolsPath, String.Empty));

        /// <inheritdoc />
        public override Boolean IsBackupRestoreSupported => true;

        public static Boolean IsForbiddenDatabaseName(String dbName) => _forbiddenDatabaseNames.Contains(dbName);

        /// <summary>
        /// Генерация имени для резервной копии
        /// </summary>
        public String BackupFileName(String databaseName)
        {
            // The timestamp uses local time and contains no colons, so it is valid in a file name.
            // With database "docs" and DatabaseVersion 7, the name is "docs_<timestamp>_7.sql".
            var currentDateTime = DateTime.Now.ToString("yyyy-MM-dd_HH.mm.ss");
            return $"{databaseName}_{currentDateTime}_{DatabaseVersion}{_backupExtension}";
        }

        /// <inheritdoc />
        public override Boolean GatherStatistics(BackupParameters backup)
        {
            throw new NotImplementedException("PostgreSQL gather statistics");
        }

        public override Boolean CanCreateBackup(BackupParameters backup, out String reason)
        {
            reason = string.Empty;
            return false;
        }

        /// <inheritdoc />
        public override void BackupDatabase(BackupParameters backup, CommonLoggerCollection executeProcessLoggers)
        {
            if (backup == null)
            {
                throw new ArgumentNullException(nameof(backup));
            }

            // CreateDirectory does nothing if the folder already exists. backup.Name is replaced
            // with the full path of a freshly generated file name.
            Directory.CreateDirectory(backup.Path);
            backup.Name = Path.Combine(backup.Path, BackupFileName(backup.DatabaseName));

            var dbToolkit = new PostgreDbToolkit(executeProcessLoggers);

            // Adjusts the backup parameters against the server before the dump runs.
            PostgreDbToolkit.PrepareBackupParameters(ServerConnection, backup);
            dbToolkit.BackupDatabase(
                ServerConnection,
                backup.DatabaseName,
                ServerHomePath,
                PostgreToolsPath,
                backup.Path,
                backup.Name,
                backup.BackupFormat);

            // Set only after the toolkit call returns without throwing.
            backup.BackupIndex = 1;
        }

        /// <inheritdoc />
        public override void RestoreDatabase(BackupParameters backup, CommonLoggerCollection executeProcessLoggers)
        {
            if (backup == null)
            {
                throw new ArgumentNullException(nameof(backup));
            }

            try
            {
                var dbToolkit = new PostgreDbToolkit(executeProcessLoggers);

                dbToolkit.RestoreDatabase(
                    ServerConnection,
                    backup.DatabaseName,
                    ServerHomePath,
                    PostgreToolsPath,
                    backup.Name,
                    backup.BackupFormat);
            }
            catch
            {
                // Any failure reaches callers only as the RestoreDBFailed message. The caught
                // exception is not attached as the inner exception.
                throw new InvalidOperationException(Strings.Texts.RestoreDBFailed);
            }
        }

        /// <inheritdoc />
        public override bool CreateDatabase(String folder = null)
        {
            // Uses the server gateway, which names no database, since the target database may not
            // exist yet.
            return PostgreDbToolkit.CreateDatabase(ServerConnection, DatabaseName);
        }

        /// <inheritdoc />
        public override bool DropDatabase(CommonLoggerCollection executeProcessLoggers)
        {
            // PostgreSQL refuses to drop a database that has open sessions. Pooled connections are
            // cleared and the gateway disposed first, and Database is left null for later callers.
            Database?.ClearAllPools();
            Database?.Dispose();

            Database = null;

            var dbToolkit = new PostgreDbToolkit(executeProcessLoggers);

            return dbToolkit.DropDatabase(ServerConnection, DatabaseName);
        }

        /// <inheritdoc />
        public override void ShrinkDatabase(string databaseName)
        {
            // Lists base tables of the gateway's schema (parentheses removed) from
            // information_schema.tables. Each table gets VACUUM(FULL,ANALYZE). If that throws, the
            // code runs VACUUM(FULL) followed by REINDEX TABLE. An exception in that fallback
            // stops the loop for the remaining tables.
            const String VacuumParameters = "FULL,ANALYZE";

            var selectQueryBuilder = SelectQueryBuilder.Create(Database);
            selectQueryBuilder.TableName = "information_schema.tables";

            var tables = selectQueryBuilder
                         .AddField("table_name")
                         .WithTerm(
                             "table_schema",
                             OperationType.Equal,
                             selectQueryBuilder.Escape(Database.Schema.RemoveParentheses()))
                         .WithTerm(
                             "table_type",
                             OperationType.Equal,
                             selectQueryBuilder.Escape("BASE TABLE"))
                         .Get<List<String>>(true);

            foreach (var tableName in tables)
            {
                var table = Table(tableName);

                try
                {
                    ExecuteSqlText(Database, $"VACUUM({VacuumParameters}) {table}");
                }
                catch
                {
                    // Split(',')[0] takes "FULL" from the parameter list, dropping ANALYZE for the
                    // retry.
                    ExecuteSqlText(Database, $"VACUUM({VacuumParameters.Split(',')[0]}) {table}");
                    ExecuteSqlText(Database, $"REINDEX TABLE {table}");
                }
            }
        }

        /// <summary>
        /// Opens a new connection for each statement and disposes it afterwards, so each VACUUM
        /// runs as its own command, outside any transaction the gateway might hold.
        /// </summary>
        private static void ExecuteSqlText(DatabaseGateway database, String sqlText)
        {
            using (var connection = database.CreateConnection())
            using (var command = new NpgsqlCommand(sqlText, (NpgsqlConnection)connection)
                                 {
                                     CommandType = CommandType.Text,
                                 })
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        /// <inheritdoc />
        protected override bool ServerDirectoryExists(string path)
        {
            // Checked on the local file system of the process running this code.
            return Directory.Exists(path);
        }

        /// <inheritdoc />
        protected override bool CreateServerDirectory(string path)
        {
            return Directory.CreateDirectory(path).Exists;
        }

        /// <inheritdoc />
        protected override void LoadServerDrives(List<string> result)
        {
            // Skips drives that are not ready or have an unknown type. Names are root names such
            // as "C:\".
            var drives = DriveInfo.GetDrives();

            foreach (var drive in drives)
            {
                if (drive.IsReady && drive.DriveType != DriveType.Unknown)
                {
                    result.Add(drive.Name);
                }
            }
        }

        /// <inheritdoc />
        protected override void LoadServerDirectories(string path, List<string> result)
        {
            // Path.GetFileName reduces each full path to the bare folder name, so results are
            // relative to path. An invalid path throws from GetDirectories.
            List<string> allSubfolders = Directory
                                         .GetDirectories(path)
                                         .Select(Path.GetFileName)
                                         .ToList();

            result.AddRange(allSubfolders);
        }

        public override DatabaseGateway CreateDatabaseGateway()
        {
            // Built from the current server, database and credentials with a fixed 600 timeout.
            return DatabaseGateway.CreatePostgreSqlGateway(Server, DatabaseName, User, Password, Port, 600);
        }

        /// <inheritdoc />
        public override Int64 GetDatabaseSize(String databaseName)
        {
            return 0;
        }

        public String GetToolsPath() => PostgreToolsPath;
                                        
        /// <summary>
        /// Returns the text of SELECT version(), or null if opening the session or running the
        /// query throws.
        /// </summary>
        public override String ServerDetails
        {
            get
            {
                try
                {
                    using (new DatabaseSession(Database))
                    {
                        var query = new RawQuery(Database, "SELECT version()", true);

                        return query.ExecuteScalar<String>(false);
                    }
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <remarks>
        /// При изменении <see cref="GetPostgresToolsSubFolder(Version)"/> проверять соответствие кода.
        /// </remarks>
        public static String GetPostgresToolsSubFolder(DatabaseEngine databaseEngine)
        {
            // Returns only a folder name, with no directory and no Linux branch: PostgreSql15
            // gives "pg_tools15", and any other engine gives "pg_tools".
            String versionNumber;

            switch (databaseEngine)
            {
                case DatabaseEngine.PostgreSql15:
                    versionNumber = _version15.ToString();
                    break;

                case DatabaseEngine.PostgreSql16:
                    versionNumber = _version16.ToString();
                    break;

                default:
                    versionNumber = String.Empty;
                    break;
            }

            return _pgToolsString + versionNumber;
        }

        /// <remarks>
        /// При изменении <see cref="GetPostgresToolsSubFolder(DatabaseEngine)"/> проверять соответствие кода.
        /// </remarks>
        public static String GetPostgresToolsSubFolder(Version databaseServerVersion)
        {
            // Off Linux, major version 16 gives "<assembly folder>/pg_tools16", while major 14
            // gives "<assembly folder>/pg_tools". On Linux, the result is "/usr/bin" whatever the
            // version.
            String result;

            if (!CurrentOperatingSystem.IsLinux())
            {
                String versionNumber;

                switch (databaseServerVersion.Major)
                {
                    case _version15:
                        versionNumber = _version15.ToString();
                        break;

                    case _version16:
                        versionNumber = _version16.ToString();
                        break;

                    default:
                        versionNumber = String.Empty;
                        break;
                }

                var directory = Path.GetDirectoryName(Assembly.GetAssembly(typeof(PostgreSqlDatabaseInfo)).Location);

                result = Path.Combine(directory, _pgToolsString + versionNumber);
            }
            else
            {
                result = "/usr/bin";
            }

            return result;
        }

        /// <inheritdoc />
        public override IEnumerable<OpenedConnectionsInfo> GetOpenedConnections()
        {
            // Delegated with the server address, port, password and database name. Neither gateway
            // is used here.
            return PostgreDbToolkit.GetOpenedConnections(Server, Port, Password, DatabaseName);
        }

        /// <inheritdoc />
        public override void CloseAllConnections()
        {
            // Delegated with the same four values as GetOpenedConnections, and is meant to run
            // before a restore, as NeedToCloseOpenedConnectionsBeforeRestore is true.
            PostgreDbToolkit.CloseAllConnections(Server, Port, Password, DatabaseName);
        }

        #endregion
    }
}
