/*
 * Passes each IQueryResultRecord call straight to the wrapped IDataRecord, keeping no copy of its
 * values. The named getters first resolve the column with GetOrdinal on every call.
 */
using System;
using System.Data;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core
{
    /// <summary>
    /// Реализация <see cref="IQueryResultRecord"/> для <see cref="IDataRecord"/>.
    /// </summary>
    internal sealed class QueryResultRecord : IQueryResultRecord
    {
        /// <summary>
        /// Создает для <see cref="IDataRecord"/>.
        /// </summary>
        /// <param name="dataRecord">Базовая запись.</param>
        public QueryResultRecord(IDataRecord dataRecord)
        {
            _dataRecord = dataRecord;
        }

        public object this[int i] => _dataRecord[i];

        public object this[string name] => _dataRecord[name];

        public int FieldCount => _dataRecord.FieldCount;

        public string GetName(int i) => _dataRecord.GetName(i);

        public object GetValue(int i) => _dataRecord.GetValue(i);

        /// <summary>
        /// String and Int64 use the record's typed getters directly, while Int32 and Boolean read
        /// the raw value and pass it to ValuesHelper.Convert with a default.
        /// </summary>
        public string GetString(string name) => _dataRecord.GetString(_dataRecord.GetOrdinal(name));

        public int GetInt32(string name) => ValuesHelper.Convert(_dataRecord.GetValue(_dataRecord.GetOrdinal(name)), 0);

        public long GetInt64(string name) => _dataRecord.GetInt64(_dataRecord.GetOrdinal(name));

        public bool GetBoolean(string name) => ValuesHelper.Convert(_dataRecord.GetValue(_dataRecord.GetOrdinal(name)), false);

        private readonly IDataRecord _dataRecord;
    }
}
