using System;

namespace SelroLia.DOCs.Database
{
    /// <summary>
    /// Экранированное (эквивалентное) значение заданному объекту
    /// </summary>
    public sealed class EscapedValue : IComparable
    {
        /// <summary>
        /// <see langword="null"/> значение представления БД
        /// </summary>
        /// <seealso cref="DBNull.Value"/>
        public static readonly EscapedValue DbNull = new EscapedValue(null, "NULL");

        /// <summary>
        /// Исходное значение
        /// </summary>
        public object SourceValue { get; }

        /// <summary>
        /// Экранированное значение
        /// </summary>
        public string Value { get; }

        /// <summary>
        /// <see langword="true"/> если значение экранированно, иначе <see langword="false"/>
        /// </summary>
        public bool IsEscaped => Value != null;

        /// <summary>
        /// <see langword="true"/> если <see cref="SourceValue"/> == <see langword="null"/>, иначе <see langword="false"/>
        /// </summary>
        public bool IsNull => SourceValue is null;

        /// <summary>
        /// Создать экземпляр <see cref="EscapedValue"/>
        /// </summary>
        /// <param name="sourceValue">Исходное значение</param>
        /// <param name="value">Экранированное значение</param>
        public static EscapedValue Create(object sourceValue, string value)
        {
            return new EscapedValue(sourceValue, value);
        }

        private EscapedValue(object sourceValue, string value)
        {
            SourceValue = sourceValue;
            Value = value;
        }

        /// <summary>
        /// Получить либо экранированное значение, либо <see cref="DBNull.Value"/>
        /// </summary>
        public override string ToString()
        {
            // Without an escaped form, the source value's ToString is used. When both are null,
            // DbNull converts through this same method to "NULL".
            return IsEscaped ? Value : (SourceValue?.ToString() ?? DbNull);
        }

        /// <summary>
        /// Неявное приведение к <see cref="string"/>
        /// </summary>
        public static implicit operator string(EscapedValue value) => value?.ToString() ?? string.Empty;

        /// <summary>
        /// Поиск эквивалентности с другим объектом
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;

            if (!(obj is EscapedValue other))
                return false;

            // Equal only when the escaped text and the source value both match.
            return IsEscaped == other.IsEscaped && Value == other.Value
                                                && Equals(SourceValue, other.SourceValue);
        }

        /// <summary>
        /// Получить код хеширования
        /// </summary>
        /// <seealso cref="Object.GetHashCode"/>
        public override int GetHashCode() => SourceValue?.GetHashCode() ?? Value?.GetHashCode() ?? 0;

        /// <summary>
        /// Сравнить экранированное значение с другим
        /// </summary>
        public int CompareTo(object obj)
        {
            // Anything that is not an EscapedValue compares as equal (0), and so does a pair where
            // neither value has been escaped. Otherwise the escaped strings are compared using the
            // current culture.
            if (!(obj is EscapedValue other) || Value is null && other.Value is null)
                return 0;

            return string.Compare(Value, other.Value);
        }
    }
}
