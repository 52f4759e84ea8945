/*
 * Exposes the column-wise value lists of a FieldValuesQueryBuilder as a forward-only IDataReader.
 * The constructor takes one (name, list) pair per field, and each list holds that field's values
 * for every row. Read moves a shared row cursor. GetValue reads the cursor's row from the chosen
 * field's list. Only FieldCount, GetOrdinal, GetValue, Read, the closed state and the schema call
 * do real work; the typed getters throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace SelroLia.DOCs.Database.ChangingData
{
	internal sealed class BulkDataReader : IDataReader
    {
        /// <summary>
        /// One entry per field, in the order the query's Values were enumerated; an ordinal is an
        /// index into this array.
        /// </summary>
        private readonly (string FieldName, List<object> Values)[] _data;
		/// <summary>
		/// Starts before the first row, so Read must be called before any GetValue; at -1 the list
		/// index throws.
		/// </summary>
		private int _currentRow = -1;

		public BulkDataReader(FieldValuesQueryBuilder query)
        {
			if (query == null)
				throw new ArgumentNullException(nameof(query));

			_data = new (string, List<object>)[query.Values.Count];
			var i = 0;

			foreach (var keyValuePair in query.Values)
            {
				// Keeps only the bare field name, so GetOrdinal must be asked with that form and
				// not a qualified one.
				var fieldName = MsSqlExtensions.GetFieldNameOnly(keyValuePair.Key);

				_data[i++] = (fieldName, (List<object>)keyValuePair.Value);
			}

			// Должно быть одинаковым для всех полей (которые соответствуют строкам)
			RowCount = _data[0].Values.Count;
		}

		public int RowCount { get; }

		public object this[int i] => throw new NotSupportedException();

		public object this[string name] => throw new NotSupportedException();

		public int Depth => 1;

		/// <summary>
		/// Becomes true once Read has moved past the last row; with RowCount 2, the third Read
		/// leaves the cursor at 2 and returns false.
		/// </summary>
		public bool IsClosed => (_currentRow == RowCount);

		public int RecordsAffected => -1;

		public int FieldCount => _data.Length;

		public void Close()
		{
			Dispose();
		}

		public void Dispose()
		{
			// Nothing is held beyond managed lists, so disposing only suppresses finalization.
			GC.SuppressFinalize(this);
		}

		public bool GetBoolean(int i) => throw new NotSupportedException();

		public byte GetByte(int i) => throw new NotSupportedException();

		public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length) => throw new NotSupportedException();

		public char GetChar(int i) => throw new NotSupportedException();

		public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length) => throw new NotSupportedException();

		public IDataReader GetData(int i) => throw new NotSupportedException();

		public string GetDataTypeName(int i) => throw new NotSupportedException();

		public DateTime GetDateTime(int i) => throw new NotSupportedException();

		public decimal GetDecimal(int i) => throw new NotSupportedException();

		public double GetDouble(int i) => throw new NotSupportedException();

		public Type GetFieldType(int i) => throw new NotSupportedException();

		public float GetFloat(int i) => throw new NotSupportedException();

		public Guid GetGuid(int i) => throw new NotSupportedException();

		public short GetInt16(int i) => throw new NotSupportedException();

		public int GetInt32(int i) => throw new NotSupportedException();

		public long GetInt64(int i) => throw new NotSupportedException();

		public string GetName(int i) => throw new NotSupportedException();

		/// <summary>
		/// Matching is exact and case-sensitive; an unknown name yields -1 instead of throwing.
		/// </summary>
		public int GetOrdinal(string name)
		{
			for (var i = 0; i < _data.Length; ++i)
			{
				if (_data[i].FieldName == name)
					return i;
			}
			return -1;
		}

		public DataTable GetSchemaTable() => null;

		public string GetString(int i) => throw new NotSupportedException();

		/// <summary>
		/// EscapedValue wrappers are unwrapped to their SourceValue, and null becomes DBNull.Value.
		/// </summary>
		public object GetValue(int i)
		{
			var result = _data[i].Values[_currentRow];

			if (result is EscapedValue ev)
				result = ev.SourceValue;

			return result ?? DBNull.Value;
		}

		public int GetValues(object[] values) => throw new NotSupportedException();

		public bool IsDBNull(int i) => throw new NotSupportedException();

		public bool NextResult()
		{
			return false;
		}

		public bool Read()
		{
			return (++_currentRow < RowCount);
		}
	}
}
