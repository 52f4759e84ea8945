using System.Text;
using JetBrains.Annotations;
using Oracle.ManagedDataAccess.Client;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.NLog.Extensions;

namespace SelroLia.DOCs.Database.Structure
{
    /// <summary>Создание последовательности (StructureQuery).</summary>
    public class CreateSequenceQueryBuilder : StructureQuery
    {
        internal const long DefaultMinValue = 1;
        /// <summary>
        /// Zero means "no maximum": every text generator omits MAXVALUE when MaxValue is 0, so the
        /// server default applies.
        /// </summary>
        internal const long DefaultMaxValue = 0;
        internal const long DefaultStartValue = 1;
        internal const long DefaultIncrement = 1;
        /// <summary>
        /// A cache size of 1 (or less) is emitted as NO CACHE / NOCACHE on SQL Server and Oracle,
        /// and as no CACHE clause on PostgreSQL.
        /// </summary>
        internal const int DefaultCacheSize = 1;

        internal const bool IsCycledDefaultValue = false;
        internal const bool IsBigIntDefaultValue = false;

        internal const bool CheckExistenceDefaultValue = true;

        #region Public properties

        /// <summary>Минимальное значение последовательности.</summary>
        public long MinValue { get; set; } = DefaultMinValue;

        /// <summary>Текущее значение последовательности (начиная с которого будет выдаваться следующее обращением к ней).</summary>
        public long StartValue { get; set; } = DefaultStartValue;

        /// <summary>Шаг увеличения значений последовательности.</summary>
        public long Increment { get; set; } = DefaultIncrement;

        /// <summary>Количество заранее выделяемых значений последовательности при обработке запросов.</summary>
        public int CacheSize { get; set; } = DefaultCacheSize;

        /// <summary>Если <see langword="true"/>, то прежде чем запрос будет выполнен, будет проверена
        ///  существование таблицы, там где это необходимо (MSSQL), во всех остальных случаях существование
        /// таблицы будет проверено сервером (PostgreSQL).</summary>
        public bool CheckExistence { get; set; } = CheckExistenceDefaultValue;

        #endregion

        #region Creation

        /// <summary>Инициализирует новый экземпляр класса <see cref="CreateSequenceQueryBuilder"/>.</summary>
        /// <param name="database">База данных.</param>
        /// <param name="name">Имя последовательности.</param>
        /// <param name="minValue">Минимальное значение последовательности.</param>
        /// <param name="maxValue">Максимальное значение последовательности.</param>
        /// <param name="startValue">Текущее значение последовательности (начиная с которого
        /// будет выдаваться следующее обращением к ней).</param>
        /// <param name="increment">Шаг увеличения значений последовательности.</param>
        /// <param name="cacheSize">Количество заранее выделяемых значений последовательности
        /// при обработке запросов.</param>
        /// <param name="isCycled">Признак зацикленности последовательности.</param>
        /// <param name="isBigInt">Если установлено в <see langword="true"/>, то при создании
        /// последовательности тип значения будет задан как <code>bigint</code> (установлено в
        /// <see langword="false"/>, то как <code>int</code>).</param>
        /// <param name="checkExistence">Если <see langword="true"/>, то прежде чем запрос будет выполнен,
        /// будет проверена существование таблицы, там где это необходимо (MSSQL), во всех остальных
        /// случаях существование таблицы будет проверено сервером (PostgreSQL).</param>
        /// <exception cref="System.InvalidOperationException">В базе данных не поддерживаются
        /// последовательности.</exception>
        protected CreateSequenceQueryBuilder(
            DatabaseGateway database,
            [NotNull] string name,
            long minValue,
            long maxValue,
            long startValue,
            long increment,
            int cacheSize,
            bool isCycled,
            bool isBigInt,
            bool checkExistence)
            : base(database)
        {
            // Checked before any property is set, so no builder ever exists for a database without
            // sequence support.
            if (!database.Features.IsSupported_Sequences)
                throw new System.InvalidOperationException("Sequences not supported");

            // Zero is treated as "not given" for these four values, so a sequence can never be
            // built with a zero minimum, start, increment or cache; for example minValue 0 becomes
            // 1.
            if (minValue == 0)
                minValue = DefaultMinValue;

            if (startValue == 0)
                startValue = DefaultStartValue;

            if (increment == 0)
                increment = DefaultIncrement;

            if (cacheSize == 0)
                cacheSize = DefaultCacheSize;

            Name = name;
            MinValue = minValue;
            MaxValue = maxValue;
            StartValue = startValue;
            Increment = increment;
            CacheSize = cacheSize;
            IsCycled = isCycled;
            IsBigInt = isBigInt;
            CheckExistence = checkExistence;
        }

        /// <summary>Создает последовательность с параметрами по умолчанию.</summary>
        /// <param name="database">База данных.</param>
        /// <param name="name">Имя последовательности.</param>
        /// <param name="isBigInt">Если установлено в <see langword="true"/>, то при создании последовательности
        /// тип значения будет задан как <code>bigint</code> (установлено в <see langword="false"/>,
        /// то как <code>int</code>).</param>
        /// <param name="checkExistence">Если <see langword="true"/>, то прежде чем запрос будет выполнен, будет
        /// проверена существование таблицы, там где это необходимо (MSSQL), во всех остальных случаях существование
        /// таблицы будет проверено сервером (PostgreSQL).</param>
        public static CreateSequenceQueryBuilder Create(
            DatabaseGateway database,
            string name,
            bool isBigInt,
            bool checkExistence)
        {
            return new CreateSequenceQueryBuilder(
                database, name, DefaultMinValue, DefaultMaxValue, DefaultStartValue,
                DefaultIncrement, DefaultCacheSize, IsCycledDefaultValue,
                isBigInt, checkExistence);
        }

        /// <summary>Создает последовательность с заданными начальным значением и шагом увеличения.</summary>
        /// <param name="database">База данных.</param>
        /// <param name="name">Имя последовательности.</param>
        /// <param name="startWith">Начальное значение последовательности.</param>
        /// <param name="increment">Шаг увеличения значений последовательности.</param>
        /// <param name="isBigInt">Если установлено в <see langword="true"/>, то при создании последовательности
        /// тип значения будет задан как <code>bigint</code> (установлено в <see langword="false"/>,
        /// то как <code>int</code>).</param>
        /// <param name="checkExistence">Если <see langword="true"/>, то прежде чем запрос будет выполнен, будет
        /// проверена существование таблицы, там где это необходимо (MSSQL), во всех остальных случаях существование
        /// таблицы будет проверено сервером (PostgreSQL).</param>
        public static CreateSequenceQueryBuilder Create(
            DatabaseGateway database,
            string name,
            long startWith,
            long increment,
            bool isBigInt,
            bool checkExistence)
        {
            // The start value also serves as the minimum, so startWith 100 yields MINVALUE 100
            // START WITH 100.
            return new CreateSequenceQueryBuilder(
                database, name, startWith, DefaultMaxValue, startWith, increment,
                DefaultCacheSize, IsCycledDefaultValue, isBigInt, checkExistence);
        }

        /// <summary>Создает последовательность с заданными минимальным, начальным значениями и шагом увеличения.</summary>
        /// <param name="database">База данных.</param>
        /// <param name="name">Имя последовательности.</param>
        /// <param name="minValue">Минимальным значение последовательности.</param>
        /// <param name="startValue">Начальное значение последовательности.</param>
        /// <param name="increment">Шаг увеличения значений последовательности.</param>
        /// <param name="isBigInt">Если установлено в <see langword="true"/>, то при создании последовательности
        /// тип значения будет задан как <code>bigint</code> (установлено в <see langword="false"/>,
        /// то как <code>int</code>).</param>
        /// <param name="checkExistence">Если <see langword="true"/>, то прежде чем запрос будет выполнен, будет
        /// проверена существование таблицы, там где это необходимо (MSSQL), во всех остальных случаях существование
        /// таблицы будет проверено сервером (PostgreSQL).</param>
        public static CreateSequenceQueryBuilder Create(
            DatabaseGateway database,
            string name,
            long minValue,
            long startValue,
            long increment,
            bool isBigInt,
            bool checkExistence)
        {
            return new CreateSequenceQueryBuilder(
                database, name, minValue, DefaultMaxValue, startValue, increment,
                DefaultCacheSize, IsCycledDefaultValue, isBigInt, checkExistence);
        }


        /// <summary>Создает последовательность.</summary>
        /// <param name="database">База данных.</param>
        /// <param name="name">Имя последовательности.</param>
        /// <param name="minValue">Минимальное значение последовательности.</param>
        /// <param name="maxValue">Максимальное значение последовательности.</param>
        /// <param name="startValue">Текущее значение последовательности (начиная с которого
        /// будет выдаваться следующее обращением к ней).</param>
        /// <param name="increment">Шаг увеличения значений последовательности.</param>
        /// <param name="cacheSize">Количество заранее выделяемых значений последовательности
        /// при обработке запросов.</param>
        /// <param name="isCycled">Признак зацикленности последовательности.</param>
        /// <param name="isBigInt">Если установлено в <see langword="true"/>, то при создании
        /// последовательности тип значения будет задан как <code>bigint</code> (установлено в
        /// <see langword="false"/>, то как <code>int</code>).</param>
        /// <param name="checkExistence">Если <see langword="true"/>, то прежде чем запрос будет выполнен,
        /// будет проверена существование таблицы, там где это необходимо (MSSQL), во всех остальных
        /// случаях существование таблицы будет проверено сервером (PostgreSQL).</param>
        public static CreateSequenceQueryBuilder Create(
            DatabaseGateway database,
            string name,
            long minValue,
            long maxValue,
            long startValue,
            long increment,
            int cacheSize,
            bool isCycled,
            bool isBigInt,
            bool checkExistence)
        {
            return new CreateSequenceQueryBuilder(
                database, name, minValue, maxValue, startValue,
                increment, cacheSize, isCycled, isBigInt, checkExistence);
        }

        #endregion

        #region Public properties

        /// <summary>Имя последовательности.</summary>
        [NotNull]
        public string Name { get; set; }

        /// <summary>Максимальное значение последовательности.</summary>
        public long MaxValue { get; set; }

        /// <summary>Признак зацикленности последовательности.</summary>
        public bool IsCycled { get; set; }

        /// <summary>Если установлено в <see langword="true"/>, то при создании последовательности тип значения будет
        /// задан как <code>bigint</code> (установлено в <see langword="false"/>, то как <code>int</code>).</summary>
        public bool IsBigInt { get; set; }

        #endregion

        #region Query builders

        /// <summary>Возвращает краткое описание структурного запроса.</summary>
        public override string ShortDescription
        {
            get
            {
                return $"CREATE SEQUENCE {Name}";
            }
        }

        /// <summary>Возвращает текст запроса на SQL.</summary>
        /// <param name="builder">Объект, с помощью которого будет сгенерирован запрос.</param>
        public override void GetSqlText(StringBuilder builder)
        {
            // The guard targets SQL Server's sys.sequences catalog; only the bare name is compared
            // and quotes are doubled to keep it inside the N'...' literal.
            if (CheckExistence)
            {
                string sequenceName = MsSqlExtensions.GetTableNameOnly(Database.Schema, Name)?.Replace("'", "''");
                builder.Append(
                    $"IF NOT EXISTS (SELECT * FROM sys.sequences WHERE NAME = N'{sequenceName}' AND TYPE='SO') ");
            }
            builder.Append("CREATE SEQUENCE " + Name);
            // Typed sequences are emitted only where the server supports them; otherwise the
            // server's default value type applies and IsBigInt has no effect.
            if (Database.Features.IsSupported_TypedSequences)
            {
                builder.Append(" AS ");
                builder.Append(IsBigInt ? MsSqlExtensions.GetDbType(ParameterTypeId.BigInt, 8, -1) :
                    MsSqlExtensions.GetDbType(ParameterTypeId.Int, 4, -1));
            }
            builder.Append($" START WITH {StartValue}");
            builder.Append($" INCREMENT BY {Increment}");
            builder.Append($" MINVALUE {MinValue}");
            // Zero is the "no maximum" marker, so an explicit MAXVALUE of 0 cannot be expressed.
            if (MaxValue != 0)
                builder.Append($" MAXVALUE {MaxValue}");
            builder.Append(CacheSize > 1 ? $" CACHE {CacheSize}" : " NO CACHE");
            builder.Append(IsCycled ? " CYCLE" : " NO CYCLE");
        }

        /// <summary>Возвращает текст запроса на PostgreSQL.</summary>
        /// <param name="builder">Объект, с помощью которого будет сгенерирован запрос.</param>
        public override void GetPostgreSqlText(StringBuilder builder)
        {
            builder.Append("CREATE SEQUENCE ");
            // PostgreSQL checks existence itself through IF NOT EXISTS, so no catalog query is
            // needed here.
            if (CheckExistence)
                builder.Append("IF NOT EXISTS ");
            builder.Append(Name);
            if (Database.Features.IsSupported_TypedSequences)
            {
                builder.Append(" AS ");
                builder.Append(IsBigInt ? PostgreSqlExtensions.GetDbType(ParameterTypeId.BigInt, 8, -1) :
                    PostgreSqlExtensions.GetDbType(ParameterTypeId.Int, 4, -1));
            }
            builder.Append($" START WITH {StartValue}");
            builder.Append($" INCREMENT BY {Increment}");
            builder.Append($" MINVALUE {MinValue}");
            if (MaxValue != 0)
                builder.Append($" MAXVALUE {MaxValue}");
            // Unlike SQL Server and Oracle, PostgreSQL gets no NO CACHE keyword; omitting CACHE
            // leaves the server default.
            builder.Append(CacheSize > 1 ? $" CACHE {CacheSize}" : "");
            builder.Append(IsCycled ? " CYCLE" : " NO CYCLE");
            builder.Append(" ; ");
        }

        /// <summary>Возвращает текст запроса на Oracle.</summary>
        /// <param name="builder">Объект, с помощью которого будет сгенерирован запрос.</param>
        public override void GetOracleText(StringBuilder builder)
        {
            // The owner prefix is the user name, falling back to the database name when no user is
            // set.
            string fullTableName = OracleExtensions.AddSchema(Database.UserName ?? Database.DatabaseName, Name);
            builder.Append("CREATE SEQUENCE " + fullTableName);
            builder.Append($" START WITH {StartValue}");
            builder.Append($" INCREMENT BY {Increment}");
            builder.Append($" MINVALUE {MinValue}");
            if (MaxValue != 0)
                builder.Append($" MAXVALUE {MaxValue}");
            builder.Append(CacheSize > 1 ? $" CACHE {CacheSize}" : " NOCACHE");
            builder.Append(IsCycled ? " CYCLE" : " NOCYCLE");
        }

        /// <summary>Выполняет запрос на Oracle.</summary>
        /// <param name="type">Тип выполняемого запроса.</param>
        /// <returns>В зависимости от типа выполняемого запроса возвращает различные значения.</returns>
        public override object ExecuteOracle(ExecuteType type)
        {
            // Oracle has no IF NOT EXISTS for sequences, so existence is checked by a separate
            // query first; 0 is returned when the sequence already exists.
            if (CheckExistence && IsOracleSequenceExists())
                return 0;

            var sb = new StringBuilder();
            GetOracleText(sb);
            return Database.ExecuteNonQuery(sb.ToString());
        }

        /// <summary>
        /// Oracle stores unquoted names in upper case, so both the owner and the bare sequence name
        /// are upper-cased before the lookup. The owner uses the same database-name fallback that
        /// GetOracleText applies.
        /// </summary>
        private bool IsOracleSequenceExists()
        {
            string queryString =
                "SELECT 1 FROM all_sequences WHERE      SEQUENCE_OWNER = '" +
                (Database.UserName ?? Database.DatabaseName).ToUpper().Replace("'", "''") + "' AND SEQUENCE_NAME = '" +
                OracleExtensions.GetTableNameOnly(Database.Schema, Name).ToUpper().Replace("'", "''") + "'";
            var rawQuery = new Select.RawQuery(Database, queryString);
            return rawQuery.ExecuteInt(false) == 1;
        }

        #endregion
    }
}
