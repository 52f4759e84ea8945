/*
 * Converts each CSV field of one column into a nullable DateTime and keeps its time part, then
 * stores it by row. An empty field becomes null. Other text is parsed with the invariant culture,
 * so the machine's regional settings do not change how the field is read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.CSV
{
    internal sealed class CsvReadActionNullableDateTime : CsvReadAction
    {
        /// <summary>
        /// Holds the parsed values by row; only the constructor that takes a capacity creates it.
        /// </summary>
        private readonly NullableDateTimeDynamicDataColumn _dataColumn;

        public CsvReadActionNullableDateTime(string fieldName, List<ReadRowError> errors) : base(fieldName, errors)
        {
        }

        public CsvReadActionNullableDateTime(string fieldName, List<ReadRowError> errors, int capacity) : base(fieldName,
            errors)
        {
            _dataColumn = new NullableDateTimeDynamicDataColumn(fieldName, capacity);
        }

        public override DynamicDataColumn DataColumn => _dataColumn;

        /// <summary>
        /// The boxed DateTime is unboxed to T, which works for DateTime, DateTime? or object and
        /// throws InvalidCastException for other types.
        /// </summary>
        protected override T Read<T>(ReadOnlySpan<char> value) =>
            value.Length == 0 ? default : (T) (object) DateTime.Parse(value.ToString(), CultureInfo.InvariantCulture);

        /// <summary>
        /// default(DateTime?) stores null for an empty field rather than DateTime.MinValue.
        /// </summary>
        protected override void SetValue(int row, ReadOnlySpan<char> value) => _dataColumn.SetValue(row,
            value.Length == 0
                ? default(DateTime?)
                : DateTime.Parse(value.ToString(), CultureInfo.InvariantCulture));
    }
}
