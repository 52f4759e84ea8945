/*
 * Supplies a double? column for a multi-row parameter statement, reading row values directly from
 * a list. Three renderings exist: the context form defers to
 * ParameterProcessing.ConstructNullableDouble, the plain form writes NULL for a missing value, and
 * the typed form asks the escaping object for a null typed as DataTypes.Double.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Parameters;

namespace SelroLia.DOCs.SqlMapper.Queries
{
    /// <summary>
    /// Поле со значением double? для MultiValueParameterStatement
    /// </summary>
    internal sealed class NullableDoubleMultiValueField : MultiValueField<double?>
    {
        private readonly IReadOnlyList<double?> _values;


        /// <inheritdoc/>
        public NullableDoubleMultiValueField(string name, IReadOnlyList<double?> values) : base(name)
        {
            _values = values;
        }


        /// <inheritdoc/>
        public override int RowCount
            => _values.Count;

        /// <inheritdoc/>
        public override DataTypes Type
            => DataTypes.Double;

        /// <inheritdoc/>
        public override Type LanguageType
            => typeof(double?);


        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
            => ParameterProcessing.ConstructNullableDouble(database, context, _values[rowIndex]);

        /// <summary>
        /// The type pattern fails for a null row, which selects the NULL branch; for [1.5, null],
        /// row 1 gives NULL.
        /// </summary>
        internal override string GetEscapedString(Database database, int rowIndex)
            => _values[rowIndex] is double value ? database.Escaping.Escape(value) : "NULL";

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
            => _values[rowIndex] is double value ? database.Escaping.Escape(value) : database.Escaping.EscapeNullWithType(DataTypes.Double);

        internal override double? GetValue(int rowIndex)
            => _values[rowIndex];
    }
}
