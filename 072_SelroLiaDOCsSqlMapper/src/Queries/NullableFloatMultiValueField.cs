/*
 * Supplies a float? column for a multi-row parameter statement from a list of nullable floats;
 * RowCount is the list length and row indices address list positions. Present floats are escaped,
 * null rows become NULL, or in the typed variant the escaping object's null for DataTypes.Float.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Parameters;

namespace SelroLia.DOCs.SqlMapper.Queries
{
    /// <summary>
    /// Поле со значением float? для MultiValueParameterStatement
    /// </summary>
    internal sealed class NullableFloatMultiValueField : MultiValueField<float?>
    {
        private readonly IReadOnlyList<float?> _values;


        /// <inheritdoc/>
        public NullableFloatMultiValueField(string name, IReadOnlyList<float?> values) : base(name)
        {
            _values = values;
        }


        /// <inheritdoc/>
        public override int RowCount
            => _values.Count;

        /// <inheritdoc/>
        public override DataTypes Type
            => DataTypes.Float;

        /// <inheritdoc/>
        public override Type LanguageType
            => typeof(float?);


        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
            => ParameterProcessing.ConstructNullableFloat(database, context, _values[rowIndex]);

        internal override string GetEscapedString(Database database, int rowIndex)
            => _values[rowIndex] is float value ? database.Escaping.Escape(value) : "NULL";

        /// <summary>
        /// The typed form matters only for null rows; a present float renders the same as in the
        /// plain overload.
        /// </summary>
        internal override string GetEscapedStringWithType(Database database, int rowIndex)
            => _values[rowIndex] is float value ? database.Escaping.Escape(value) : database.Escaping.EscapeNullWithType(DataTypes.Float);

        /// <summary>
        /// Raw value, null included.
        /// </summary>
        internal override float? GetValue(int rowIndex)
            => _values[rowIndex];
    }
}
