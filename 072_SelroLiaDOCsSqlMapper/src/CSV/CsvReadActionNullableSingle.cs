/*
 * Parses each CSV field of one column as a nullable float and stores it by row. Commas are turned
 * into dots before parsing with the invariant culture, so "0,5" and "0.5" both give 0.5f. An empty
 * field is stored as null. Text that is not a number throws FormatException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Internal;

namespace SelroLia.DOCs.SqlMapper.CSV
{
    internal sealed class CsvReadActionNullableSingle : CsvReadAction
    {
        /// <summary>
        /// Holds the parsed values by row; only the constructor that takes a capacity creates it.
        /// </summary>
        private readonly NullableSingleDynamicDataColumn _dataColumn;

        public CsvReadActionNullableSingle(string fieldName, List<ReadRowError> errors) : base(fieldName, errors)
        {
        }

        public CsvReadActionNullableSingle(string fieldName, List<ReadRowError> errors, int capacity) : base(fieldName,
            errors)
        {
            _dataColumn = new NullableSingleDynamicDataColumn(fieldName, capacity);
        }

        public override DynamicDataColumn DataColumn => _dataColumn;

        /// <summary>
        /// The comma test skips the Replace call when the text has no comma. The boxed float is
        /// unboxed to T, which must accept a float.
        /// </summary>
        protected override T Read<T>(ReadOnlySpan<char> value) => value.Length == 0 ? default :
            (T) (object) float.Parse(
                value.Contains(',') ? value.ToString().Replace(',', '.') : value.ToString(),
                CultureInfo.InvariantCulture);

        /// <summary>
        /// This follows Read's parsing. default(float?) keeps an empty field as null rather than 0.
        /// </summary>
        protected override void SetValue(int row, ReadOnlySpan<char> value) => _dataColumn.SetValue(row,
            value.Length == 0
                ? default(float?)
                : float.Parse(
                    value.Contains(',') ? value.ToString().Replace(',', '.') : value.ToString(),
                    CultureInfo.InvariantCulture));
    }
}
