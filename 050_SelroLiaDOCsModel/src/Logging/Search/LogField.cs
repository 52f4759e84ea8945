using System;
using System.Collections.Generic;

using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Logging.Search
{
    /// <summary>
    /// Describes one searchable audit log column: storage name, display name, data type and how it
    /// may be compared.
    /// </summary>
    public class LogField
    {
        /// <summary>
        /// Инициализирует экземпляр, заполняя все поля значениями из аргументов <paramref name="fieldName"/>, <paramref name="name"/>, <paramref name="type"/>.
        /// </summary>
        /// <param name="fieldName">Имя поля в данных журнала.</param>
        /// <param name="name">Отображаемое имя.</param>
        /// <param name="type">Тип данных, содержащихся в поле.</param>
        internal LogField(string fieldName, string name, ParameterType type, Type languageType = null, bool nullable = false, Guid referenceGuid = default)
        {
            Name = name;
            Type = type;
            // When no CLR type is given, the parameter type's own language type is used.
            LanguageType = languageType ?? type.LanguageType;
            Nullable = nullable;
            FieldName = fieldName;
            ReferenceGuid = referenceGuid;
        }

        /// <summary>
        /// Возвращает имя столбца.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Возвращает тип данных, содержащихся в столбце.
        /// </summary>
        public ParameterType Type { get; }

        /// <summary>
        /// Возвращает тип данных, содержащихся в столбце.
        /// </summary>
        public Type LanguageType { get; }

        /// <summary>
        /// Возвращает флаг, определяющий можно ли присваивать значению столбца значение <see cref="DBNull"/>.
        /// </summary>
        public bool Nullable { get; }

        public string FieldName { get; }

        public Guid ReferenceGuid { get; }

        /// <summary>
        /// Возвращает список допустимых операторов сравнения для указанного поля.
        /// </summary>
        public List<ComparisonOperator> GetComparisonOperators()
        {
            // A non-empty ReferenceGuid marks a column holding reference values, which only
            // support equality, null and set membership tests.
            if (ReferenceGuid != default)
            {
                return new List<ComparisonOperator>
                {
                    ComparisonOperator.Equal,
                    ComparisonOperator.NotEqual,
                    ComparisonOperator.IsNull,
                    ComparisonOperator.IsNotNull,
                    ComparisonOperator.IsOneOf,
                    ComparisonOperator.IsNotOneOf
                };
            }
            // Offset date-times are compared with the plain date-time operator set.
            var result = (Type == ParameterType.DateTimeWithOffsetTypeInstance ? ParameterType.DateTime : Type).GetComparisonOperators();
            // The operator list is added to, so it is expected to be a fresh list from
            // GetComparisonOperators on each call.
            if (Nullable)
            {
                // Null tests are offered only for columns declared nullable.
                result.Add(ComparisonOperator.IsNull);
                result.Add(ComparisonOperator.IsNotNull);
            }
            return result;
        }

        /// <summary>
        /// Возвращает строковое представление значения, хранимого в указанном параметре.
        /// </summary>
        /// <param name="value">Значение, строковое представление которого следует получить.</param>
        /// <returns>Строковое представление значения.</returns>
        internal string ConvertToString(object value)
        {
            return Type.ConvertToString(value);
        }

        /// <summary>
        /// Преобразует строковое представление в значение типа поля.
        /// </summary>
        /// <returns>Значение, полученное из строки.</returns>
        internal object Parse(string value, IFormatProvider provider = null, ComparisonOperator @operator = null)
        {
            // The operator is passed on because parsing may depend on it, for example a list of
            // values for set membership.
            return Type.Parse(value, provider, @operator);
        }
    }
}
