/*
 * Adapts an `OracleDataReader` to `DbDataReader`, forwarding most members unchanged and converting
 * a few values. Booleans and bytes are read from Oracle decimals. GUIDs are parsed from their
 * stored text. Strings pass through `OracleValuesManager.FromEmptyString`, and `GetString` turns a
 * database null into an empty string. `GetValue` and `GetValues` apply the same string handling,
 * while both indexers return the provider's raw values.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;

using Oracle.ManagedDataAccess.Client;

using SelroLia.DOCs.Database.Oracle;

namespace SelroLia.DOCs.Database
{
	internal sealed class DocsOracleDataReader : DbDataReader
	{
		private readonly OracleDataReader _reader;

		public DocsOracleDataReader(OracleDataReader reader)
		{
			_reader = reader;
		}

		public override void Close()
		{
			_reader.Close();
		}

		public override int Depth
		{
			get { return _reader.Depth; }
		}

		public override int FieldCount
		{
			get { return _reader.FieldCount; }
		}

		public override Boolean GetBoolean(Int32 ordinal)
		{
			// Only values above zero count as `true`: 1 gives `true`, while 0 and -1 give `false`.
			return _reader.GetDecimal(ordinal) > 0;
		}

		public override Byte GetByte(Int32 ordinal)
		{
			// The explicit decimal-to-byte cast drops any fraction and throws `OverflowException`
			// outside 0 to 255; for example, 255 works and 256 throws.
			return (Byte) _reader.GetDecimal(ordinal);
		}

		public override Int64 GetBytes(Int32 ordinal, Int64 dataOffset, Byte[] buffer, Int32 bufferOffset, Int32 length)
		{
			return _reader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
		}

		public override Char GetChar(Int32 ordinal)
		{
			return _reader.GetChar(ordinal);
		}

		public override Int64 GetChars(Int32 ordinal, Int64 dataOffset, Char[] buffer, Int32 bufferOffset, Int32 length)
		{
			return _reader.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
		}

		public override String GetDataTypeName(Int32 ordinal)
		{
			return _reader.GetDataTypeName(ordinal);
		}

		public override DateTime GetDateTime(Int32 ordinal)
		{
			return _reader.GetDateTime(ordinal);
		}

		public override Decimal GetDecimal(Int32 ordinal)
		{
			return _reader.GetDecimal(ordinal);
		}

		public override Double GetDouble(Int32 ordinal)
		{
			return _reader.GetDouble(ordinal);
		}

		public override IEnumerator GetEnumerator()
		{
			return _reader.GetEnumerator();
		}

		public override Type GetFieldType(Int32 ordinal)
		{
			return _reader.GetFieldType(ordinal);
		}

		public override Single GetFloat(Int32 ordinal)
		{
			return _reader.GetFloat(ordinal);
		}

		public override Guid GetGuid(Int32 ordinal)
		{
			// The column is read as text; text that is not a GUID makes the `Guid` constructor
			// throw `FormatException`.
			return new Guid(_reader.GetString(ordinal));
		}

		public override Int16 GetInt16(Int32 ordinal)
		{
			return _reader.GetInt16(ordinal);
		}

		public override Int32 GetInt32(Int32 ordinal)
		{
			return _reader.GetInt32(ordinal);
		}

		public override Int64 GetInt64(Int32 ordinal)
		{
			return _reader.GetInt64(ordinal);
		}

		public override String GetName(Int32 ordinal)
		{
			return _reader.GetName(ordinal);
		}

		public override Int32 GetOrdinal(String name)
		{
			return _reader.GetOrdinal(name);
		}

		public override DataTable GetSchemaTable()
		{
			return _reader.GetSchemaTable();
		}

		public override String GetString(Int32 ordinal)
		{
			// A null column gives an empty string instead of throwing.
			if (_reader.IsDBNull(ordinal))
				return string.Empty;

			return OracleValuesManager.FromEmptyString(_reader.GetString(ordinal));
		}

		public override Object GetValue(Int32 ordinal)
		{
			// String columns route through `GetString`, so nulls in them come back as an empty
			// string rather than `DBNull`.
			if (_reader.GetFieldType(ordinal) == typeof(String))
				return GetString(ordinal);

			return _reader.GetValue(ordinal);
		}

		public override Int32 GetValues(Object[] values)
		{
			// After the provider fills the array, only the string entries are post-processed;
			// `DBNull` and other values are left as they are.
			Int32 count = _reader.GetValues(values);

			for (Int32 i = 0; i < count; i++)
			{
				String s = values[i] as String;
				if (s != null)
					values[i] = OracleValuesManager.FromEmptyString(s);
			}

			return count;
		}

		public override Boolean HasRows
		{
			get { return _reader.HasRows; }
		}

		public override Boolean IsClosed
		{
			get { return _reader.IsClosed; }
		}

		public override Boolean IsDBNull(Int32 ordinal)
		{
			return _reader.IsDBNull(ordinal);
		}

		public override Boolean NextResult()
		{
			return _reader.NextResult();
		}

		public override Boolean Read()
		{
			return _reader.Read();
		}

		public override Int32 RecordsAffected
		{
			get { return _reader.RecordsAffected; }
		}

		/// <summary>
		/// Unlike `GetValue`, both indexers return the provider's value without the string
		/// conversion.
		/// </summary>
		public override Object this[String name]
		{
			get { return _reader[name]; }
		}

		public override Object this[Int32 ordinal]
		{
			get { return _reader[ordinal]; }
		}
	}
}
