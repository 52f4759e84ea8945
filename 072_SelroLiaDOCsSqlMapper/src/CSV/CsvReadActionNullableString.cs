/*
 * Stores each CSV field of one column as text by row, with no trimming or conversion. An empty
 * field is stored as null, so an empty value and an absent one end up the same.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.CSV
{
    internal sealed class CsvReadActionNullableString : CsvReadAction
    {
        /// <summary>
        /// Holds the row values; only the constructor that takes a capacity creates it.
        /// </summary>
        private readonly NullableStringDynamicDataColumn _dataColumn;

        public CsvReadActionNullableString(string fieldName, List<ReadRowError> errors) : base(fieldName, errors)
        {
        }

        public CsvReadActionNullableString(string fieldName, List<ReadRowError> errors, int capacity) : base(fieldName,
            errors)
        {
            _dataColumn = new NullableStringDynamicDataColumn(fieldName, capacity);
        }

        public override DynamicDataColumn DataColumn => _dataColumn;

        /// <summary>
        /// The cast through object yields the string when T is string or object, and throws for
        /// other types.
        /// </summary>
        protected override T Read<T>(ReadOnlySpan<char> value) => value.Length == 0 ? default : (T) (object) value.ToString();

        /// <summary>
        /// ToString copies the characters into a new string. Unlike the span, that string can be
        /// kept in the column after the call returns.
        /// </summary>
        protected override void SetValue(int row, ReadOnlySpan<char> value) => _dataColumn.SetValue(row, value.Length == 0 ? null : value.ToString());
    }
}
