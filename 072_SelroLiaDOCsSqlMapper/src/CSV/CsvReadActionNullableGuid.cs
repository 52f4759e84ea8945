/*
 * Parses each CSV field of one column as a nullable Guid and writes it by row, with an empty field
 * stored as null. Guid.Parse takes the standard textual forms, such as 32 hex digits with or
 * without hyphens or braces. It throws FormatException for any other text.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.CSV
{
    internal sealed class CsvReadActionNullableGuid : CsvReadAction
    {
        /// <summary>
        /// Holds the parsed values by row; only the constructor that takes a capacity creates it.
        /// </summary>
        private readonly NullableGuidDynamicDataColumn _dataColumn;

        public CsvReadActionNullableGuid(string fieldName, List<ReadRowError> errors) : base(fieldName, errors)
        {
        }

        public CsvReadActionNullableGuid(string fieldName, List<ReadRowError> errors, int capacity) : base(fieldName,
            errors)
        {
            _dataColumn = new NullableGuidDynamicDataColumn(fieldName, capacity);
        }

        public override DynamicDataColumn DataColumn => _dataColumn;

        protected override T Read<T>(ReadOnlySpan<char> value) => value.Length == 0 ? default : (T) (object) Guid.Parse(value.ToString());

        /// <summary>
        /// An empty field stores null instead of Guid.Empty, so a missing id stays apart from an
        /// all-zero one.
        /// </summary>
        protected override void SetValue(int row, ReadOnlySpan<char> value) => _dataColumn.SetValue(row, value.Length == 0 ? default(Guid?) : Guid.Parse(value.ToString()));
    }
}
