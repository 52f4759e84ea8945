/*
 * Turns untyped values (plain objects or DataRow cells) into typed ones through one converter,
 * Convert<T>(value, defaultValue). Every typed getter calls it, and the DataRow overloads first go
 * through Cell, which maps a null row, an index out of range or a missing column to null. A bad
 * cell address therefore yields the caller's default rather than an exception, just as a DBNull or
 * unconvertible value does.
 */
using System;
using System.Data;
using System.Globalization;

namespace SelroLia.DOCs.Common
{
    /// <summary>
    /// Reads typed values out of untyped ones (database results, DataRow cells, settings):
    /// null and DBNull give the default passed in, a value of the right type is returned as it
    /// is, other values are converted in the invariant culture, and a value that cannot be
    /// converted gives the default too.
    /// </summary>
    public static partial class ValuesHelper
    {
        /// <summary>
        /// Checks run in order: missing value, exact type, then the special targets Guid, enum,
        /// numeric-string bool and string, and finally Convert.ChangeType.
        /// </summary>
        public static T Convert<T>( this object value, T defaultValue )
        {
            if ( value == null || value is DBNull )
                return defaultValue;
            // A boxed int also matches when T is int?, so nullable targets skip conversion for
            // values already of the underlying type.
            if ( value is T typed )
                return typed;

            try
            {
                // For a nullable T the conversion targets the underlying type; the boxed result
                // still casts back to T.
                Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                if ( target == typeof(Guid) )
                    return (T)(object)ToGuid(value);
                if ( target.IsEnum )
                    return (T)(value is string name ? Enum.Parse(target, name, true) : Enum.ToObject(target, value));
                // Lets numeric text act as a flag: "0" gives false and "1" or "2" give true; other
                // text such as "true" falls through to ChangeType.
                if ( target == typeof(bool) && value is string text && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number) )
                    return (T)(object)(number != 0);
                if ( target == typeof(string) )
                    return (T)(object)(value is IFormattable formattable ? formattable.ToString(null, CultureInfo.InvariantCulture) : value.ToString());

                // For example "42" to int gives 42, while "4.2" to int throws FormatException and
                // a long of 300 to byte throws OverflowException; both give the default.
                return (T)System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            }
            catch ( Exception e ) when ( e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException )
            {
                return defaultValue;
            }
        }

        private static Guid ToGuid( object value )
        {
            switch ( value )
            {
                case byte[] bytes:
                    return new Guid(bytes);
                case string text:
                    return Guid.Parse(text);
                default:
                    throw new InvalidCastException();
            }
        }

        /// <summary>
        /// Without the range check, row[index] would throw for a bad index; returning null makes
        /// the getter return its default instead.
        /// </summary>
        private static object Cell( DataRow row, int index ) => row == null || index < 0 || index >= row.Table.Columns.Count ? null : row[index];

        /// <summary>
        /// A column name missing from the table gives null, and so the default.
        /// </summary>
        private static object Cell( DataRow row, string column ) => row == null || !row.Table.Columns.Contains(column) ? null : row[column];

        public static string GetStringValue( this object value, string defaultValue = null ) => Convert(value, defaultValue);
        public static string GetStringValue( this DataRow row, int index, string defaultValue = null ) => Convert(Cell(row, index), defaultValue);
        public static string GetStringValue( this DataRow row, string column, string defaultValue = null ) => Convert(Cell(row, column), defaultValue);

        public static int GetInt32Value( this object value, int defaultValue = 0 ) => Convert(value, defaultValue);
        public static int GetInt32Value( this DataRow row, int index, int defaultValue = 0 ) => Convert(Cell(row, index), defaultValue);
        public static int GetInt32Value( this DataRow row, string column, int defaultValue = 0 ) => Convert(Cell(row, column), defaultValue);

        public static long GetInt64Value( this object value, long defaultValue = 0 ) => Convert(value, defaultValue);
        public static long GetInt64Value( this DataRow row, int index, long defaultValue = 0 ) => Convert(Cell(row, index), defaultValue);
        public static long GetInt64Value( this DataRow row, string column, long defaultValue = 0 ) => Convert(Cell(row, column), defaultValue);

        public static bool GetBooleanValue( this object value, bool defaultValue = false ) => Convert(value, defaultValue);
        public static bool GetBooleanValue( this DataRow row, int index, bool defaultValue = false ) => Convert(Cell(row, index), defaultValue);
        public static bool GetBooleanValue( this DataRow row, string column, bool defaultValue = false ) => Convert(Cell(row, column), defaultValue);

        public static Guid GetGuidValue( this object value, Guid defaultValue = default ) => Convert(value, defaultValue);
        public static Guid GetGuidValue( this DataRow row, int index, Guid defaultValue = default ) => Convert(Cell(row, index), defaultValue);

        public static DateTime GetDateTimeValue( object value, DateTime defaultValue = default ) => Convert(value, defaultValue);
        public static DateTime GetDateTimeValue( this DataRow row, int index, DateTime defaultValue = default ) => Convert(Cell(row, index), defaultValue);

        public static double GetDoubleValue( object value, double defaultValue = 0 ) => Convert(value, defaultValue);
        public static double GetDoubleValue( this DataRow row, int index, double defaultValue = 0 ) => Convert(Cell(row, index), defaultValue);

        public static decimal GetDecimalValue( object value, decimal defaultValue = 0 ) => Convert(value, defaultValue);

        public static float GetSingleValue( object value, float defaultValue = 0 ) => Convert(value, defaultValue);
    }
}
