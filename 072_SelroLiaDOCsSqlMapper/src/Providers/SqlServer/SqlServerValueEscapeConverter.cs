/*
 * Turns .NET values into SQL Server literal text for the base converter, so they can be placed
 * directly in generated SQL. UTC date-times are shifted to local time before they are formatted.
 */
using System;

using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Providers.SqlServer
{
    internal sealed class SqlServerValueEscapeConverter : ValueEscapeConverter
    {
        /// <summary>
        /// These bounds match the SQL Server datetime range, where .997 is the last millisecond it
        /// can store.
        /// </summary>
        private static readonly DateTime _minDateTimeValue = new DateTime(1753, 1, 1, 0, 0, 0, 000);
        private static readonly DateTime _maxDateTimeValue = new DateTime(9999, 12, 31, 23, 59, 59, 997);

        public SqlServerValueEscapeConverter(Database database) : base(database)
        { }

        public override string Escape(DateTime value)
        {
            // Out-of-range values are clamped rather than rejected, so a year-1 value becomes
            // 1753-01-01 00:00:00.000.
            if (value < _minDateTimeValue)
            {
                value = _minDateTimeValue;
            }
            else if (value > _maxDateTimeValue)
            {
                value = _maxDateTimeValue;
            }

            // Style 121 reads the yyyy-MM-dd HH:mm:ss.fff text written here.
            return value.Kind == DateTimeKind.Utc ?
                string.Format("CONVERT(datetime2, '{0:yyyy-MM-dd HH:mm:ss.fff}', 121)", value.ToLocalTime()) :
                string.Format("CONVERT(datetime2, '{0:yyyy-MM-dd HH:mm:ss.fff}', 121)", value);
        }

        public override string EscapeDate(DateTime value)
        {
            return value.Kind == DateTimeKind.Utc ?
                string.Format("'{0:yyyy-MM-dd}'", value.ToLocalTime()) :
                string.Format("'{0:yyyy-MM-dd}'", value);
        }

        public override string EscapeTime(DateTime value)
        {
            return value.Kind == DateTimeKind.Utc ?
                string.Format("'{0:HH:mm:ss.fff}'", value.ToLocalTime()) :
                string.Format("'{0:HH:mm:ss.fff}'", value);
        }

        public override string Escape(TimeSpan value)
        {
            return string.Format("'{0}'", value);
        }

        public override string Escape(Guid value)
        {
            return string.Format("CAST('{0}' as uniqueidentifier)", value);
        }

        public override string Escape(byte[] value)
        {
            // Hex pairs are joined without dashes: {0x0A, 0xFF} gives "0A-FF" and then 0x0AFF. An
            // empty array yields 0x.
            return value == null ? "NULL" : "0x" + BitConverter.ToString(value).Replace("-", "");
        }
    }
}
