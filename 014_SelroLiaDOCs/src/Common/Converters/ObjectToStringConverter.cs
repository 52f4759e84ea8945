using System;
using System.Collections;
using System.Globalization;
using System.Text;

namespace SelroLia.DOCs.Common.Converters
{
    /// <summary>
    /// How ObjectToStringConverter writes collections.
    /// </summary>
    public sealed class ObjectToStringParameters
    {
        /// <summary>
        /// Write every element of a collection instead of the first MaxEnumerableElements.
        /// </summary>
        public static readonly ObjectToStringParameters ConvertAllEnumerableElements = new ObjectToStringParameters { MaxEnumerableElements = int.MaxValue };

        public int MaxEnumerableElements { get; private set; } = ObjectToStringConverter.DefaultMaxEnumerableElements;
    }

    /// <summary>
    /// Text of a value for logs and messages: null as "null", strings as they are, formattable
    /// values in the invariant culture, byte arrays by length, collections as "[a, b, c]" (long
    /// ones cut after the first elements with the total count).
    /// </summary>
    public static class ObjectToStringConverter
    {
        public const int DefaultMaxEnumerableElements = 20;

        public static string Convert( object value, ObjectToStringParameters parameters = null )
        {
            var builder = new StringBuilder();
            Append(builder, value, parameters ?? new ObjectToStringParameters());
            return builder.ToString();
        }

        private static void Append( StringBuilder builder, object value, ObjectToStringParameters parameters )
        {
            switch ( value )
            {
                case null:
                    builder.Append("null");
                    return;
                case string text:
                    builder.Append(text);
                    return;
                case byte[] bytes:
                    builder.Append("byte[").Append(bytes.Length).Append(']');
                    return;
                case IFormattable formattable:
                    builder.Append(formattable.ToString(null, CultureInfo.InvariantCulture));
                    return;
                case IEnumerable items:
                    builder.Append('[');
                    int count = 0;
                    foreach ( var item in items )
                    {
                        if ( count < parameters.MaxEnumerableElements )
                        {
                            if ( count > 0 )
                                builder.Append(", ");
                            Append(builder, item, parameters);
                        }
                        count++;
                    }
                    if ( count > parameters.MaxEnumerableElements )
                        builder.Append(", ... (").Append(count).Append(')');
                    builder.Append(']');
                    return;
                default:
                    builder.Append(value);
                    return;
            }
        }
    }
}
