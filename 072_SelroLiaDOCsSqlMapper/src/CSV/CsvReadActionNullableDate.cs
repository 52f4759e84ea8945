/*
 * Converts each CSV field of one column into a nullable date with no time part and stores it by
 * row in a nullable date-time column. An empty field becomes null. Any other text is parsed with
 * the invariant culture and cut to its date part, so a value at 14:30 is stored as midnight of the
 * same day.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.CSV
{
    internal sealed class CsvReadActionNullableDate : CsvReadAction
    {
        /// <summary>
        /// Holds the parsed values by row; only the constructor that takes a capacity creates it.
        /// </summary>
        private readonly NullableDateTimeDynamicDataColumn _dataColumn;

        public CsvReadActionNullableDate(string fieldName, List<ReadRowError> errors) : base(fieldName, errors)
        {
        }

        public CsvReadActionNullableDate(string fieldName, List<ReadRowError> errors, int capacity) : base(fieldName,
            errors)
        {
            _dataColumn = new NullableDateTimeDynamicDataColumn(fieldName, capacity);
        }

        public override DynamicDataColumn DataColumn => _dataColumn;

        /// <summary>
        /// Text that is not a date makes DateTime.Parse throw FormatException. The cast through
        /// object throws InvalidCastException if T cannot take a boxed DateTime.
        /// </summary>
        protected override T Read<T>(ReadOnlySpan<char> value) => value.Length == 0
            ? default
            : (T) (object) DateTime.Parse(value.ToString(), CultureInfo.InvariantCulture).Date;

        /// <summary>
        /// The `.Date` here makes stored rows match what Read returns for the same text.
        /// </summary>
        protected override void SetValue(int row, ReadOnlySpan<char> value) => _dataColumn.SetValue(row,
            value.Length == 0
                ? default(DateTime?)
                : DateTime.Parse(value.ToString(), CultureInfo.InvariantCulture).Date);
    }
}
