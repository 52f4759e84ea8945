/*
 * Supplies a byte? column for a multi-row parameter statement straight from a list of nullable
 * values, with RowCount equal to the list length. Rendering differs by null handling: a present
 * value is escaped, while a missing one becomes the literal NULL or, in the typed variant,
 * whatever EscapeNullWithType returns for DataTypes.Byte.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Parameters;

namespace SelroLia.DOCs.SqlMapper.Queries
{
    /// <summary>
    /// Поле со значением byte? для MultiValueParameterStatement
    /// </summary>
    internal sealed class NullableByteMultiValueField : MultiValueField<byte?>
    {
        private readonly IReadOnlyList<byte?> _values;


        /// <inheritdoc/>
        public NullableByteMultiValueField(string name, IReadOnlyList<byte?> values) : base(name)
        {
            _values = values;
        }


        /// <inheritdoc/>
        public override int RowCount
            => _values.Count;

        /// <inheritdoc/>
        public override DataTypes Type
            => DataTypes.Byte;

        /// <inheritdoc/>
        public override Type LanguageType
            => typeof(byte?);


        /// <summary>
        /// Null handling on this path is left to ConstructNullableByte.
        /// </summary>
        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
            => ParameterProcessing.ConstructNullableByte(database, context, _values[rowIndex]);

        /// <summary>
        /// For values [5, null], row 0 escapes 5 and row 1 yields the plain text NULL.
        /// </summary>
        internal override string GetEscapedString(Database database, int rowIndex)
            => _values[rowIndex] is byte value ? database.Escaping.Escape(value) : "NULL";

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
            => _values[rowIndex] is byte value ? database.Escaping.Escape(value) : database.Escaping.EscapeNullWithType(DataTypes.Byte);

        internal override byte? GetValue(int rowIndex)
            => _values[rowIndex];
    }
}
