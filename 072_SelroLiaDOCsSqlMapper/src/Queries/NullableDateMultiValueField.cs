/*
 * Supplies a nullable date column for a multi-row parameter statement from a list of DateTime?
 * values, reporting DataTypes.Date as its type. Present values are rendered through EscapeDate
 * rather than the general Escape, and missing ones become NULL, with the typed form built by
 * EscapeNullWithType.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Parameters;

namespace SelroLia.DOCs.SqlMapper.Queries
{
    /// <summary>
    /// Поле со значением Date для MultiValueParameterStatement
    /// </summary>
    internal sealed class NullableDateMultiValueField : MultiValueField<DateTime?>
    {
        private readonly IReadOnlyList<DateTime?> _values;


        /// <inheritdoc/>
        public NullableDateMultiValueField(string name, IReadOnlyList<DateTime?> values) : base(name)
        {
            _values = values;
        }


        /// <inheritdoc/>
        public override int RowCount
            => _values.Count;

        /// <inheritdoc/>
        public override DataTypes Type
            => DataTypes.Date;

        /// <inheritdoc/>
        public override Type LanguageType
            => typeof(DateTime?);


        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
            => ParameterProcessing.ConstructNullableDate(database, context, _values[rowIndex]);

        /// <summary>
        /// A row holding a DateTime goes to EscapeDate; a null row gives the literal NULL, so the
        /// list [d, null] renders as the escaped d and then NULL.
        /// </summary>
        internal override string GetEscapedString(Database database, int rowIndex)
            => _values[rowIndex] is DateTime value ? database.Escaping.EscapeDate(value) : "NULL";

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
            => _values[rowIndex] is DateTime value ? database.Escaping.EscapeDate(value) : database.Escaping.EscapeNullWithType(DataTypes.DateTime);

        internal override DateTime? GetValue(int rowIndex)
            => _values[rowIndex];
    }
}
