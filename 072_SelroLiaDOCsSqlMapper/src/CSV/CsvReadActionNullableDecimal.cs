/*
 * Parses each CSV field of one column as a nullable decimal and stores it by row. Every comma is
 * rewritten as a dot before parsing with the invariant culture, so "1,5" and "1.5" both give 1.5
 * on any machine. An empty field is stored as null, not zero.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Internal;

namespace SelroLia.DOCs.SqlMapper.CSV
{
    internal sealed class CsvReadActionNullableDecimal : CsvReadAction
    {
        /// <summary>
        /// Holds the parsed values by row; only the constructor that takes a capacity creates it.
        /// </summary>
        private readonly NullableDecimalDynamicDataColumn _dataColumn;

        public CsvReadActionNullableDecimal(string fieldName, List<ReadRowError> errors) : base(fieldName, errors)
        {
        }

        public CsvReadActionNullableDecimal(string fieldName, List<ReadRowError> errors, int capacity) : base(fieldName,
            errors)
        {
            _dataColumn = new NullableDecimalDynamicDataColumn(fieldName, capacity);
        }

        public override DynamicDataColumn DataColumn => _dataColumn;

        /// <summary>
        /// Text without a comma goes to the parser unchanged. With commas, Replace swaps every one
        /// of them, not only the first. Text that still is not a number throws FormatException.
        /// </summary>
        protected override T Read<T>(ReadOnlySpan<char> value) => value.Length == 0 ? default :
            (T) (object) decimal.Parse(
                value.Contains(',') ? value.ToString().Replace(',', '.') : value.ToString(),
                CultureInfo.InvariantCulture);

        /// <summary>
        /// This uses the same comma rewrite as Read. default(decimal?) keeps empty fields distinct
        /// from a real 0.
        /// </summary>
        protected override void SetValue(int row, ReadOnlySpan<char> value) => _dataColumn.SetValue(row,
            value.Length == 0
                ? default(decimal?)
                : decimal.Parse(
                    value.Contains(',') ? value.ToString().Replace(',', '.') : value.ToString(),
                    CultureInfo.InvariantCulture));
    }
}
