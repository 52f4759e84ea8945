using System;

namespace SelroLia.DOCs.Database
{
    public static class DateTimeCorrectExtensions
    {
        /// <summary>
        /// Brings a date into the range every supported server stores (1753-01-01 up to
        /// 9999-12-31 23:59:59.997), so DateTime.MinValue and similar out-of-range values can be
        /// written.
        /// </summary>
        public static DateTime Correct(this DateTime value)
        {
            if (value < DatabaseValuesManager.DefaultMinDateTime)
                return DatabaseValuesManager.DefaultMinDateTime;

            if (value > PostgreSqlExtensions.MaxDateTimeValue)
                return PostgreSqlExtensions.MaxDateTimeValue;

            return value;
        }
    }
}
