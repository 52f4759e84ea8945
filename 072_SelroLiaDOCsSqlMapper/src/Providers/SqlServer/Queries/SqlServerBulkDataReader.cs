/*
 * Presents a list of per-column value holders as a forward-only IDataReader, so a consumer that
 * pulls rows with Read and GetValue can stream them. The shared cursor _currentRow starts at -1,
 * Read moves it one row ahead, and GetValue asks the field at the given ordinal for its value at
 * that row. Data comes out only through GetValue, GetOrdinal and FieldCount. The typed getters,
 * both indexers, GetName, GetValues and IsDBNull throw NotSupportedException, so callers must read
 * values by ordinal through GetValue.
 */
using System;
using System.Collections.Generic;
using System.Data;

using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SqlServer.Queries
{
    internal sealed class SqlServerBulkDataReader : IDataReader
    {
        #region Private members

        /// <summary>
        /// One entry per column; a column's position here is the ordinal passed to GetValue, and
        /// FieldCount is the list's count.
        /// </summary>
        private readonly List<MultiValueField> _fields;
        /// <summary>
        /// Name-to-ordinal lookup used only by GetOrdinal; it is stored as given and not checked
        /// against _fields.
        /// </summary>
        private readonly Dictionary<string, int> _fieldOrdinalMap;
        /// <summary>
        /// Starts at -1 so that the first Read moves to row 0.
        /// </summary>
        private int _currentRow = -1;

        #endregion

        #region Ctor

        public SqlServerBulkDataReader(List<MultiValueField> fields, Dictionary<string, int> fieldOrdinalMap, int rowCount)
        {
            _fields = fields ?? throw new ArgumentNullException(nameof(fields));
            _fieldOrdinalMap = fieldOrdinalMap ?? throw new ArgumentNullException(nameof(fieldOrdinalMap));
            // Taken as given; Read and IsClosed compare the cursor against it, and it is not
            // checked against the fields' contents.
            RowCount = rowCount;
        }

        #endregion

        #region Public properties

        public int RowCount { get; }

        #endregion

        #region Indexators

        public object this[int i] => throw new NotSupportedException();

        public object this[string name] => throw new NotSupportedException();

        #endregion

        #region IDataReader

        public int Depth => 1;

        /// <summary>
        /// True when the cursor equals RowCount, which the first Read that returns false produces;
        /// for RowCount 2, Read gives rows 0 and 1, then moves to 2, returns false, and the reader
        /// reports closed.
        /// </summary>
        public bool IsClosed => _currentRow == RowCount;

        public int RecordsAffected => -1;

        public void Close()
        {
            Dispose();
        }

        /// <summary>
        /// No resources are held, so disposing only suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        public bool GetBoolean(int i)
        {
            throw new NotSupportedException();
        }

        public byte GetByte(int i)
        {
            throw new NotSupportedException();
        }

        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            throw new NotSupportedException();
        }

        public char GetChar(int i)
        {
            throw new NotSupportedException();
        }

        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
        {
            throw new NotSupportedException();
        }

        public IDataReader GetData(int i)
        {
            throw new NotSupportedException();
        }

        public string GetDataTypeName(int i)
        {
            throw new NotSupportedException();
        }

        public DateTime GetDateTime(int i)
        {
            throw new NotSupportedException();
        }

        public decimal GetDecimal(int i)
        {
            throw new NotSupportedException();
        }

        public double GetDouble(int i)
        {
            throw new NotSupportedException();
        }

        public Type GetFieldType(int i)
        {
            throw new NotSupportedException();
        }

        public float GetFloat(int i)
        {
            throw new NotSupportedException();
        }

        public Guid GetGuid(int i)
        {
            throw new NotSupportedException();
        }

        public short GetInt16(int i)
        {
            throw new NotSupportedException();
        }

        public int GetInt32(int i)
        {
            throw new NotSupportedException();
        }

        public long GetInt64(int i)
        {
            throw new NotSupportedException();
        }

        public string GetName(int i)
        {
            throw new NotSupportedException();
        }

        public int GetOrdinal(string name)
        {
            // Unknown names give -1 rather than throwing.
            return _fieldOrdinalMap.TryGetValue(name, out var result) ? result : -1;
        }

        public int FieldCount => _fields.Count;

        public DataTable GetSchemaTable()
        {
            // No schema information is provided.
            return null;
        }

        public string GetString(int i)
        {
            throw new NotSupportedException();
        }

        public object GetValue(int i)
        {
            var value = _fields[i].GetWrappedValue(_currentRow);
            // A null from the field becomes DBNull.Value, the ADO.NET marker for SQL NULL.
            return value ?? DBNull.Value;
        }

        public int GetValues(object[] values)
        {
            throw new NotSupportedException();
        }

        public bool IsDBNull(int i)
        {
            throw new NotSupportedException();
        }

        public bool NextResult()
        {
            // There is only one result set.
            return false;
        }

        public bool Read()
        {
            // Pre-increment moves first and then compares; with RowCount 0 the first call moves to
            // 0 and returns false.
            return ++_currentRow < RowCount;
        }

        #endregion
    }
}
