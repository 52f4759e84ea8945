/*
 * Supplies a nullable date-and-time column for a multi-row parameter statement from a list of
 * DateTime? values, with DataTypes.DateTime as its reported type. Present values go through the
 * general Escape overload, unlike the date-only and time-only fields, which call EscapeDate and
 * EscapeTime; null rows render as NULL or as the typed null for DataTypes.DateTime.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Parameters;

namespace SelroLia.DOCs.SqlMapper.Queries
{
    /// <summary>
    /// Поле со значением DateTime для MultiValueParameterStatement
    /// </summary>
    internal sealed class NullableDateTimeMultiValueField : MultiValueField<DateTime?>
    {
        private readonly IReadOnlyList<DateTime?> _values;


        /// <inheritdoc/>
        public NullableDateTimeMultiValueField(string name, IReadOnlyList<DateTime?> values) : base(name)
        {
            _values = values;
        }


        /// <inheritdoc/>
        public override int RowCount
            => _values.Count;

        /// <inheritdoc/>
        public override DataTypes Type
            => DataTypes.DateTime;

        /// <inheritdoc/>
        public override Type LanguageType
            => typeof(DateTime?);


        /// <summary>
        /// Passes the nullable value through unchanged so ConstructNullableDateTime decides how a
        /// null row is written.
        /// </summary>
        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
            => ParameterProcessing.ConstructNullableDateTime(database, context, _values[rowIndex]);

        internal override string GetEscapedString(Database database, int rowIndex)
            => _values[rowIndex] is DateTime value ? database.Escaping.Escape(value) : "NULL";

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
            => _values[rowIndex] is DateTime value ? database.Escaping.Escape(value) : database.Escaping.EscapeNullWithType(DataTypes.DateTime);

        internal override DateTime? GetValue(int rowIndex)
            => _values[rowIndex];
    }
}
