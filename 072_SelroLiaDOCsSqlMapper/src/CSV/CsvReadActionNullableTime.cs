/*
 * Reads each CSV field of one column as a nullable DateTime and stores it by row, in the same
 * date-time column type as the date readers. The full parsed value is kept, including any date
 * part the text carries. An empty field becomes null. Other text is parsed with the invariant
 * culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.CSV
{
    internal sealed class CsvReadActionNullableTime : CsvReadAction
    {
        /// <summary>
        /// Holds the parsed values by row; only the constructor that takes a capacity creates it.
        /// </summary>
        private readonly NullableDateTimeDynamicDataColumn _dataColumn;

        public CsvReadActionNullableTime(string fieldName, List<ReadRowError> errors) : base(fieldName, errors)
        {
        }

        public CsvReadActionNullableTime(string fieldName, List<ReadRowError> errors, int capacity) : base(fieldName,
            errors)
        {
            _dataColumn = new NullableDateTimeDynamicDataColumn(fieldName, capacity);
        }

        public override DynamicDataColumn DataColumn => _dataColumn;

        /// <summary>
        /// Text that DateTime.Parse cannot read throws FormatException. The value is boxed and
        /// unboxed to T.
        /// </summary>
        protected override T Read<T>(ReadOnlySpan<char> value) =>
            value.Length == 0 ? default : (T) (object) DateTime.Parse(value.ToString(), CultureInfo.InvariantCulture);

        /// <summary>
        /// No part of the parsed value is stripped, so text with both date and time keeps both.
        /// </summary>
        protected override void SetValue(int row, ReadOnlySpan<char> value) => _dataColumn.SetValue(row,
            value.Length == 0
                ? default(DateTime?)
                : DateTime.Parse(value.ToString(), CultureInfo.InvariantCulture));
    }
}
