/*
 * Parses each CSV field of one column as a nullable double and stores it by row. Commas become
 * dots before invariant-culture parsing, so "2,25" is read as 2.25 whatever the machine's culture.
 * An empty field is stored as null rather than 0.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Internal;

namespace SelroLia.DOCs.SqlMapper.CSV
{
    internal sealed class CsvReadActionNullableDouble : CsvReadAction
    {
        /// <summary>
        /// Holds the parsed values by row; only the constructor that takes a capacity creates it.
        /// </summary>
        private readonly NullableDoubleDynamicDataColumn _dataColumn;

        public CsvReadActionNullableDouble(string fieldName, List<ReadRowError> errors) : base(fieldName, errors)
        {
        }

        public CsvReadActionNullableDouble(string fieldName, List<ReadRowError> errors, int capacity) : base(fieldName,
            errors)
        {
            _dataColumn = new NullableDoubleDynamicDataColumn(fieldName, capacity);
        }

        public override DynamicDataColumn DataColumn => _dataColumn;

        /// <summary>
        /// Replace changes every comma in the text. After that the invariant culture accepts only a
        /// dot as the decimal separator. The result is boxed and unboxed to T.
        /// </summary>
        protected override T Read<T>(ReadOnlySpan<char> value) => value.Length == 0 ? default :
            (T) (object) double.Parse(
                value.Contains(',') ? value.ToString().Replace(',', '.') : value.ToString(),
                CultureInfo.InvariantCulture);

        /// <summary>
        /// This repeats Read's parsing so stored rows and single reads agree. An empty field yields
        /// a null double?.
        /// </summary>
        protected override void SetValue(int row, ReadOnlySpan<char> value) => _dataColumn.SetValue(row,
            value.Length == 0
                ? default(double?)
                : double.Parse(
                    value.Contains(',') ? value.ToString().Replace(',', '.') : value.ToString(),
                    CultureInfo.InvariantCulture));
    }
}
