/*
 * Turns .NET values into PostgreSQL literal text. Strings and byte arrays become NULL when null.
 * Date and time values are formatted with the invariant culture and given an explicit cast, and
 * EscapeNullWithType writes NULLs that carry a type.
 */
using System;
using System.Globalization;

using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Providers.PostgreSql
{
	/// <summary>
	/// Литералы PostgreSQL: логические true/false, строки в одинарных кавычках (без префикса N),
	/// даты и время с приведением типа, GUID как uuid, двоичные данные как bytea.
	/// </summary>
	internal sealed class PostgreSqlValueEscapeConverter : ValueEscapeConverter
	{
		public PostgreSqlValueEscapeConverter(Database database) : base(database)
		{
		}

		public override string Escape(bool value) => value ? "true" : "false";

		/// <summary>
		/// Doubling each single quote is the only escaping, so O'Neil becomes 'O''Neil'.
		/// </summary>
		public override string Escape(string value) => value == null ? "NULL" : "'" + value.Replace("'", "''") + "'";

		public override string Escape(DateTime value)
		{
			// Only Utc values are shifted to the machine's local zone; Local and Unspecified
			// values are written as they are. For example, 12:00 Utc in a UTC+3 zone is written as
			// 15:00.
			if (value.Kind == DateTimeKind.Utc)
				value = value.ToLocalTime();
			return "'" + value.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "'::timestamp";
		}

		public override string EscapeDate(DateTime value)
		{
			if (value.Kind == DateTimeKind.Utc)
				value = value.ToLocalTime();
			return "'" + value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "'::date";
		}

		public override string EscapeTime(DateTime value)
		{
			if (value.Kind == DateTimeKind.Utc)
				value = value.ToLocalTime();
			return "'" + value.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture) + "'::time";
		}

		/// <summary>
		/// The invariant "c" format gives [-][d.]hh:mm:ss[.fffffff], so 1 day 2 hours 30 minutes
		/// becomes '1.02:30:00'::interval.
		/// </summary>
		public override string Escape(TimeSpan value) => "'" + value.ToString("c", CultureInfo.InvariantCulture) + "'::interval";

		public override string Escape(Guid value) => "'" + value.ToString() + "'::uuid";

		/// <summary>
		/// BitConverter gives uppercase hex pairs joined by hyphens, and removing the hyphens
		/// yields bytea hex input. So {0x0A, 0xFF} becomes '\x0AFF'::bytea, and an empty array
		/// becomes '\x'::bytea.
		/// </summary>
		public override string Escape(byte[] value)
			=> value == null ? "NULL" : "'\\x" + BitConverter.ToString(value).Replace("-", "") + "'::bytea";

		public override string EscapeNullWithType(DataTypes type)
		{
			// Byte and Short both map to smallint, and any type not listed falls through to an
			// untyped NULL.
			switch (type)
			{
				case DataTypes.Bool: return "NULL::boolean";
				case DataTypes.Byte:
				case DataTypes.Short: return "NULL::smallint";
				case DataTypes.Int: return "NULL::integer";
				case DataTypes.Long: return "NULL::bigint";
				case DataTypes.Float: return "NULL::real";
				case DataTypes.Double: return "NULL::double precision";
				case DataTypes.Decimal: return "NULL::numeric";
				case DataTypes.String: return "NULL::text";
				case DataTypes.Guid: return "NULL::uuid";
				case DataTypes.DateTime: return "NULL::timestamp";
				case DataTypes.Date: return "NULL::date";
				case DataTypes.Time: return "NULL::time";
				case DataTypes.TimeSpan: return "NULL::interval";
				case DataTypes.ByteArray: return "NULL::bytea";
				default: return "NULL";
			}
		}
	}
}
