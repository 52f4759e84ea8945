/*
 * Stores one nullable DateTime per row and exposes the rows as a multi-value field of time type,
 * with RowCount taken from the list. Each escaping method reads one row by index, so valid indexes
 * run from zero to RowCount minus one. A null row becomes untyped NULL, a NULL typed as Time, or
 * whatever the context-aware builder produces, depending on the method called.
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
    internal sealed class NullableTimeMultiValueField : MultiValueField<DateTime?>
    {
        private readonly IReadOnlyList<DateTime?> _values;


        /// <inheritdoc/>
        public NullableTimeMultiValueField(string name, IReadOnlyList<DateTime?> values) : base(name)
        {
            // The reference is stored directly, so later changes to the caller's list change the
            // rows this field reports.
            _values = values;
        }


        /// <inheritdoc/>
        public override int RowCount
            => _values.Count;

        /// <inheritdoc/>
        public override DataTypes Type
            => DataTypes.Time;

        /// <inheritdoc/>
        public override Type LanguageType
            => typeof(DateTime?);


        /// <summary>
        /// Null rows are handled inside ConstructNullableTime rather than checked here.
        /// </summary>
        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
            => ParameterProcessing.ConstructNullableTime(database, context, _values[rowIndex]);

        /// <summary>
        /// For example, a row holding a value goes through EscapeTime, while a null row yields the
        /// bare text NULL with no type attached.
        /// </summary>
        internal override string GetEscapedString(Database database, int rowIndex)
            => _values[rowIndex] is DateTime value ? database.Escaping.EscapeTime(value) : "NULL";

        /// <summary>
        /// A null row is escaped with DataTypes.Time, the same type that Type
        /// reports.
        /// </summary>
        internal override string GetEscapedStringWithType(Database database, int rowIndex)
            => _values[rowIndex] is DateTime value ? database.Escaping.EscapeTime(value) : database.Escaping.EscapeNullWithType(DataTypes.Time);

        /// <summary>
        /// The raw row value is returned, so a null row comes back as null rather than as escaped
        /// text.
        /// </summary>
        internal override DateTime? GetValue(int rowIndex)
            => _values[rowIndex];
    }
}
