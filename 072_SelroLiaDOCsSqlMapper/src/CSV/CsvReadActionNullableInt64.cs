/*
 * Parses each CSV field of one column as a nullable 64-bit integer and stores it by row. An empty
 * field becomes null. Text with a fraction or other non-integer characters throws FormatException.
 * A number beyond the long range throws OverflowException.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.CSV
{
    internal sealed class CsvReadActionNullableInt64 : CsvReadAction
    {
        /// <summary>
        /// Holds the parsed values by row; only the constructor that takes a capacity creates it.
        /// </summary>
        private readonly NullableInt64DynamicDataColumn _dataColumn;

        public CsvReadActionNullableInt64(string fieldName, List<ReadRowError> errors) : base(fieldName, errors)
        {
        }

        public CsvReadActionNullableInt64(string fieldName, List<ReadRowError> errors, int capacity) : base(fieldName,
            errors)
        {
            _dataColumn = new NullableInt64DynamicDataColumn(fieldName, capacity);
        }

        public override DynamicDataColumn DataColumn => _dataColumn;

        /// <summary>
        /// No format provider is passed, so long.Parse uses the current thread culture. The parsed
        /// long is boxed and then unboxed to T.
        /// </summary>
        protected override T Read<T>(ReadOnlySpan<char> value) => value.Length == 0
            ? default
            : (T) (object) long.Parse(value.ToString());

        /// <summary>
        /// default(long?) stores null for an empty field instead of 0.
        /// </summary>
        protected override void SetValue(int row, ReadOnlySpan<char> value) =>
            _dataColumn.SetValue(row, value.Length == 0 ? default(long?) : long.Parse(value.ToString()));
    }
}
