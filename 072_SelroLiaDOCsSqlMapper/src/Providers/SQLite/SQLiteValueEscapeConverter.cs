/*
 * Turns .NET values into SQLite literal text. Booleans become 1 and 0, strings get doubled single
 * quotes, and dates and times become quoted invariant-culture text. TimeSpan becomes a bare tick
 * count and byte arrays become X'..' blobs.
 */
using System;
using System.Globalization;

using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Providers.SQLite
{
	/// <summary>
	/// Литералы SQLite: логические 1/0, строки в одинарных кавычках, даты и время как текст ISO 8601
	/// (так их пишет и читает System.Data.SQLite), GUID как текст, двоичные данные как X'..'.
	/// </summary>
	internal sealed class SQLiteValueEscapeConverter : ValueEscapeConverter
	{
		public SQLiteValueEscapeConverter(Database database) : base(database)
		{
		}

		public override string Escape(bool value) => value ? "1" : "0";

		public override string Escape(string value) => value == null ? "NULL" : "'" + value.Replace("'", "''") + "'";

		public override string Escape(DateTime value)
		{
			// Utc values are first converted to local time; other kinds are written unchanged.
			if (value.Kind == DateTimeKind.Utc)
				value = value.ToLocalTime();
			// FFFFFFF drops trailing zero digits of the fraction, so a time of 12:30:45.5 is
			// written as 12:30:45.5 rather than 12:30:45.5000000.
			return "'" + value.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture) + "'";
		}

		public override string EscapeDate(DateTime value)
		{
			if (value.Kind == DateTimeKind.Utc)
				value = value.ToLocalTime();
			return "'" + value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "'";
		}

		public override string EscapeTime(DateTime value)
		{
			if (value.Kind == DateTimeKind.Utc)
				value = value.ToLocalTime();
			return "'" + value.ToString("HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture) + "'";
		}

		/// <summary>
		/// One tick is 100 ns, so one second is written as the unquoted integer 10000000.
		/// </summary>
		public override string Escape(TimeSpan value) => value.Ticks.ToString(CultureInfo.InvariantCulture);

		public override string Escape(Guid value) => "'" + value.ToString() + "'";

		/// <summary>
		/// {0x0A, 0xFF} becomes X'0AFF', and a null array gives NULL.
		/// </summary>
		public override string Escape(byte[] value)
			=> value == null ? "NULL" : "X'" + BitConverter.ToString(value).Replace("-", "") + "'";
	}
}
