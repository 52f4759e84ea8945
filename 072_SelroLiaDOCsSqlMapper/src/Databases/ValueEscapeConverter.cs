/*
 * Turns CLR values into SQL literal text, with one Escape overload per supported type. The
 * object-and-type entry point first parses string input into the target type, then unboxes it and
 * routes it to the typed overload. Subclasses supply the formats for DateTime, TimeSpan, Guid and
 * byte arrays. Integers from 0 to 2047 reuse a shared table of precomputed strings, and other
 * numbers use invariant formatting, so the decimal separator is a dot.
 */
using System;
using System.Globalization;
using System.Linq;

using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.SqlMapper.Databases
{
	public abstract class ValueEscapeConverter
	{
		protected const int MaxCachedIntValues = 2048;

		protected static readonly NumberFormatInfo InvariantNumberFormat = NumberFormatInfo.InvariantInfo;

		/// <summary>
		/// The table is built once and shared by every subclass. Index i holds the invariant text
		/// of i, so IntToStringCache[42] is "42".
		/// </summary>
		protected static readonly string[] IntToStringCache = Enumerable.Range(0, MaxCachedIntValues).Select(i => i.ToString(InvariantNumberFormat)).ToArray();

		public Database Database { get; }

		protected ValueEscapeConverter(Database database)
		{
			// Because null is rejected here, Database is never null afterwards.
			Database = database ?? throw new ArgumentNullException(nameof(database));
		}

		#region Числа

		public virtual string Escape(bool value) => value ? "'1'" : "'0'";

		/// <summary>
		/// A byte is at most 255, which is always inside the cache, so no range check is needed.
		/// </summary>
		public virtual string Escape(byte value) => IntToStringCache[value];

		public virtual string Escape(short value)
		{
			// Outside 0..2047 the value is formatted directly, since positive shorts up to 32767 exceed the cache size.
			if (value < 0 || value >= MaxCachedIntValues)
				return value.ToString(InvariantNumberFormat);

			return IntToStringCache[value];
		}

		public virtual string Escape(int value)
		{
			// For example, 42 returns the cached "42", while 5000 and -1 fall outside 0..2047 and
			// are formatted directly.
			if (value < 0 || value >= MaxCachedIntValues)
			{
				return value.ToString(InvariantNumberFormat);
			}

			return IntToStringCache[value];
		}

		public virtual string Escape(long value)
		{
			if (value < 0 || value >= MaxCachedIntValues)
			{
				return value.ToString(InvariantNumberFormat);
			}

			return IntToStringCache[value];
		}

		public virtual string Escape(float value) => value.ToString(InvariantNumberFormat);
		public virtual string Escape(double value) => value.ToString(InvariantNumberFormat);

		public virtual string Escape(decimal value) => value.ToString(InvariantNumberFormat);

		#endregion

		#region Строки

		/// <summary>
		/// Null becomes the bare keyword NULL; any other text passes through PrepareString and is
		/// wrapped as an N-prefixed literal.
		/// </summary>
		public virtual string Escape(string value) => value == null ? "NULL" : "N'" + StringsDatabaseHelper.PrepareString(value) + "'";

		#endregion

		#region Дата/время

		/// <summary>
		/// Date and time default to the full DateTime format unless a subclass overrides them.
		/// </summary>
		public virtual string EscapeDate(DateTime value) => Escape(value);
		public virtual string EscapeTime(DateTime value) => Escape(value);

		#endregion

		public virtual string EscapeNullWithType(DataTypes type) => "NULL";

		public string Escape(object value, DataTypes type)
		{
			var valueString = value as string;
			// Only string input is parsed, and only when the type is not String. Any other value
			// must already be boxed as the exact type cast below, so a boxed int with
			// DataTypes.Long throws InvalidCastException.
			var converted = valueString != null && type != DataTypes.String ?
				ConvertToType(valueString, type) :
				value;

			switch (type)
			{
				case DataTypes.Bool: return Escape((bool)converted);
				case DataTypes.Byte: return Escape((byte)converted);
				case DataTypes.Short: return Escape((short)converted);
				case DataTypes.Int: return Escape((int)converted);
				case DataTypes.Long: return Escape((long)converted);
				case DataTypes.Float: return Escape((float)converted);
				case DataTypes.Double: return Escape((double)converted);
				case DataTypes.Decimal: return Escape((decimal)converted);
				case DataTypes.String: return Escape((string)converted);
				case DataTypes.Guid: return Escape((Guid)converted);
				case DataTypes.DateTime: return Escape((DateTime)converted);
				case DataTypes.Date: return EscapeDate((DateTime)converted);
				case DataTypes.Time: return EscapeTime((DateTime)converted);
				case DataTypes.TimeSpan: return Escape((TimeSpan)converted);
				case DataTypes.ByteArray: return Escape((byte[])converted);
				// For an unlisted type, a null value yields null, not "NULL".
				default: return converted?.ToString();
			}
		}

		/// <summary>
		/// These parsers take no format provider, so they read text by the current culture, and bad
		/// input throws.
		/// </summary>
		private static object ConvertToType(string value, DataTypes type)
		{
			// Для бинарных данных отдельно, SqlServer сам не поддерживает корректную конвертацию
			switch (type)
			{
				case DataTypes.Bool: return bool.Parse(value);
				case DataTypes.Byte: return byte.Parse(value);
				case DataTypes.Short: return short.Parse(value);
				case DataTypes.Int: return int.Parse(value);
				case DataTypes.Long: return long.Parse(value);
				case DataTypes.Float: return float.Parse(value);
				case DataTypes.Double: return double.Parse(value);
				case DataTypes.Decimal: return decimal.Parse(value);
				case DataTypes.Guid: return Guid.Parse(value);
				case DataTypes.TimeSpan: return TimeSpan.Parse(value);
				case DataTypes.ByteArray: return Convert.FromBase64String(value);

				case DataTypes.DateTime:
				case DataTypes.Date:
				// All three date kinds parse to DateTime, and the split into date and time happens
				// later, in EscapeDate and EscapeTime.
				case DataTypes.Time: return DateTime.Parse(value);

				default: return value;
			}
		}

		public abstract string Escape(DateTime value);
		public abstract string Escape(TimeSpan value);
		public abstract string Escape(Guid value);
		public abstract string Escape(byte[] value);
	}
}
