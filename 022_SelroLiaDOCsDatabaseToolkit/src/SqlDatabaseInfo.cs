using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;

using Npgsql;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Common.Log;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Queries;
using SelroLia.DOCs.Server.Common.Validators;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.DatabaseToolkit
{
  /// <summary>
  /// Информация о базе данных.
  /// </summary>
  public class SqlDatabaseInfo : DatabaseInfo
  {
    private const string _backupExtension = ".bak";

    /// <summary>
    /// Создает экземпляр класса <see cref="SqlDatabaseInfo"/> по открытому шлюзу.
    /// </summary>
    /// <param name="gateway">Шлюз подключения.</param>
    public SqlDatabaseInfo(DatabaseGateway gateway)
      : base(gateway)
    {
      this.ReadParametersFromDB(gateway.DatabaseName);
    }

    /// <summary>
    /// Создает экземпляр класса <see cref="SqlDatabaseInfo"/> по указанным параметрам подключения к базе данных.
    /// </summary>
    /// <param name="server">Сервер.</param>
    /// <param name="user">Пользователь.</param>
    /// <param name="password">Пароль.</param>
    /// <param name="databaseName">Имя базы данных.</param>
    /// <param name="connectionTimeout">Таймаут соединения.</param>
    public SqlDatabaseInfo(string server, string user, string password, string databaseName, int connectionTimeout = 600)
      : base(server, user, password, null, 1433, connectionTimeout)
    {
      this.ReadParametersFromDB(databaseName);
      // The base constructor passes a null database name, so ReadParametersFromDB may fall back to
      // "master". Reconnecting to the requested database happens only when it turned out to be a
      // DOCs database.
      if (this.Database.DatabaseName != databaseName && this.IsDOCsDatabase)
        this.Database.Reconnect(server, user, password, databaseName, 1433);
    }

    /// <summary>
    /// Расширение файла резервной копии базы данных.
    /// </summary>
    public override string BackupExtension
    {
      get { return _backupExtension; }
    }

    /// <summary>
    /// СУБД, с которой работает тулкит.
    /// </summary>
    public override DatabaseServerType Platform => DatabaseServerType.SqlServer;

    /// <summary>
    /// Режим восстановления
    /// </summary>
    public RestoreMode Mode { get; set; }

    /// <summary>
    /// Признак восстановления из файла
    /// </summary>
    public bool RestoreFromFile { get; set; }

    /// <summary>
    /// Читает информацию о базе данных.
    /// </summary>
    public override void ReadParametersFromDB() => this.ReadParametersFromDB(DatabaseName);
    public void ReadParametersFromDB(string databaseName)
    {
      this.DatabaseName = databaseName;
      // Database information is read through a clone connected to master, so the target database
      // is never opened before its existence and state are known.
      using (var master = this.Database.Clone("master"))
      {
        using (new DatabaseSession(master))
        {
          // The server version is validated before the query runs, so an unsupported server fails
          // before any database lookup.
          this.ValidateServerVersion();
          // An empty name is replaced with "master", so the lookup always has a database to query.
          if (string.IsNullOrEmpty(this.DatabaseName))
            this.DatabaseName = "master";
          var query = Repository.GetQuery(Platform, "Setup.GetDatabaseInfo", this.DatabaseName);
          try
          {
            this.ReadDatabaseInfo(master, query);
            // Database variables are reloaded only for a database that exists and is ONLINE;
            // opening a session on any other database would fail.
            if (this.Exists && this.DatabaseState == SqlServerDatabaseState.Online)
            {
              using (new DatabaseSession(this.Database))
              {
                this.Database.Features.ReloadDatabaseVariables(this.DatabaseName);
              }
            }
          }
          catch (Exception ex)
          {
            ToolkitLogger.NLog.Error(ex, "ReadParametersFromDB : '" + this.DatabaseName + "'");
          }
        }
      }
    }

    /// <summary>
    /// Читает информацию по строкам запроса <see cref="ReadDatabaseInfo" />.
    /// </summary>
    /// <param name="reader">Считыватель данных.</param>
    protected override void ReadDatabaseInfoRow(DbDataReader reader)
    {
      base.ReadDatabaseInfoRow(reader);

      // Columns 3 and 4 of the Setup.GetDatabaseInfo result hold the state and the read-only flag.
      // The base class reads the columns before them, so any change to the query's column order
      // must be reflected here.
      DatabaseState = (SqlServerDatabaseState)reader.GetValue(3).GetInt32Value();
      IsReadOnly = reader.GetValue(4).GetInt32Value() == 1;
    }

    /// <summary>
    /// Возвращает значение, поддерживается ли используемый сервер базы данных текущей реализацией тулкита.
    /// </summary>
    /// <returns><c>True</c>, если поддерживается. Иначе <c>False</c>.</returns>
    protected override bool IsServerSupported()
    {
      // Any error during the version check, including a failed connection, is treated as an
      // unsupported server.
      try
      {
        using (new DatabaseSession(Database))
          return Database.ServerVersion >= DatabaseVersions.SqlServer.V2008R2;
      }
      catch (Exception e)
      {
        ToolkitLogger.NLog.Error(e, "IsServerSupported");
      }
      return false;
    }

    /// <summary>
    /// Значение, поддерживает ли текущая версия программы резервное копирование и восстановление базы данных.
    /// </summary>
    /// <value>
    ///   <c>True</c> — резервное копирование и восстановление поддерживается. <c>False</c> — резервное копирование и восстановление <strong>не</strong> поддерживается.
    /// </value>
    public override bool IsBackupRestoreSupported
    {
      get { return true; }
    }

    /// <summary>
    /// Определяет, входит ли переданное имя базы в список запрещённых.
    /// </summary>
    /// <param name="dbName">Имя базы</param>
    /// <returns>
    /// Указывает <c>true</c>, что переданное имя базы в списке запрещённых, <c>false</c> в остальных случаях
    /// </returns>
    public static bool IsForbiddenDatabaseName(string dbName)
    {
      return _forbiddenDatabaseNames.Contains(dbName);
    }

    public enum RestoreMode
    {
      FileWithExistingDatabase,
      OutsideFile,
    }
    
    /// <summary>
    /// These are the SQL Server system databases. The comparison is ordinal and case-sensitive, so
    /// "Master" is not matched.
    /// </summary>
    private static readonly HashSet<string> _forbiddenDatabaseNames = new HashSet<string>() {"master", "model", "msdb", "tempdb"};

    /// <summary>
    /// Состояние базы данных.
    /// </summary>
    public virtual SqlServerDatabaseState DatabaseState { get; private set; }

    /// <summary>
    /// Признак того, что база данных доступна только для чтения.
    /// </summary>
    public virtual bool IsReadOnly { get; private set; }
    
    /// <summary>
    /// Получает список дисков на удалённом сервере
    /// </summary>
    public override IReadOnlyCollection<ServerDriveInfo> GetServerDrives()
    {
      if (IsServerLocal)
        return base.GetServerDrives();

      var rowSelectorQuery = Repository.GetQuery(Platform, "Toolkit.Drives.GetServerDrives");

      using (new DatabaseSession(Database))
      {
        using (Preprocessor preprocessor = new Preprocessor(Database.Features.GetPreprocessorVariables()))
        {
          rowSelectorQuery = preprocessor.Preprocess(rowSelectorQuery);
          // The column names must match the aliases returned by the drives query.
          return new RawQuery(Database, rowSelectorQuery).ExecuteTypedList<ServerDriveInfo>(new[] { "Drive", "FreeSpaceMb" });
        }
      }
    }

    public override bool GatherStatistics(BackupParameters backup)
    {
      using (new DatabaseSession(Database))
        return DatabaseStatisticsCollector.CollectDatabaseStatisticsToFile(Database, backup.DatabaseName, backup.Path);
    }

    /// <summary>
    /// Получает размер данных указанной базы
    /// </summary>
    /// <param name="databaseName">База данных</param>
    /// <returns>Размер данных в байтах</returns>
    public override long GetDatabaseSize(string databaseName)
    {
      string querySql = Repository.GetQuery(Platform, "Toolkit.Summary.GetDatabaseSize");

      using (new DatabaseSession(Database))
      {
        using (Preprocessor preprocessor = new Preprocessor(Database.Features.GetPreprocessorVariables(databaseName)))
        {
          preprocessor.DefineVariable("DATABASE_NAME", databaseName);
          // DATABASE_NAME is defined after the preprocessor has been built from the database's
          // variables, so this value overrides any variable with the same name.
          querySql = preprocessor.Preprocess(querySql, true);
          return new RawQuery(Database, querySql).ExecuteScalar<long>();
        }
      }
    }

    /// <summary>
    /// Возвращает значение, позволяет ли текущий сервер БД и настройки подключения получать данные о текущей операции создания или восстановления резервной копии
    /// </summary>
    public override bool IsBackupRestoreProgressSupported
    {
      get { return true; }
    }

    /// <summary>
    /// Получает данные о текущей операции создания или восстановления резервной копии
    /// </summary>
    /// <param name="backup">Информация о резервной копии</param>
    /// <param name="forBackup">Данные об операции создания резервной копии или об операции восстановления</param>
    /// <returns>
    /// Процент завершения операции
    /// </returns>
    public override int GetBackupRestoreProgress(BackupParameters backup, bool forBackup)
    {
      using (DatabaseSession ds = new DatabaseSession(Database))
      {
        string query = forBackup
          ? Repository.GetQuery(Platform, "Toolkit.BackupRestore.GetBackupStatus", backup.DatabaseName)
          : Repository.GetQuery(Platform, "Toolkit.BackupRestore.GetRestoreStatus", backup.DatabaseName);
        return ds.Database.ExecuteScalar(query).GetInt32Value();
      }
    }

    /// <summary>
    /// Проверяет, можно ли создать резервное копию с данными параметрами
    /// </summary>
    /// <param name="backup">Параметры резедвной копии</param>
    /// <param name="reason">Причина запрета создания</param>
    /// <returns><c>true</c>, если можно выполнить создание резервной копии</returns>
    public override bool CanCreateBackup(BackupParameters backup, out string reason)
    {
      // Only the first character of the backup path is matched against the first character of each
      // drive name, ignoring case. A path that does not begin with a drive letter will not match
      // any drive and is refused.
      char backupDriveLetter = char.ToLowerInvariant(backup.Path[0]);
      // When the server is local, the drive list comes from the base class; otherwise it comes
      // from a server query. Either way this step opens its own session.
      ServerDriveInfo backupDrive = GetServerDrives().FirstOrDefault(drv => char.ToLowerInvariant(drv.Drive[0]) == backupDriveLetter);
      if (null == backupDrive)
      {
        reason = string.Format(Texts.CreateBackupProhibitionTargetDriveNotFound, backupDriveLetter + ":");
        return false;
      }
      // Reserves one and a half times the database size before a backup is allowed, so a 2000
      // database needs 3000 free. The name on the open gateway takes precedence over the backup's
      // own name. The size in bytes is converted to megabytes before it is compared with
      // FreeSpaceMb.
      long bakDataSize = (long)(GetDatabaseSize(Database.DatabaseName ?? backup.DatabaseName) * 1.5 / (1024 * 1024));
      if (backupDrive.FreeSpaceMb < bakDataSize)
      {
        reason = string.Format(Texts.CreateBackupProhibitionNotEnoughFreeSpace, bakDataSize, backupDrive.FreeSpaceMb);
        return false;
      }
      reason = string.Empty;
      return true;
    }

    /// <summary>
    /// Создает резервную копию базы данных.
    /// </summary>
    /// <param name="backup">Информация о резервной копии.</param>
    /// <param name="executeProcessLoggers">Коллекция для записи лога операции создания резервной копии</param>
    /// <exception cref="BackupProcessException">Ошибка создания резервной копии</exception>
    public override void BackupDatabase(BackupParameters backup, CommonLoggerCollection executeProcessLoggers)
    {
      // Space and drive checks run before a session is opened or anything is logged, so a refused
      // backup fails with InvalidOperationException and never reaches the server.
      if (!CanCreateBackup(backup, out string explanation))
      {
        string databaseName = Database.DatabaseName ?? backup.DatabaseName;
        var message = string.Format(Texts.BackupErrorFormat, databaseName, backup.Path, explanation);
        throw new InvalidOperationException(message);
      }

      using (new DatabaseSession(Database))
      {
        // Only characters that are invalid in a path are rejected here. The path is then escaped
        // for string embedding before it is substituted into the query text.
        var invalidChars = Path.GetInvalidPathChars();
        if (backup.Path.Any(c => invalidChars.Contains(c)))
          throw new ArgumentException("Path contains forbidden chars", nameof(backup.Path));
        
        executeProcessLoggers.WriteMessageToLoggers(Texts.BackupDatabase + ": " + backup.DatabaseName);
        // The trailing backslash is removed so the query can append its own separator without
        // doubling it.
        var path = StringsDatabaseHelper.PrepareString(backup.Path.TrimEnd('\\'));
        string compression = "";
        if (backup.BackupCompression)
          compression = "COMPRESSION,";
        string query = Repository.GetQuery(Platform, "Setup.CreateBackup", path, backup.DatabaseName, this.DatabaseVersion, compression);
        try
        {
          // The backup name is the scalar returned by the backup query. If that query returns
          // null, the name becomes an empty string and the logged path ends in just the extension.
          backup.Name = (Database.ExecuteScalar(query, backup.CommandTimeout, "") ?? string.Empty).ToString();
          string nakFullPath = Path.Combine(backup.Path, backup.Name + _backupExtension);
          executeProcessLoggers.WriteMessageToLoggers(Texts.BackupDatabaseComplete + ": " + nakFullPath);
          // The index is set to 1 only after the backup query succeeds. Any failure is wrapped in
          // BackupProcessException, and the original exception is kept as its inner exception.
          backup.BackupIndex = 1;
        }
        catch (Exception e)
        {
          throw new BackupProcessException(string.Format(Texts.BackupDBFailed, backup.DatabaseName, path), e);
        }
      }
    }

    /// <summary>
    /// Восстанавливает из резервной копии указанную базу данных.
    /// </summary>
    /// <param name="backup">Информация о резервной копии.</param>
    /// <param name="executeProcessLoggers">Логгер.</param>
    public override void RestoreDatabase(BackupParameters backup, CommonLoggerCollection executeProcessLoggers)
    {
      using (new DatabaseSession(this.Database))
      {
        string message = Texts.RestoringDatabaseBackup + " '" + backup.DatabaseName + "'";
        executeProcessLoggers.WriteMessageToLoggers(message);
        string queryName;
        // Mode selects the query. Any value outside these two cases throws before anything is
        // executed.
        switch (this.Mode)
        {
          case RestoreMode.FileWithExistingDatabase:
            queryName = "Setup.RestoreBackupDevice";
            break;
          case RestoreMode.OutsideFile:
            queryName = "Setup.RestoreBackup";
            break;
          default:
            throw new NotSupportedException(this.Mode.EnumToString());
        }

        string query = Repository.GetQuery(this.Platform, queryName, backup.DatabaseName, backup.Name);
        // 36000 is the command timeout, in the units ExecuteNonQuery expects. A restore may run
        // far longer than the default timeout allows.
        this.Database.ExecuteNonQuery(query, 36000, "");
      }
    }

    /// <summary>
    /// Создает базу данных.
    /// </summary>
    /// <param name="folder">Путь для создания базы данных.</param>
    public override bool CreateDatabase(string folder)
    {
      // The database is created outside a session. The session opened afterwards exists only to
      // reload variables for the new database.
      SqlServerDbToolkit.CreateDatabase(Database, DatabaseName, folder);
      using (new DatabaseSession(this.Database))
      {
        Database.Features.ReloadDatabaseVariables(DatabaseName);
        return true;
      }
    }

    /// <summary>
    /// Удаляет базу данных.
    /// </summary>
    /// <param name="executeProcessLoggers">Логгер.</param>
    public override bool DropDatabase(CommonLoggerCollection executeProcessLoggers)
    {
      string message = string.Format(Texts.DropDatabase, DatabaseName ?? Database.DatabaseName);
      executeProcessLoggers.WriteMessageToLoggers(message);
      // The log message falls back to the gateway's name when DatabaseName is null, but the drop
      // itself always uses DatabaseName.
      return SqlServerDbToolkit.DropDatabase(Database, DatabaseName);
    }

    /// <summary>
    /// Сжимает указанную базу данных.
    /// </summary>
    /// <param name="databaseName">Имя базы данных.</param>
    public override void ShrinkDatabase(string databaseName)
    {
      using (new DatabaseSession(this.Database))
      {
        string query = Repository.GetQuery(DatabaseServerType.SqlServer, "Setup.ShrinkDatabase", databaseName);
        this.Database.ExecuteNonQuery(query, 36000, "");
      }
    }

    /// <summary>
    /// Выполняет проверку существования директории для базы данных.
    /// </summary>
    /// <param name="path">Путь.</param>
    protected override bool ServerDirectoryExists(string path)
    {
      using (new DatabaseSession(this.Database))
      {
        // The existence flag is read from the second column (index 1). No rows is treated as "does
        // not exist".
        using (var reader = this.Database.ExecuteReader(Repository.GetQuery(Platform, "Setup.PathExists", path)))
          return reader.Read() && reader.GetBoolean(1);
      }
    }

    /// <summary>
    /// Создает директорию на сервере базы данных.
    /// </summary>
    /// <param name="path">Путь.</param>
    protected override bool CreateServerDirectory(string path)
    {
      using (new DatabaseSession(this.Database))
        return this.Database.ExecuteScalar(Repository.GetQuery(Platform, "Setup.CreateDir", path)) == null;
    }
    
    protected override void LoadServerDrives(List<string> result)
    {
      using (new DatabaseSession(this.Database))
      {
        using (var reader = this.Database.ExecuteReader(Repository.GetQuery(Platform, "Setup.GetDrives")))
        {
          while (reader.Read())
            result.Add(reader.GetString(0));
        }
      }
    }

    protected override void LoadServerDirectories(string path, List<string> result)
    {
      using (new DatabaseSession(this.Database))
      {
        using (var reader = this.Database.ExecuteReader(Repository.GetQuery(Platform, "Setup.GetDirectories", path)))
          while (reader.Read())
            result.Add(reader.GetString(0));
      }
    }

    /// <summary>
    /// Создает дополнительный шлюз к базе данных.
    /// </summary>
    /// <returns>Созданный шлюз к базе данных.</returns>
    public override DatabaseGateway CreateDatabaseGateway() =>
      DatabaseGateway.CreateSqlGateway(Server, DatabaseName, User, Password, 1433);

    /// <summary>
    /// Gets information about the database server
    /// </summary>
    public override string ServerDetails
    {
      get
      {
        try
        {
          // Any error, such as an unreachable server, yields null rather than an exception.
          using (new DatabaseSession(Database))
            return new RawQuery(Database, @"Select @@version").ExecuteScalar<string>();
        }
        catch
        {
          return null;
        }
      }
    }

    /// <summary>
    /// Gets information about the database
    /// </summary>
    public override string DatabaseDetails
    {
      get
      {
        try
        {
          StringBuilder sb = new StringBuilder();
          using (new DatabaseSession(Database))
          {
            if (!string.IsNullOrEmpty(DatabaseName))
            {
              // Single quotes are doubled so the name can sit inside a T-SQL string literal.
              string query = "SELECT compatibility_level FROM sys.databases WHERE name = '" + DatabaseName.Replace("'", "''") + "'";
              string compatibilityLevel = new RawQuery(Database, query).ExecuteScalar<string>();
              sb.AppendLine(string.Format(Texts.DatabaseCompatibilityLevel, compatibilityLevel));
            }

            // The base details are appended after the compatibility level. If any step throws,
            // null is returned instead of partial text.
            string base_details = base.DatabaseDetails;
            if (!string.IsNullOrEmpty(base_details))
              sb.Append(base_details);
          }

          return sb.ToString();
        }
        catch
        {
          return null;
        }
      }
    }
  }
}
