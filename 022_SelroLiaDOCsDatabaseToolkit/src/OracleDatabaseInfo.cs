/*
 * Manages an Oracle server for the toolkit: it reads schema and version parameters, checks free
 * space, and backs up and restores one schema by running the Data Pump programs expdp and impdp as
 * external processes. It holds two connections: the base class's Database for the schema and a
 * separate server-level gateway, _serverConnection, opened with no database name and used when
 * dropping and reconnecting. Backup and restore both load a command template from the repository
 * and format it with the program path, the SYSTEM account, the password, the server, the file
 * names and a directory object. The first template line is the program and the second is its
 * arguments, run on a worker task that pipes output to the loggers. Restore first drops the
 * schema, which disposes Database and rebuilds it through Reconnect.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Log;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.Queries;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.DatabaseToolkit
{
    /// <summary>
    /// Oracle-specific DatabaseInfo that treats a database as an Oracle user (schema): DatabaseUser
    /// is stored uppercased and returned as User, and DropDatabase takes DatabaseUser first as the
    /// name to drop.
    /// </summary>
    public class OracleDatabaseInfo : DatabaseInfo
    {
        /// <summary>
        /// Server-level gateway with database set to null and a 600 connection timeout; Dispose
        /// releases and nulls it, and Reconnect recreates it when it is null.
        /// </summary>
        private DatabaseGateway _serverConnection;

        /// <summary>
        /// Names rejected by IsForbiddenDatabaseName, compared case-insensitively; the list
        /// includes Oracle's predefined accounts such as SYS, SYSTEM and XDB.
        /// </summary>
        private static readonly HashSet<string> _forbiddenDatabaseNames = new HashSet<string>( StringComparer.OrdinalIgnoreCase )
        {
            "AR", "ARC", "MNT", "DDO",

            "SYSTEM", "SYS", "AUDSYS", "SYSTEM", "SYSBACKUP", "SYSDG", "SYSKM", "SYSRAC", "OUTLN", 
            "XS$NULL", "GSMADMIN_INTERNAL", "GSMUSER", "DIP", "REMOTE_SCHEDULER_AGENT", "DBSFWUSER", 
            "ORACLE_OCM", "SYS$UMF", "DBSNMP", "APPQOSSYS", "GSMCATUSER", "GGSYS", "XDB", "ANONYMOUS", 
            "WMSYS", "OJVMSYS", "CTXSYS", "ORDSYS", "ORDDATA", "ORDPLUGINS", "SI_INFORMTN_SCHEMA", "MDSYS", 
            "OLAPSYS", "MDDATA", "SPATIAL_CSW_ADMIN_USR", "DVSYS", "LBACSYS", "DVF", "HR", 
        
        };

        /// <summary>
        /// Проверка названия БД на попадение в запретный список
        /// </summary>
        /// <param name="dbName">Название базы данных. Регистр букв не имеет значения</param>
        /// <returns><value>True</value> - запрещенное имя или не удалось проверить, <value>False</value> - имя не входит в запретный список</returns>
        public static bool IsForbiddenDatabaseName( string dbName )
        {
            // Null or empty names return true before dbName[0] is read, so the index never throws;
            // a name starting with a digit such as "1APP" is rejected, and "sys" matches "SYS"
            // through the set's comparer.
            return string.IsNullOrEmpty( dbName ) || _forbiddenDatabaseNames.Contains( dbName ) || char.IsDigit( dbName[ 0 ] );
        }

        /// <summary>
        /// Directory object created by CreateSelroliaBackupDirectory for local servers; the name
        /// must stay equal to the literal used in that method's DROP, CREATE and GRANT statements.
        /// </summary>
        private const string _selrolia_backup_dir = "selrolia_backup_dir";
        /// <summary>
        /// Subfolder of ServerHomePath searched first for expdp and impdp; if the executable is not
        /// there, the home path itself is used.
        /// </summary>
        private const string _oracleBinDir = "bin";
        /// <summary>
        /// Predefined Data Pump directory used on remote servers instead of the custom one;
        /// GetDataPumpDirectory queries the same name as a literal.
        /// </summary>
        private const string _dataPumpDir = "DATA_PUMP_DIR";
        /// <summary>
        /// Account that the Data Pump templates connect as; CreateSelroliaBackupDirectory skips the
        /// grant when the session already runs as this account.
        /// </summary>
        private const string _dbaEvreTro = "SYSTEM";

        private const string _backupExtension = ".dmp";
        /// <summary>
        /// Export log name is the backup file name without extension plus this suffix, written
        /// through the same directory object as the dump.
        /// </summary>
        private const string _logBackupExtension = ".backup.log";
        /// <summary>
        /// Import log suffix; RestoreDatabase derives it from the dump name, so "APP_x_42.dmp" logs
        /// to "APP_x_42.restore.log".
        /// </summary>
        private const string _logImportExtension = ".restore.log";

        const String _expDpProgram = "expdp.exe";
        const String _impDpProgram = "impdp.exe";

        /// <summary> Замена пароля в штатном выводе сводищееся к замене на *PASSWORD* </summary>
        const String _passwordReplaceText = "*PASSWORD*";

        /// <summary> Опции восстановления </summary>
        const String RestoreOptions = "metrics=y ";

        public override string BackupExtension => _backupExtension;

        /// <summary>
        /// Returns the server-level gateway, which is null after Dispose until Reconnect rebuilds
        /// it.
        /// </summary>
        public override DatabaseGateway ServerConnection => _serverConnection;

        /// <summary>
        /// Oracle home that the Data Pump executable paths are built from; it is never assigned in
        /// this class, and Path.Combine throws ArgumentNullException if it is still null when a
        /// backup or restore runs.
        /// </summary>
        public string ServerHomePath { get; set; }

        #region Конструкторы
        /// <summary>
        /// Заполняет информацию о сервере по уже открытому экземпляру соединения
        /// </summary>
        /// <param name="gateway">Существующая активная сессия</param>
        public OracleDatabaseInfo( DatabaseGateway gateway ) : 
            base( gateway )
        {
            // Copies the given session's server, credentials and port into a gateway without a
            // database, which DropDatabase uses after Database has been disposed.
            _serverConnection = DatabaseGateway.Create(
                databaseServerType: Platform,
                server: gateway.ServerName,
                user: gateway.UserName,
                password: gateway.Password,
                database: null,
                port: gateway.Port,
                connectionTimeout: 600
                );

            // The session's login is passed as the schema user, so that account's schema is the
            // one this object manages.
            ReadParametersFromDB( gateway.UserName, gateway.Password );
        }

        /// <summary>
        /// Создает экземпляр класса и получает значения параметров существующей БД
        /// </summary>
        public OracleDatabaseInfo(
            String server,
            String user,
            String password,
            string databaseUser,
            string databaseUserPassword,
            int connectionTimeout = 600
            )
            : base(
                server: server,
                user: user,
                password: password,
                databaseName: null,
                port: 1521,
                connectionTimeout: connectionTimeout
                )
        {
            // Port is fixed at 1521, Oracle's default listener port, the same value passed to the
            // base constructor.
            _serverConnection = DatabaseGateway.Create(
                databaseServerType: Platform,
                server:server,
                user: user,
                password: password,
                database: null,
                port: 1521,
                connectionTimeout: connectionTimeout
                );

            // Schema parameters are read during construction, so a failing query or a too-old
            // server throws from the constructor.
            ReadParametersFromDB( databaseUser, databaseUserPassword );
        }
        #endregion Конструкторы
        /// <summary>
        /// The server gateway is released only on explicit disposal and set to null, so a second
        /// Dispose call skips it.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && ( _serverConnection != null ) )
            {
                _serverConnection.Dispose();
                _serverConnection = null;
            }

            base.Dispose( disposing );
        }

        public override void ReadParametersFromDB()
        {
            // Re-reads the parameters with the credentials stored by the last call.
            ReadParametersFromDB( DatabaseUser, DatabaseUserPassword );
        }

        /// <summary>
        /// Uppercases the user so it matches Oracle dictionary names and stores both credentials.
        /// It then validates the server version and runs Setup.GetDatabaseInfo for that user
        /// through ReadDatabaseInfo. Only when that yields a positive DatabaseVersion does it
        /// switch into the schema and read both versions from its functions.
        /// </summary>
        public void ReadParametersFromDB( string databaseUser, string databaseUserPassword )
        {
            // The null-conditional call keeps a null user as null instead of throwing.
            databaseUser = databaseUser?.ToUpper();
            DatabaseUser = databaseUser;
            DatabaseUserPassword = databaseUserPassword;

            using( new DatabaseSession( Database ) )
            {
                ValidateServerVersion();

                if( string.IsNullOrEmpty( databaseUser ) )
                    databaseUser = User;

                String dbInfoQuery = Repository.GetQuery( Platform, "Setup.GetDatabaseInfo", args: databaseUser );

                ReadDatabaseInfo( Database, dbInfoQuery );

                // A non-positive DatabaseVersion ends the method here, leaving ProgramVersion
                // unchanged, so the schema functions below are called only after ReadDatabaseInfo
                // has found a positive version.
                if( DatabaseVersion <= 0 )
                    return;

                // The switch result is kept so the finally block restores the previous schema only
                // when a switch actually happened.
                bool switchedSchema = Database.SwitchToSchema( databaseUser );
                try
                {
                    // DUAL is Oracle's one-row table, so the query returns one row with the two
                    // function results as columns 0 and 1.
                    String query = $@"SELECT {Func( Functions.GetDatabaseVersion )}, {Func( Functions.GetProgramVersion )} FROM DUAL";

                    using( DbDataReader reader = Database.ExecuteReader( query, -1, "" ) )
                    {
                        reader.Read();

                        DatabaseVersion = Convert.ToInt32( reader.GetValue( 0 ) );
                        // The second column must be a dotted version string such as "3.2.1"; the
                        // Version constructor throws on anything else.
                        ProgramVersion = new Version( reader.GetValue( 1 ).ToString() );
                    }
                }
                finally
                {
                    if( switchedSchema )
                        Database.RestorePreviousSchema();
                }
            }
        }

        /// <summary>
		/// Пересоздает подключение к базе данных для инициализации соединения заново с текущими параметрами
		/// </summary>
		public override void Reconnect()
        {
            // Reuses the existing server gateway when there is one and rebuilds it from the base
            // properties otherwise; in both cases base.Reconnect runs afterwards.
            if( _serverConnection != null )
                _serverConnection.Reconnect();
            else
                _serverConnection = DatabaseGateway.Create(
                    databaseServerType: Platform,
                    server: Server,
                    user: User,
                    password: Password,
                    database: null,
                    port: this.Port,
                    connectionTimeout: 600
                    );

            base.Reconnect();
        }

        /// <summary>
        /// The database name goes only to base.Reconnect; the server gateway is always reconnected
        /// with a null database and a 600 timeout.
        /// </summary>
        public override void Reconnect( string server, string user, string password, string databaseName, int port = 5432 )
        {
            if( _serverConnection != null )
                _serverConnection.Reconnect( server, user, password, null, port, 600 );
            else
                _serverConnection = DatabaseGateway.Create( 
                    databaseServerType: Platform, 
                    server: server, 
                    user: user, 
                    password: password, 
                    database: null,
                    port: port, 
                    connectionTimeout: 600
                    );

            base.Reconnect( server, user, password, databaseName, port );
        }

        public override DatabaseServerType Platform => DatabaseServerType.Oracle;

        public string DatabaseUser { get; private set; }

        public string DatabaseUserPassword { get; private set; }

        /// <summary>
        /// Servers older than Oracle 11g Release 1 are reported as unsupported.
        /// </summary>
        protected override bool IsServerSupported()
        {
            using( new DatabaseSession( Database ) )
            {
                return ( Database.ServerVersion >= DatabaseVersions.Oracle.V11GR1 );
            }
        }

        public override bool IsBackupRestoreSupported => true;

        /// <summary>
        /// User returns the schema user, not the login given to the base class, so it is null until
        /// ReadParametersFromDB stores a user.
        /// </summary>
        public override string User => DatabaseUser;

        public override bool GatherStatistics( BackupParameters backup )
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the server-side filesystem path registered for DATA_PUMP_DIR, read from the
        /// dba_directories view.
        /// </summary>
        public string GetDataPumpDirectory()
        {
            using( new DatabaseSession( Database ) )
            {
                RawQuery query = new RawQuery(
                    Database,
                    "SELECT directory_path FROM dba_directories WHERE directory_name = 'DATA_PUMP_DIR'"
                    );

                return query.ExecuteScalar< string >();
            }
        }

        public override bool IsBackupRestoreProgressSupported => true;

        /// <summary>
        /// Runs the repository's backup or restore status query with a 30 second timeout and
        /// returns the result as an Int32, passing 0 as the fallback; BackupDatabase treats a value
        /// above zero as a running export.
        /// </summary>
        public override int GetBackupRestoreProgress( BackupParameters backup, bool forBackup )
        {
            string query = forBackup 
                ? Repository.GetQuery( Platform, "Toolkit.BackupRestore.GetBackupStatus" ) 
                : Repository.GetQuery( Platform, "Toolkit.BackupRestore.GetRestoreStatus" );

            using( DatabaseSession session = new DatabaseSession( Database ) )
            {
                return ValuesHelper.GetInt32Value( session.Database.ExecuteScalar( query, 30 ), 0 );
            }
        }

        /// <summary>
        /// Проверяет возможность создания резервной копии базы данных по заданному пути
        /// </summary>
        public override bool CanCreateBackup( BackupParameters backup, out string reason )
        {
            // The trailing backslash is trimmed before the root is read; for "D:\Backups\" the
            // root name "D:\" becomes "D:", then "D", then "d".
            DirectoryInfo dir = new DirectoryInfo( backup.Path.TrimEnd('\\') );
            string backupDriveLetter = dir.Root.Name.TrimEnd( '\\' ).TrimEnd( ':' ).ToLowerInvariant();

            ServerDriveInfo drive;
            string targetDrive = string.Empty;

            // On a local server, the backup path's drive letter must match one of the drives
            // reported by GetServerDrives.
            if( IsServerLocal )
            {
                drive = GetServerDrives().FirstOrDefault( drv => drv.Drive.ToLowerInvariant() == backupDriveLetter );
            }
            else
            {
                // On a remote server there is no drive list, so the check uses the DATA_PUMP_DIR
                // path with Int64.MaxValue / 2 MB of free space, and the space test below passes
                // for any real database size.
                targetDrive = GetDataPumpDirectory();
                drive = new ServerDriveInfo( targetDrive, Int64.MaxValue / 2 ) ;
            }

            if( drive == null )
            {
                // The message shows "d:" for a local server or the DATA_PUMP_DIR path for a remote
                // one.
                string driveLetter = IsServerLocal ? backupDriveLetter + ':' : targetDrive;
                    
                reason = string.Format( Strings.Texts.CreateBackupProhibitionTargetDriveNotFound, driveLetter );
                return false;
            }

            // Requires 1.5 times the current size, truncated by the cast: a 101 MB schema gives
            // 151.5, which becomes 151 MB. Database.DatabaseName is measured first and
            // backup.DatabaseName when it is null.
            long backupSizeMb = (long)( ( GetDatabaseSize( Database.DatabaseName ?? backup.DatabaseName ) * 1.5 ) );

            if( drive.FreeSpaceMb < backupSizeMb )
            {
                reason = 
                    string.Format( 
                        Strings.Texts.CreateBackupProhibitionNotEnoughFreeSpace, backupSizeMb, drive.FreeSpaceMb );

                return false;
            }

            reason = string.Empty;
            return true;
        }

        #region Работа с backup-ами

        /// <summary>
        /// Builds databaseName_yyyy-MM-dd_HH.mm.ss_version in local time with no extension, e.g.
        /// APP, then the timestamp, then _42. The name has one-second resolution, so two backups of
        /// one database in the same second get the same name.
        /// </summary>
        public static string BackupFileName( string databaseName, int databaseVersion )
        {
            string dateName = DateTime.Now.ToString( "yyyy-MM-dd_HH.mm.ss" );

            return $"{databaseName}_{dateName}_{databaseVersion}";
        }


        /// <summary>
        /// Row type filled by ExecuteTypedList; its property name matches the BANNER column
        /// selected from v$version.
        /// </summary>
        private sealed class OracleVersion
        {
            public string Banner { get; set; }
        }
        /// <summary>
        /// Row type whose properties match the PRODUCT, VERSION and STATUS columns of
        /// PRODUCT_COMPONENT_VERSION.
        /// </summary>
        private sealed class OracleProductComponentVersion
        {
            public string Product { get; set; }
            public string Version { get; set; }
            public string Status { get; set; }
        }
        /// <summary>
        /// Returns one line per v$version banner on Express Edition and one "product version
        /// status" line per component otherwise. It returns an empty string when v$version has no
        /// rows and null if any query or banner access throws.
        /// </summary>
        public override string ServerDetails
        {
            get
            {
                try
                {
                    StringBuilder sb = new StringBuilder();
                    using( new DatabaseSession( Database ) )
                    {
                        var OracleVersions = new RawQuery( Database, "SELECT BANNER FROM v$version" ).ExecuteTypedList< OracleVersion >();
                        if( OracleVersions.Count > 0 )
                        {
                            // Express Edition is detected by a case-insensitive substring search
                            // in any banner row.
                            bool isExpress = OracleVersions.Exists( ver => ver.Banner.IndexOf( "express edition", StringComparison.OrdinalIgnoreCase ) >= 0 );
                            if( isExpress )
                                OracleVersions.ForEach( ver => sb.AppendLine( ver.Banner ) );
                            else
                                new RawQuery( Database, "SELECT PRODUCT, VERSION, STATUS FROM PRODUCT_COMPONENT_VERSION" ).ExecuteTypedList< OracleProductComponentVersion >().ForEach(
                                    item => sb.AppendLine( item.Product + " " + item.Version + " " + item.Status )
                                );
                        }
                    }
                    return sb.ToString();
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Создает резервную копию базы данных
        /// </summary>
        public override void BackupDatabase( BackupParameters backup, CommonLoggerCollection executeProcessLoggers )
        {
            // Детали бэкапа
            string backupOptions = "VERSION=LATEST content=ALL metrics=y ";

            // The precondition is checked before any folder, directory object or file is created,
            // so a refused backup leaves nothing behind.
            if( !CanCreateBackup( backup, out string reason ) )
            {
                string databaseName = Database.DatabaseName ?? backup.DatabaseName;
                throw new InvalidOperationException(
                    string.Format( Strings.Texts.BackupErrorFormat, databaseName, backup.Path, reason ) );
            }

            //Создаем папку для бэкапов
            Directory.CreateDirectory( backup.Path );

            //Создаем директорию для бэкапов в БД
            CreateSelroliaBackupDirectory( backup.Path );

            // The file name uses backup.DatabaseName and the version read by ReadParametersFromDB.
            string backupFileNameOnly = BackupFileName( backup.DatabaseName, DatabaseVersion );
            // backup.Name is set before the export runs, so the caller sees the planned .dmp name
            // even when the backup fails.
            backup.Name = backupFileNameOnly + _backupExtension;
            
            // Prefers ServerHomePath\bin\expdp.exe; the fallback path is not checked, so a missing
            // executable only surfaces when the process starts.
            string expdp = Path.Combine( ServerHomePath, _oracleBinDir, _expDpProgram );

            if( !File.Exists( expdp ) )
                expdp = Path.Combine( ServerHomePath, _expDpProgram );

            // The base options end in a space, so compression is appended as a separate token,
            // e.g. "... metrics=y COMPRESSION=ALL".
            if( !String.IsNullOrEmpty( backup.BackupCompressionOption ) )
                backupOptions += "COMPRESSION=" + backup.BackupCompressionOption;

            // Arguments in order: executable, SYSTEM account, password, server, dump file, schema,
            // log file, options, directory object. CreateBackupErrorMessage must pass the same
            // order to format the same template.
            String backupProcessInfo =
                Repository.GetFile(
                    this.Platform,
                    "Administrative.BackupDatabase.txt",
                    formatArgs:
                    new Object[] {
                    expdp,
                    _dbaEvreTro,
                    this.Password,
                    this.Database.ServerName,
                    backup.Name,
                    this.DatabaseUser,
                    backupFileNameOnly + _logBackupExtension,
                    backupOptions,
                    this.IsServerLocal ? _selrolia_backup_dir : _dataPumpDir
                    }
                    );

            // Empty lines are dropped, so the template must contain at least two non-empty lines;
            // only the first two are used.
            String[] splittedProcessInfo =
                backupProcessInfo.Split( new String[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries );

            if( splittedProcessInfo.Length < 2 )
                throw new InvalidOperationException( "Файл Administrative.BackupDatabase.txt имеет неправильный формат" );

            // Both flags are set on the worker task and read after the waits below; processStarted
            // stays false if Start throws.
            bool processStarted = false;
            int processExitCode = 0;

            string program = splittedProcessInfo[ 0 ];
            string options = splittedProcessInfo[ 1 ];
            // The password is masked only in the logged text; the process receives the real
            // options. String.Replace throws if Password is null or empty.
            string replaceArgs = options.Replace( Password, _passwordReplaceText );

            executeProcessLoggers.WriteMessageToLoggers( $"{Strings.Texts.BackupDatabase}: {program} {replaceArgs}" );

            Process backupProcess = ProcessStartExtensions.CreateProcess( program, options );

            try
            {
                // Output handlers are attached before Start so no early lines are lost, and they
                // are detached in finally whether the export succeeds or fails.
                Task backupTask = Task.Run( () =>
                {
                    try
                    {
                        backupProcess.OutputDataReceived += executeProcessLoggers.ProcessOutputHandler;
                        backupProcess.ErrorDataReceived += executeProcessLoggers.ProcessOutputHandler;

                        processStarted = backupProcess.Start();

                        backupProcess.BeginOutputReadLine();
                        backupProcess.BeginErrorReadLine();

                        backupProcess.WaitForExit();

                        processExitCode = backupProcess.ExitCode;
                    }
                    catch( Exception e )
                    {
                        executeProcessLoggers.WriteMessageToLoggers( e.ToString() );
                        // The failure is logged and rethrown as BackupProcessException; if that
                        // happens within the wait below, Task.Wait rethrows it wrapped in an
                        // AggregateException.
                        throw new BackupProcessException( e.ToString() );
                    }
                    finally
                    {
                        backupProcess.OutputDataReceived -= executeProcessLoggers.ProcessOutputHandler;
                        backupProcess.ErrorDataReceived -= executeProcessLoggers.ProcessOutputHandler;
                    }
                } );

                // Waits up to 15 seconds; an export that ends within that time has already set
                // both flags.
                backupTask.Wait( millisecondsTimeout: 15000 );

                if( !backupTask.IsCompleted )
                {
                    // If the export is still running, the server's job status decides: above zero
                    // means wait with no limit; otherwise processStarted is cleared, CanRestore
                    // set to false and the process killed, so the exception below is thrown.
                    var backupProcessStatus = GetBackupRestoreProgress( backup, forBackup: true );
                    if( backupProcessStatus > 0 )
                    {
                        backupTask.Wait();
                    }
                    else
                    {
                        processStarted = false;
                        backup.CanRestore = false;
                        if( !backupProcess.HasExited )
                            backupProcess.Kill(); //закрываем, чтобы не мешала нам дропать БД
                    }
                }
            }
            finally
            {
                // Disposing here releases the Process handle on every path, including after Kill.
                backupProcess?.Dispose();
            }

            // Throws when the process never started, was killed or exited with a non-zero code;
            // the message rebuilds the command with the password masked.
            if( !processStarted || processExitCode != 0 )
                throw new BackupProcessException( CreateBackupErrorMessage( "Administrative.BackupDatabase.txt", backup.Name, backupFileNameOnly, backupOptions, expdp ) );

            // Set only on a successful export.
            backup.BackupIndex = 1;
        }

        /// <summary>
		/// Восстановление базы данных из резервной копии.
		/// </summary>
		/// <param name="backup">Информация о резервной копии восстанавливаемой базы данных.</param>
        /// <param name="executeProcessLoggers">Логгеры.</param>
		public override void RestoreDatabase( BackupParameters backup, CommonLoggerCollection executeProcessLoggers )
        {
            // Validation comes before DropDatabase, so a null argument never removes the schema.
            if( backup == null )
                throw new ArgumentNullException( "backup" );

            //Удаление базы
            DropDatabase( executeProcessLoggers );

            // For a local server the directory object is recreated on the backup folder, since
            // impdp resolves the dump and log file names through it.
            CreateSelroliaBackupDirectory( backup.Path );

            // The import log name is derived from the dump name by removing its extension.
            String backupFileNameOnly = Path.GetFileNameWithoutExtension( backup.Name );

            // Same lookup order as the backup: ServerHomePath\bin\impdp.exe first, then the home
            // path itself.
            string impdp = Path.Combine( ServerHomePath, _oracleBinDir, _impDpProgram );

            if( !File.Exists( impdp ) )
                impdp = Path.Combine( ServerHomePath, _impDpProgram );

            // Arguments in order: executable, SYSTEM account, password, server, dump file, log
            // file, options, directory object; unlike the backup, no schema name is passed.
            String restoreProcessInfo =
                    Repository.GetFile(
                        this.Platform,
                        "Administrative.RestoreDatabase.txt",
                        formatArgs:
                        new Object[] {
                        impdp,
                        _dbaEvreTro,
                        this.Password,
                        this.Database.ServerName,
                        backup.Name,
                        backupFileNameOnly + _logImportExtension,
                        RestoreOptions,
                        this.IsServerLocal ? _selrolia_backup_dir : _dataPumpDir
                        }
                    );

            String[] splittedProcessInfo =
                restoreProcessInfo.Split( new String[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries );

            // The template must yield at least two non-empty lines: the program, then its
            // arguments.
            if( splittedProcessInfo.Length < 2 )
                throw new InvalidOperationException( "Файл Administrative.RestoreDatabase.txt имеет неправильный формат" );

            String program = splittedProcessInfo[ 0 ];
            String options = splittedProcessInfo[ 1 ];
            // The password is masked only for the log line; the real options start the process.
            String replaceArgs = options.Replace( Password, _passwordReplaceText );

            executeProcessLoggers.WriteMessageToLoggers( $"{Strings.Texts.RestoringDatabaseBackup}: {program} {replaceArgs}" );

            bool processStarted = false;
            int processExitCode = 0;

            Process restoreProcess = ProcessStartExtensions.CreateProcess( program, options );

            try
            {
                // Unlike the backup, the import is awaited with no timeout; an exception inside
                // the task is rethrown and surfaces from Wait wrapped in an AggregateException.
                Task.Run( () =>
                {
                    try
                    {
                        restoreProcess.OutputDataReceived += executeProcessLoggers.ProcessOutputHandler;
                        restoreProcess.ErrorDataReceived += executeProcessLoggers.ProcessOutputHandler;

                        processStarted = restoreProcess.Start();

                        restoreProcess.BeginOutputReadLine();
                        restoreProcess.BeginErrorReadLine();

                        restoreProcess.WaitForExit();

                        processExitCode = restoreProcess.ExitCode;
                    }
                    catch( Exception ex )
                    {
                        executeProcessLoggers.WriteMessageToLoggers( ex.ToString() );
                        throw;
                    }
                    finally
                    {
                        restoreProcess.OutputDataReceived -= executeProcessLoggers.ProcessOutputHandler;
                        restoreProcess.ErrorDataReceived -= executeProcessLoggers.ProcessOutputHandler;

                    }
                } ).Wait();
            }
            finally
            {
                restoreProcess?.Dispose();
            }

            // A process that did not start or exited with a non-zero code fails the restore.
            if( !processStarted || processExitCode != 0 )
                throw new InvalidOperationException( Strings.Texts.RestoreDBFailed );

        }
        #endregion

        /// <summary>
        /// Создание базы данных
        /// </summary>
        /// <param name="folder">Путь к папке для создания базы данных</param>
        public override bool CreateDatabase( String folder = null )
        {
            // The folder argument is ignored; the schema is created as DatabaseUser with
            // DatabaseUserPassword through the current Database connection.
            return OracleDbToolkit.CreateOracleDatabase( this.Database, this.DatabaseUser, this.DatabaseUserPassword );
        }
        /// <summary>
        /// Удаление базы данных.
        /// </summary>
        public override bool DropDatabase( CommonLoggerCollection executeProcessLoggers )
        {
            // Takes the first non-null of the schema user, the base database name and the
            // connection's database name.
            string databaseName = DatabaseUser ?? DatabaseName ?? Database.DatabaseName;

            // The schema connection is ended, its pools cleared and the object disposed and
            // nulled, so this object holds no session or pooled connection for the schema while it
            // is dropped.
            Database.EndSession();
            Database.ClearAllPools();
            Database.Dispose();
            Database = null;

            executeProcessLoggers.WriteMessageToLoggers(
                string.Format( Strings.Texts.DropDatabase, databaseName ) );

            // The drop runs on the server-level gateway, because Database is null at this point.
            OracleDbToolkit.DropOracleDatabase( ServerConnection, databaseName );

            // Reconnects with the server gateway's credentials and the dropped name, which
            // recreates both connections. The method returns true on every path that does not
            // throw.
            Reconnect( ServerConnection.ServerName, ServerConnection.UserName, ServerConnection.Password, databaseName, ServerConnection.Port );

            return true;
        }

        /// <summary>
        /// Сжатие базы данных
        /// </summary>
        public override void ShrinkDatabase( String databaseName )
        {
            // Not implemented; any call throws.
            throw new NotImplementedException();
        }

        #region Работа с файлами на сервере

        /// <summary>
        /// Server file operations are not supported for Oracle; each of these overrides throws
        /// NotSupportedException.
        /// </summary>
        protected override bool ServerDirectoryExists( String path )
        {
            throw new NotSupportedException();
        }

        protected override bool CreateServerDirectory( String path )
        {
            throw new NotSupportedException();
        }

        protected override void LoadServerDrives( List<String> result )
        {
            throw new NotSupportedException();
        }

        protected override void LoadServerDirectories( String path, List<String> result )
        {
            throw new NotSupportedException();
        }

        #endregion Работа с файлами на сервере
        public override DatabaseGateway CreateDatabaseGateway()
        {
            // This gateway logs in as the schema user, not as the server account, with port 1521
            // and a 600 timeout.
            return DatabaseGateway.CreateOracleGateway(Server, DatabaseUser, DatabaseUserPassword, 1521, 600);
        }

        /// <summary>
        /// Preprocesses the repository size query with DATABASE_NAME and USER_NAME both set to the
        /// uppercased name and returns the scalar as a long, which CanCreateBackup compares as
        /// megabytes. A null name throws on ToUpperInvariant.
        /// </summary>
        public override long GetDatabaseSize( String databaseName )
        {
            String query = Repository.GetQuery( Platform, "Toolkit.Summary.GetDatabaseSize" );

            using( DatabaseSession session = new DatabaseSession( Database ) )
            {
                using( Preprocessor pp = new Preprocessor( Database.Features.GetPreprocessorVariables() ) )
                {
                    pp.DefineVariable( "DATABASE_NAME", databaseName.ToUpperInvariant() );
                    pp.DefineVariable("USER_NAME", databaseName.ToUpperInvariant());
                    query = pp.Preprocess( query, true );

                    RawQuery selectQuery = new RawQuery( Database, query );

                    return selectQuery.ExecuteScalar< long >();
                }
            }
        }

        #region Private

        /// <summary>
        /// Создание директории в БД для бэкапов
        /// </summary>
        private void CreateSelroliaBackupDirectory( String backupPath )
        {
            // Only local servers get the custom directory; remote servers use DATA_PUMP_DIR and
            // are left unchanged.
            if( IsServerLocal )
            {
                using( DatabaseSession session = new DatabaseSession( Database ) )
                {
                    try
                    {
                        // The existing directory object is dropped first; an error, such as the
                        // object not existing yet, is logged and ignored.
                        new RawQuery( Database, "DROP DIRECTORY selrolia_backup_dir" ).ExecuteNonQuery();
                    }
                    catch( Exception e )
                    {
                        ToolkitLogger.NLog.Error( e );
                    }

                    // Single quotes are doubled for the SQL literal, so "D:\it's" becomes
                    // 'D:\it''s'; a null path gives an empty literal.
                    new RawQuery( Database, $"CREATE DIRECTORY selrolia_backup_dir AS '{backupPath?.Replace( "'", "''" )}'" ).ExecuteNonQuery();

                    try
                    {
                        // The Data Pump templates connect as SYSTEM, so read and write rights are
                        // granted to it when the session runs as another user; a failed grant is
                        // only logged.
                        if( !_dbaEvreTro.Equals( Database.UserName, StringComparison.OrdinalIgnoreCase ) )
                            new RawQuery( Database, "GRANT read, write on directory selrolia_backup_dir to SYSTEM" ).ExecuteNonQuery();
                    }
                    catch( Exception ex )
                    {
                        ToolkitLogger.NLog.Error( ex );
                    }

                    // Commits the session after the drop, create and grant statements.
                    session.Commit();
                }
            }
        }
        /// <summary>
        /// Формирует сообщение об ошибке создания резервной копии
        /// </summary>
        private string CreateBackupErrorMessage( string backupScriptFileName, string backupName, string backupFileNameOnly, string backupOptions, string expdp )
        {
            // Rebuilds the backup command with the password replaced by asterisks, using the same
            // argument order as BackupDatabase. Splitting with None keeps empty lines, so the
            // template's first two physical lines are reported, and a template with a single line
            // throws IndexOutOfRangeException.
            string[] splittedProcessInfo = Repository.GetFile( Platform, backupScriptFileName,
                formatArgs: new object[]
                {
                    expdp,
                    _dbaEvreTro,
                    "*******",
                    Database.ServerName,
                    backupName,
                    DatabaseUser,
                    backupFileNameOnly + _logBackupExtension,
                    backupOptions,
                    IsServerLocal ? _selrolia_backup_dir : _dataPumpDir
                }
                ).Split( new string[] { Environment.NewLine }, StringSplitOptions.None );

            // The program line and its arguments line are placed into the BackupDBFailed message.
            return string.Format( Strings.Texts.BackupDBFailed, splittedProcessInfo[ 0 ], splittedProcessInfo[ 1 ] );
        }
        #endregion
    }
}
