/*
 * Wraps another DbDataReader so that a field read which throws is recorded and replaced by a
 * fallback, instead of ending the read. Read advances a row counter and NextResult resets it, so
 * each error carries the zero-based row index within its own result set. Every value getter goes
 * through Safe. The metadata calls (GetName, GetOrdinal, GetFieldType, GetDataTypeName) pass
 * straight to the inner reader and can still throw. The wrapper owns the inner reader and disposes
 * it along with itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Internal
{
	/// <summary>
	/// Wraps a provider reader when row errors are read (SqlContext.ReadRowErrors): a value that
	/// fails to read does not stop the read, it is recorded in <see cref="Errors"/> with its row
	/// index and column name, and the field reads as null (DBNull or the type's default).
	/// </summary>
	internal sealed class ErrorDataReader : DbDataReader
	{
		private readonly DbDataReader _reader;
		/// <summary>
		/// -1 means before the first row; the first successful Read makes it 0.
		/// </summary>
		private int _rowIndex = -1;

		public ErrorDataReader(DbDataReader reader)
		{
			_reader = reader ?? throw new ArgumentNullException(nameof(reader));
		}

		public List<ReadRowError> Errors { get; } = new List<ReadRowError>();

		public override int Depth => _reader.Depth;
		public override int FieldCount => _reader.FieldCount;
		public override bool HasRows => _reader.HasRows;
		public override bool IsClosed => _reader.IsClosed;
		public override int RecordsAffected => _reader.RecordsAffected;
		public override object this[int ordinal] => GetValue(ordinal);
		/// <summary>
		/// The name is looked up outside Safe, so an unknown column name throws from the inner
		/// GetOrdinal and is not recorded.
		/// </summary>
		public override object this[string name] => GetValue(_reader.GetOrdinal(name));

		public override bool Read()
		{
			// The index moves only when a row was actually read, so after the last row it still
			// points at that row.
			if (!_reader.Read())
				return false;
			_rowIndex++;
			return true;
		}

		public override bool NextResult()
		{
			// Reset before moving on, so the first row of the next set is 0 again; errors in row 2
			// of the first set and row 0 of the second set keep these numbers.
			_rowIndex = -1;
			return _reader.NextResult();
		}

		public override void Close() => _reader.Close();

		protected override void Dispose(bool disposing)
		{
			// The inner reader is disposed only on an explicit Dispose, not from a finalizer.
			if (disposing)
				_reader.Dispose();
			base.Dispose(disposing);
		}

		public override IEnumerator GetEnumerator() => new DbEnumerator(this);

		/// <summary>
		/// Every value getter passes through here. On failure it records the row index, the column
		/// name and the exception, then returns the fallback given by the caller.
		/// </summary>
		private T Safe<T>(int ordinal, Func<int, T> read, T fallback)
		{
			try
			{
				return read(ordinal);
			}
			catch (Exception e) when (!(e is IndexOutOfRangeException))
			{
				// For example, a GetInt32 that fails on row 3 in column "Qty" records (3, "Qty",
				// exception) and returns 0.
				Errors.Add(new ReadRowError(_rowIndex, _reader.GetName(ordinal), e));
				return fallback;
			}
		}

		public override bool GetBoolean(int ordinal) => Safe(ordinal, _reader.GetBoolean, default);
		public override byte GetByte(int ordinal) => Safe(ordinal, _reader.GetByte, default);
		public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => Safe(ordinal, o => _reader.GetBytes(o, dataOffset, buffer, bufferOffset, length), 0L);
		public override char GetChar(int ordinal) => Safe(ordinal, _reader.GetChar, default);
		public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => Safe(ordinal, o => _reader.GetChars(o, dataOffset, buffer, bufferOffset, length), 0L);
		public override string GetDataTypeName(int ordinal) => _reader.GetDataTypeName(ordinal);
		public override DateTime GetDateTime(int ordinal) => Safe(ordinal, _reader.GetDateTime, default);
		public override decimal GetDecimal(int ordinal) => Safe(ordinal, _reader.GetDecimal, default);
		public override double GetDouble(int ordinal) => Safe(ordinal, _reader.GetDouble, default);
		public override Type GetFieldType(int ordinal) => _reader.GetFieldType(ordinal);
		public override float GetFloat(int ordinal) => Safe(ordinal, _reader.GetFloat, default);
		public override Guid GetGuid(int ordinal) => Safe(ordinal, _reader.GetGuid, default);
		public override short GetInt16(int ordinal) => Safe(ordinal, _reader.GetInt16, default);
		public override int GetInt32(int ordinal) => Safe(ordinal, _reader.GetInt32, default);
		public override long GetInt64(int ordinal) => Safe(ordinal, _reader.GetInt64, default);
		public override string GetName(int ordinal) => _reader.GetName(ordinal);
		public override int GetOrdinal(string name) => _reader.GetOrdinal(name);
		public override string GetString(int ordinal) => Safe(ordinal, _reader.GetString, null);
		public override object GetValue(int ordinal) => Safe(ordinal, _reader.GetValue, DBNull.Value);
		/// <summary>
		/// The fallback true makes a field whose null check fails read as null, in line with
		/// GetValue's DBNull fallback.
		/// </summary>
		public override bool IsDBNull(int ordinal) => Safe(ordinal, _reader.IsDBNull, true);
		public override T GetFieldValue<T>(int ordinal) => Safe(ordinal, _reader.GetFieldValue<T>, default);

		public override int GetValues(object[] values)
		{
			// Min lets a shorter array take only the leading fields and leaves any extra slots of
			// a longer array untouched. Each value goes through GetValue, so a failing field
			// becomes DBNull and is recorded.
			int count = Math.Min(values.Length, _reader.FieldCount);
			for (int i = 0; i < count; i++)
				values[i] = GetValue(i);
			return count;
		}
	}
}
