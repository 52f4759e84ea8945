using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.DatabaseToolkit.Classes
{
  /// <summary>
  /// Validation order is emptiness, then reserved names, then characters, so only the first problem
  /// found is reported.
  /// </summary>
  public static class ValidateDBName
  {
    // "запрещённые имена" для всех поддерживаемых СУБД (существующие пользователи-ники и пространства)
    private static readonly List<string> _forbiddenDatabaseNames = new List<string>()
        {
            // SQL SERVER
            "master",
            "model",
            "msdb",
            "tempdb",
            // ORACLE
            "SYSTEM",
            "SYS",
            "AUDSYS",
            "SYSTEM",
            "SYSBACKUP",
            "SYSDG",
            "SYSKM",
            "SYSRAC",
            "OUTLN",
            "XS$NULL",
            "GSMADMIN_INTERNAL",
            "GSMUSER",
            "DIP",
            "REMOTE_SCHEDULER_AGENT",
            "DBSFWUSER",
            "ORACLE_OCM",
            "SYS$UMF",
            "DBSNMP",
            "APPQOSSYS",
            "GSMCATUSER",
            "GGSYS",
            "XDB",
            "ANONYMOUS",
            "WMSYS",
            "OJVMSYS",
            "CTXSYS",
            "ORDSYS",
            "ORDDATA",
            "ORDPLUGINS",
            "SI_INFORMTN_SCHEMA",
            "MDSYS",
            "OLAPSYS",
            "MDDATA",
            "SPATIAL_CSW_ADMIN_USR",
            "DVSYS",
            "LBACSYS",
            "DVF",
            "HR",
            // POSTGRESQL
            @"postgres"
        };

    // разрешённые символы в именах БД различных СУБД
    // SQLServer (Microsoft.SqlServer.Management.Smo.SmoApplication.IsValidName), 
    // Postgre (NpgsqlConnection.ExecuteNonQuery), 
    // Oracle (https://docs.oracle.com/javadb/10.10.1.2/ref/rrefsqlj13693.html)
    private static readonly HashSet<char> _allowedCharsForName = new HashSet<char>();

    /// <summary>
    /// The allowed set is filled once per process, before the first validation.
    /// </summary>
    static ValidateDBName()
    {
      InitAllowedChars();
    }

    /// <summary>
    /// Проверяет корректность имён баз данных
    /// </summary>
    /// <param name="dbName">имя БД</param>
    /// <param name="throwException">Выбрасывать ли исключение при обнаружении некорректного имени?</param>
    /// <returns>Если имён не корректно и throwException=false возвращено сообщение проблеме, для вывода с возможной корректировкой имени</returns>
    /// <exception cref="ApplicationException">Если имён не корректно и throwException=true</exception>
    public static string ValidateDatabaseName(string dbName, bool throwException)
    {
      // Null, empty and whitespace-only names are all rejected the same way.
      if (string.IsNullOrWhiteSpace(dbName))
      {
        if (throwException)
        {
          throw new ApplicationException(Properties.Resources.ForbidEmptyDBName);
        }
        return Properties.Resources.ForbidEmptyDBName;
      }

      // Compared case-insensitively, so "MASTER" is rejected as well; the first match is used,
      // so an entry listed twice is harmless.
      var matchedName = _forbiddenDatabaseNames.FirstOrDefault(forbiddenName => string.Equals(dbName, forbiddenName, StringComparison.OrdinalIgnoreCase));
      if (!string.IsNullOrEmpty(matchedName))
      {
        var errMsg = string.Format(Properties.Resources.ForbiddenDBName, dbName);
        if (throwException)
        {
          throw new ApplicationException(errMsg);
        }
        return errMsg;
      }

      // Each character must be in the allowed set; for example "my db" fails because of the space,
      // while "Docs_2(test)" passes.
      if (dbName.Any(ch => !_allowedCharsForName.Contains(ch)))
      {
        var errMsg = string.Format(Properties.Resources.DBNameContainForbiddenChars, dbName);
        if (throwException)
        {
          throw new ApplicationException(errMsg);
        }
        return errMsg;
      }

      // An empty string means the name is valid; callers should test it with string.IsNullOrEmpty.
      return string.Empty;
    }

    private static void InitAllowedChars()
    {
      // Guards against filling the set a second time if this method is called again.
      if (_allowedCharsForName.Count > 0) return;

      //a ... z
      for (var c = 'a'; c <= 'z'; _allowedCharsForName.Add(c++))
        ;

      // A ... Z
      for (var c = 'A'; c <= 'Z'; _allowedCharsForName.Add(c++))
        ;

      // а..я
      for (var c = 'а'; c <= 'я'; _allowedCharsForName.Add(c++))
        ;

      // А..Я
      for (var c = 'А'; c <= 'Я'; _allowedCharsForName.Add(c++))
        ;

      //0 ... 9
      for (var c = '0'; c <= '9'; _allowedCharsForName.Add(c++))
        ;

      // Besides letters and digits, only underscore, hyphen and parentheses are allowed; dots and
      // spaces are not.
      _allowedCharsForName.Add('_');
      _allowedCharsForName.Add('-');
      _allowedCharsForName.Add('(');
      _allowedCharsForName.Add(')');
    }
  }
}
