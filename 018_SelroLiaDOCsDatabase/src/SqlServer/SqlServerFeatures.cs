using System;
using System.Collections.Generic;
using System.Data;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database.ServerOsPlatform;

namespace SelroLia.DOCs.Database.SqlServer
{
    /// <summary>
    /// Возможности СУБД SQL Server
    /// </summary>
    public class SqlServerFeatures : DatabaseFeatures
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="databaseGateway">Шлюз к базе данных</param>
        public SqlServerFeatures(DatabaseGateway databaseGateway)
            : base(databaseGateway)
        {
        }

        /// <summary>
        /// Поддерживается ли регистронезависимое правило сравнения
        /// </summary>
        public override bool IsSupported_CaseInsensitiveCollation
        {
            get { return true; }
        }

        /// <summary>
        /// Максимальное количество элементов IN-предиката
        /// </summary>
        public override int MaxInListItemsCount => DatabaseCompatibilityLevel <= DbLevelsFor[5] ? 1000 : base.MaxInListItemsCount;

        /// <summary>
        /// Максимальное количество передаваемых параметров при исполнении запроса
        /// </summary>
        public override int MaxQueryParameters => 2090;

        /// <summary>
        /// Максимальная длина текста запроса
        /// </summary>
        public override int MaxQueryTextLength => MaxPlatformQueryTextLength;

        /// <summary>
        /// Максимальная глубина рекурсии запроса
        /// </summary>
        public override int MaxRecursion => 32767;

        /// <summary>
        /// Максимальное количество столбцов запроса SELECT
        /// </summary>
        public override int MaxColumnsInSelectCount => 4096;

        /// <inheritdoc />
        /// <remarks>SqlServerSpecific</remarks>
        public override Dictionary<string, object> GetPreprocessorVariables(string databaseName = "")
        {
            var baseVariables = base.GetPreprocessorVariables(databaseName);

            var version = DatabaseGateway.ServerVersion;
            // Both bounds are inclusive. The flag is only ever set to true, and outside the range
            // it keeps whatever the base variables hold.
            if (version >= new Version("9.00.3042") && version <= new Version("12.0.5522"))
            {
                baseVariables["IS_FSTEC_CERTIFIED"] = true;
            }

            baseVariables["COMPATIBILITY_LEVEL"] = DatabaseCompatibilityLevel;
            baseVariables["SERVER_EDITION"] = SystemVariables.ServerEdition;

            return baseVariables;
        }

        /// <summary>
        /// Перезагружает системные переменные СУБД
        /// </summary>
        /// <param name="databaseName">Имя базы данных</param>
        public override void ReloadDatabaseVariables(string databaseName = "")
        {
            // Variables are loaded once, only while the connection is open. Later calls do nothing
            // until SystemVariables is null again.
            if (SystemVariables == null && DatabaseGateway.Connection.State == ConnectionState.Open)
            {
                // The switch comes first, so the compatibility level is that of the named database.
                SwitchToDatabaseIfExists(databaseName);
                var systemVariables = new SqlSystemVariables
                {
                    ServerEdition = DatabaseGateway.ExecuteScalar("SELECT SERVERPROPERTY ('EngineEdition')").GetInt32Value(0),
                    DatabaseCompatibilityLevel = GetDatabaseCompatibilityLevel()
                };
                ReadDatabaseServerOS(systemVariables);
                ReadDatabaseClrVersion(systemVariables);

                SystemVariables = systemVariables;
            }
        }

        /// <summary>
        /// Переключает на указанную базу данных, если она существует
        /// </summary>
        /// <param name="databaseName">Имя базы данных</param>
        private void SwitchToDatabaseIfExists(string databaseName)
        {
            if (string.IsNullOrEmpty(databaseName))
                return;

            // The literal is lowered and has its quotes doubled for a string comparison. The
            // identifier has ] doubled for brackets and ' doubled because it is embedded again
            // inside a quoted string.
            var literalName = databaseName.ToLower().Replace("'", "''");
            var identifierName = databaseName.Replace("]", "]]").Replace("'", "''");

            var alterCommand = "IF (EXISTS (SELECT name " +
                                       "FROM master.dbo.sysdatabases " +
                                       "WHERE ( LOWER(name) = '" + literalName + "' OR " +
                                               "LOWER(name) = '[" + literalName + "]'))) " +
                                "BEGIN DECLARE @sqlCommand NVARCHAR(128) = 'USE [" + identifierName + "]' " +
                                "EXECUTE sp_executesql @sqlCommand " +
                                "END";
            DatabaseGateway.ExecuteNonQuery(alterCommand);
        }

        private void ReadDatabaseServerOS(SystemVariables systemVariables)
        {
            var serverVersion = DatabaseGateway.ExecuteScalar("SELECT @@VERSION").GetStringValue(string.Empty);
            // Any @@VERSION text without "Linux", including an empty result, is treated as
            // Windows.
            systemVariables.DatabaseServerRunningOS = serverVersion.Contains("Linux", StringComparison.OrdinalIgnoreCase) 
                ? DatabaseServerRunningOS.Linux 
                : DatabaseServerRunningOS.Windows;
        }

        private void ReadDatabaseClrVersion(SqlSystemVariables systemVariables)
        {
            var clrVersion = DatabaseGateway.ExecuteScalar("SELECT clr.value FROM sys.dm_clr_properties clr WHERE clr.name = 'version'").GetStringValue(null);

            if (!string.IsNullOrEmpty(clrVersion))
            {
                // Every "v" is removed, not just a leading one, before parsing.
                clrVersion = clrVersion.Replace("v", string.Empty).Trim();

                try
                {
                    systemVariables.ClrVersion = new Version(clrVersion);
                }
                catch
                {
                }
            }

            systemVariables.ClrVersion ??= _clr20;
        }

        /// <summary>
        /// Уровень совместимости базы данных
        /// </summary>
        public int DatabaseCompatibilityLevel
        {
            // This is 0 until SqlSystemVariables is loaded, so every level-based feature check
            // reports false before then.
            get => SystemVariables is SqlSystemVariables systemVariables ? systemVariables.DatabaseCompatibilityLevel : 0;
            set
            {
                // The ALTER runs even when variables are not loaded yet. The value is then read
                // back from the server rather than taken from the caller.
                int compatibilityLevel = SetDatabaseCompatibilityLevel(value);

                if (SystemVariables is SqlSystemVariables systemVariables)
                {
                    systemVariables.DatabaseCompatibilityLevel = compatibilityLevel;
                }
            }
        }

        /// <summary>
        /// Читает уровень совместимости базы данных
        /// </summary>
        /// <param name="databaseName">Имя базы данных</param>
        public int GetDatabaseCompatibilityLevel(string databaseName = "")
        {
            // Without a name the query compares with DB_NAME(), the current database. A given name
            // goes through Escape as a literal.
            databaseName = string.IsNullOrEmpty(databaseName) ? "DB_NAME()" : (string)DatabaseGateway.Escape(databaseName);
            return Convert.ToInt32(DatabaseGateway.ExecuteScalar("SELECT compatibility_level FROM sys.databases WHERE name = " + databaseName));
        }

        /// <summary>
        /// Устанавливает уровень совместимости базы данных
        /// </summary>
        /// <param name="compatibilityLevel">Уровень совместимости</param>
        private int SetDatabaseCompatibilityLevel(int compatibilityLevel)
        {
            DatabaseGateway.ExecuteScalar(string.Format("ALTER DATABASE [{0}] SET COMPATIBILITY_LEVEL = {1}", DatabaseGateway.DatabaseName?.Replace("]", "]]"), compatibilityLevel));
            return GetDatabaseCompatibilityLevel(DatabaseGateway.DatabaseName);
        }

        /// <summary>
        /// Поддерживает ли СУБД операции со строковыми значениями, не учитывающие их регистр
        /// </summary>
        public override bool IsSupported_CaseInsensitiveStrings => true;

        /// <summary>
        /// Поддерживает ли СУБД выражения IF EXISTS / IF NOT EXISTS в операциях над объектами БД.
        /// Например конструкции вида: DROP (TABLE | VIEW | INDEX | ...) IF EXISTS;
        /// </summary>
        public override bool IsSupported_DropIfExists
        {
            // DROP IF EXISTS needs both a compatibility level of at least 130 and a server of at
            // least V2016.
            get { return DatabaseCompatibilityLevel >= DbLevelsFor[2] && DatabaseGateway.ServerVersion >= DatabaseVersions.SqlServer.V2016; } // платформа 2016
        }

        /// <summary>
        /// Поддерживает ли СУБД выражения IF EXISTS / IF NOT EXISTS в операциях над объектами БД.
        /// Например конструкции вида: ALTER (TABLE | VIEW | INDEX | ...) IF EXISTS;
        /// </summary>
        public override bool IsSupported_AlterIfExists
        {
            get { return DatabaseCompatibilityLevel >= DbLevelsFor[3] && DatabaseGateway.ServerVersion >= DatabaseVersions.SqlServer.V2016; } // платформа 2016
        }

        /// <summary>
        /// Поддерживает ли СУБД ключевое слово INCLUDE в операциях с индексами
        /// </summary>
        public override bool IsSupported_IncludeInIndexes
        {
            get { return DatabaseCompatibilityLevel >= DbLevelsFor[4]; } // платформа 2012
        }

        /// <summary>
        /// Поддерживает ли СУБД операции с  последовательностями
        /// </summary>
        public override bool IsSupported_Sequences // Только для платформ 2012+
        {
            get { return DatabaseCompatibilityLevel >= DbLevelsFor[6]; }
        }

        /// <summary>
        /// Поддерживает ли СУБД операции с типизированными последовательностями
        /// </summary>
        public override bool IsSupported_TypedSequences // Только для платформ 2012+
        {
            get { return DatabaseCompatibilityLevel >= DbLevelsFor[7]; }
        }

        /// <summary>
        /// Поддерживает ли СУБД сброс значений последовательностей
        /// </summary>
        public override bool IsSupported_SequencesReset // Только для платформ 2012+
        {
            get { return DatabaseCompatibilityLevel >= DbLevelsFor[8]; }
        }

        /// <summary>
        /// Поддерживает ли СУБД начальные значения для полей, определяемые из последовательностей
        /// </summary>
        public override bool IsSupported_FieldDefaultValueFromSequence => DatabaseCompatibilityLevel >= DbLevelsFor[9]; // Только для платформ 2012+


        /// <summary>
        /// Поддерживает ли СУБД обрезание строк
        /// </summary>
        public override bool IsSupported_Trim => DatabaseCompatibilityLevel >= DbLevelsFor[10]; // Только для платформ 2017+

        /// <summary>
        /// Поддерживает ли СУБД виртуальные столбцы
        /// </summary>
        public override bool IsSupported_VirtualColumns => true;

        /// <summary>
        /// Поддерживает ли СУБД разделение строк на подстроки по указанному разделителю
        /// </summary>
        public bool IsSupported_StringSplit => DatabaseCompatibilityLevel >= DbLevelsFor[11]; // Только для платформ SqlServer 2016 +

        /// <summary>
        /// Регистрозависимое правило сравнения.
        /// </summary>
        public const string CaseSensitiveCollationName = "SQL_LATIN1_GENERAL_CP1_CS_AS";

        /// <summary>
        /// Уровни совместимости баз данных для релевантных версий платформы
        /// </summary>
        public static readonly IReadOnlyDictionary<int, int> DbLevelsFor =
            new Dictionary<int, int>()
            {
                { 1, 110},
                { 2, 130},
                { 3, 130},
                { 4, 110},
                { 5, 100},
                { 6, 110},
                { 7, 110},
                { 8, 110},
                { 9, 110},
                { 10, 140},
                { 11, 130}
            };
        private static readonly Version _clr20 = new Version("2.0.50727");
    }
}
