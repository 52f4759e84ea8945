/*
 * Supplies an int? column for a multi-row parameter statement, backed directly by a list of
 * nullable ints whose length is RowCount. For values [7, null, 9], RowCount is 3; row 0 escapes 7,
 * row 1 renders NULL in the plain overload and the typed null for DataTypes.Int in the typed one,
 * and GetValue(1) returns null.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Parameters;

namespace SelroLia.DOCs.SqlMapper.Queries
{
    /// <summary>
    /// Поле со значением int? для MultiValueParameterStatement
    /// </summary>
    internal sealed class NullableIntMultiValueField : MultiValueField<int?>
    {
        private readonly IReadOnlyList<int?> _values;


        /// <inheritdoc/>
        public NullableIntMultiValueField(string name, IReadOnlyList<int?> values) : base(name)
        {
            _values = values;
        }


        /// <inheritdoc/>
        public override int RowCount
            => _values.Count;

        /// <inheritdoc/>
        public override DataTypes Type
            => DataTypes.Int;

        /// <inheritdoc/>
        public override Type LanguageType
            => typeof(int?);


        /// <summary>
        /// Hands the raw int? to ConstructNullableInt along with the database and context.
        /// </summary>
        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
            => ParameterProcessing.ConstructNullableInt(database, context, _values[rowIndex]);

        internal override string GetEscapedString(Database database, int rowIndex)
            => _values[rowIndex] is int value ? database.Escaping.Escape(value) : "NULL";

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
            => _values[rowIndex] is int value ? database.Escaping.Escape(value) : database.Escaping.EscapeNullWithType(DataTypes.Int);

        internal override int? GetValue(int rowIndex)
            => _values[rowIndex];
    }
}
