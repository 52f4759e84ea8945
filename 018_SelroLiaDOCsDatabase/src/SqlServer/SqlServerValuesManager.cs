using System;
using System.Data.Common;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Database.SqlServer
{
    /// <summary>
    /// Класс, обрабатывающий конвертации значений из базы данных и обратные конвертации - из .NET в БД.
    /// </summary>
    internal sealed class SqlServerValuesManager : DatabaseValuesManager
    {
        /// <summary>
        /// Значение логического типа - ложь для SQL Server
        /// </summary>
        public const string SqlServerFalseString = "0";

        /// <summary>
        /// Значение логического типа - истина для SQL Server
        /// </summary>
        public const string SqlServerTrueString = "1";

        public SqlServerValuesManager(DatabaseGateway databaseGateway)
            :base(databaseGateway)
        {
        }

        /// <summary>
        /// Минимальное значение типа datetime.
        /// </summary>
        public override DateTime MinDateTimeValue => MsSqlExtensions.MinDateTimeValue;

        /// <summary>
        /// Строковое представление логического значения ложь.
        /// </summary>
        /// <returns></returns>
        public override string FalseValueString => SqlServerFalseString;

        /// <summary>
        /// Строковое представление логического значения истина.
        /// </summary>
        /// <returns></returns>
        public override string TrueValueString => SqlServerTrueString;

        /// <summary>
        /// Префикс имени параметра запроса к Sql.
        /// </summary>
        public override string DbParameterNamePrefix => "@p";

        public override string ConvertDefaultValue(ParameterTypeId type, string defaultValue)
        {
            // The SQL Server form of the default is converted first, then the base conversion runs
            // on the result. The order matters.
            defaultValue = MsSqlExtensions.ConvertFromSqlServerDefaultValue(type, defaultValue);
            return base.ConvertDefaultValue(type, defaultValue);
        }

        protected internal override DbParameter CreateParameter(string parameterName, ParameterTypeId type, int maxSize, object value, bool nullable, ParameterTypeId realType, bool encrypted, string typeName = "")
        {
            return MsSqlExtensions.CreateParameter(parameterName, type, maxSize, value, nullable, realType, encrypted, typeName);
        }

        /// <summary>
        ///  Формирует строковое представление значения для вставки в текст sql команды.
        /// </summary>
        /// <param name="value">Значение.</param>
        public override EscapedValue Escape(object value)
        {
            return MsSqlExtensions.Escape(value);
        }

        /// <summary>
        /// Возвращает тип параметра как строку
        /// </summary>
        public override string GetDbType(ParameterTypeId type, int size)
        {
            // The third argument is always -1 here.
            return MsSqlExtensions.GetDbType(type, size, -1);
        }

        /// <summary>
        /// Возвращает максимальный размер значения параметра данного типа.
        /// </summary>
        public override int GetMaxSize(ParameterTypeId type)
        {
            return MsSqlExtensions.GetMaxSize(type);
        }

        /// <summary>
        ///  Сопоставляет типу .Net значения соответствующий тип системы.
        /// </summary>
        /// <param name="value">Значение.</param>
        public override ParameterTypeId GetValueParameterTypeID(object value)
        {
            return MsSqlExtensions.GetValueParameterTypeID(value);
        }

        /// <summary>
        /// Требуется ли параметр запроса для значений типа <see cref="ParameterTypeId"/>.
        /// </summary>
        /// <param name="type">Тип параметра.</param>
        public override bool IsParameterRequired(ParameterTypeId type)
        {
            return MsSqlExtensions.IsParameterRequired(type);
        }
    }
}
