/*
 * Parses each CSV field of one column as a nullable TimeSpan and stores it by row. It uses the
 * invariant culture's "[-][d.]hh:mm[:ss[.fffffff]]" form, so "02:30" is 2 hours 30 minutes and
 * "1.02:03:04" is 1 day, 2 hours, 3 minutes and 4 seconds. An empty field becomes null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.CSV
{
    internal sealed class CsvReadActionNullableTimeSpan : CsvReadAction
    {
        /// <summary>
        /// Holds the parsed durations by row; only the constructor that takes a capacity creates
        /// it.
        /// </summary>
        private readonly NullableTimeSpanDynamicDataColumn _dataColumn;

        public CsvReadActionNullableTimeSpan(string fieldName, List<ReadRowError> errors) : base(fieldName, errors)
        {
        }

        public CsvReadActionNullableTimeSpan(string fieldName, List<ReadRowError> errors, int capacity) : base(
            fieldName, errors)
        {
            _dataColumn = new NullableTimeSpanDynamicDataColumn(fieldName, capacity);
        }

        public override DynamicDataColumn DataColumn => _dataColumn;

        /// <summary>
        /// Malformed text throws FormatException, and a component out of range, such as 25 hours,
        /// throws OverflowException.
        /// </summary>
        protected override T Read<T>(ReadOnlySpan<char> value) =>
            value.Length == 0 ? default : (T) (object) TimeSpan.Parse(value.ToString(), CultureInfo.InvariantCulture);

        /// <summary>
        /// default(TimeSpan?) stores null for an empty field rather than TimeSpan.Zero.
        /// </summary>
        protected override void SetValue(int row, ReadOnlySpan<char> value) => _dataColumn.SetValue(row,
            value.Length == 0
                ? default(TimeSpan?)
                : TimeSpan.Parse(value.ToString(), CultureInfo.InvariantCulture));
    }
}
