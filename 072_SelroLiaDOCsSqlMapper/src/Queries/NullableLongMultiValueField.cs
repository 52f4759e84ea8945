/*
 * Supplies a long? column for a multi-row parameter statement from a list of nullable longs. The
 * plain escaping overload writes the literal NULL for a missing value, while the typed overload
 * asks the database's escaping object for a null of DataTypes.Long, so only null rows differ
 * between the two.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Parameters;

namespace SelroLia.DOCs.SqlMapper.Queries
{
    /// <summary>
    /// Поле со значением long? для MultiValueParameterStatement
    /// </summary>
    internal sealed class NullableLongMultiValueField : MultiValueField<long?>
    {
        /// <summary>
        /// One entry per row; kept by reference, so RowCount follows the list's current length.
        /// </summary>
        private readonly IReadOnlyList<long?> _values;


        /// <inheritdoc/>
        public NullableLongMultiValueField(string name, IReadOnlyList<long?> values) : base(name)
        {
            _values = values;
        }


        /// <inheritdoc/>
        public override int RowCount
            => _values.Count;

        /// <inheritdoc/>
        public override DataTypes Type
            => DataTypes.Long;

        /// <inheritdoc/>
        public override Type LanguageType
            => typeof(long?);


        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
            => ParameterProcessing.ConstructNullableLong(database, context, _values[rowIndex]);

        internal override string GetEscapedString(Database database, int rowIndex)
            => _values[rowIndex] is long value ? database.Escaping.Escape(value) : "NULL";

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
            => _values[rowIndex] is long value ? database.Escaping.Escape(value) : database.Escaping.EscapeNullWithType(DataTypes.Long);

        /// <summary>
        /// Unescaped stored value, null included.
        /// </summary>
        internal override long? GetValue(int rowIndex)
            => _values[rowIndex];
    }
}
