/*
 * Stands in for a provider reader when there is no result. It reports zero fields, no rows and a
 * closed state, so reading loops end at once. Every column accessor throws
 * IndexOutOfRangeException naming the requested ordinal or name, because no column exists. The
 * bulk accessors GetValues and GetEnumerator return nothing instead of throwing.
 */
using System;
using System.Collections;
using System.Data.Common;

namespace SelroLia.DOCs.SqlMapper.Internal
{
	/// <summary>
	/// A closed reader with no columns and no rows, returned for an empty command text.
	/// </summary>
	internal sealed class EmptyDataReader : DbDataReader
	{
		/// <summary>
		/// A single shared instance is enough because the reader has no state that any call
		/// changes.
		/// </summary>
		public static readonly EmptyDataReader Instance = new EmptyDataReader();

		/// <summary>
		/// The private constructor keeps Instance as the only object of this type.
		/// </summary>
		private EmptyDataReader()
		{
		}

		public override int Depth => 0;
		public override int FieldCount => 0;
		public override bool HasRows => false;
		public override bool IsClosed => true;
		/// <summary>
		/// -1 is the ADO.NET value meaning no rows were changed by a data-changing statement, as
		/// distinct from 0.
		/// </summary>
		public override int RecordsAffected => -1;
		/// <summary>
		/// This is the same exception type a real reader throws for a bad ordinal, and
		/// ErrorDataReader.Safe lets this type through, so a column access on an empty result still
		/// fails when wrapped.
		/// </summary>
		public override object this[int ordinal] => throw new IndexOutOfRangeException(ordinal.ToString());
		public override object this[string name] => throw new IndexOutOfRangeException(name);

		/// <summary>
		/// Returns false on the first call, so loops such as ScalarReadAction's while
		/// (reader.Read()) add nothing.
		/// </summary>
		public override bool Read() => false;
		/// <summary>
		/// Returns false, so code that reads multiple result sets stops after the empty first one.
		/// </summary>
		public override bool NextResult() => false;
		public override IEnumerator GetEnumerator() => new object[0].GetEnumerator();

		public override bool GetBoolean(int ordinal) => throw new IndexOutOfRangeException(ordinal.ToString());
		public override byte GetByte(int ordinal) => throw new IndexOutOfRangeException(ordinal.ToString());
		public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => throw new IndexOutOfRangeException(ordinal.ToString());
		public override char GetChar(int ordinal) => throw new IndexOutOfRangeException(ordinal.ToString());
		public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => throw new IndexOutOfRangeException(ordinal.ToString());
		public override string GetDataTypeName(int ordinal) => throw new IndexOutOfRangeException(ordinal.ToString());
		public override DateTime GetDateTime(int ordinal) => throw new IndexOutOfRangeException(ordinal.ToString());
		public override decimal GetDecimal(int ordinal) => throw new IndexOutOfRangeException(ordinal.ToString());
		public override double GetDouble(int ordinal) => throw new IndexOutOfRangeException(ordinal.ToString());
		public override Type GetFieldType(int ordinal) => throw new IndexOutOfRangeException(ordinal.ToString());
		public override float GetFloat(int ordinal) => throw new IndexOutOfRangeException(ordinal.ToString());
		public override Guid GetGuid(int ordinal) => throw new IndexOutOfRangeException(ordinal.ToString());
		public override short GetInt16(int ordinal) => throw new IndexOutOfRangeException(ordinal.ToString());
		public override int GetInt32(int ordinal) => throw new IndexOutOfRangeException(ordinal.ToString());
		public override long GetInt64(int ordinal) => throw new IndexOutOfRangeException(ordinal.ToString());
		public override string GetName(int ordinal) => throw new IndexOutOfRangeException(ordinal.ToString());
		public override int GetOrdinal(string name) => throw new IndexOutOfRangeException(name);
		public override string GetString(int ordinal) => throw new IndexOutOfRangeException(ordinal.ToString());
		public override object GetValue(int ordinal) => throw new IndexOutOfRangeException(ordinal.ToString());
		/// <summary>
		/// Copies nothing and returns 0 whatever the array length, matching FieldCount 0; unlike
		/// the per-column getters, it does not throw.
		/// </summary>
		public override int GetValues(object[] values) => 0;
		public override bool IsDBNull(int ordinal) => throw new IndexOutOfRangeException(ordinal.ToString());
	}
}
