/*
 * Converts settings values in both directions between program types and stored forms. FromStored
 * turns whatever a registry or settings file holds into T, trying a fixed series of type cases
 * before falling back to a TypeDescriptor converter. ToText produces the settings-file form and
 * ToRegistry produces a registry value together with its RegistryValueKind. The formats pair up:
 * round-trip dates, 1/0 flags and string lists written by one side are read back by FromStored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

using Microsoft.Win32;

namespace SelroLia.DOCs.Common.Configuration
{
    /// <summary>
    /// Converts values between their types and the forms kept in the registry or a settings file:
    /// enums by name, dates in round-trip form, numbers and flags in the invariant culture, string
    /// lists as lists. A stored value that does not convert yields the default.
    /// </summary>
    internal static class ConfigurationValueConverter
    {
        internal static T FromStored<T>(object stored, T defaultValue)
        {
            if (stored == null)
                return defaultValue;

            // Values that already have the right type are returned as they are, for example an int
            // read from a DWord when T is int.
            if (stored is T typed)
                return typed;

            // Nullable types are converted as their underlying type, so an int? setting parses
            // like an int.
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                if (type == typeof(string[]))
                    return (T)(object)(stored is string text ? new[] { text } : ((IEnumerable<string>)stored).ToArray());

                // For every non-list target, a stored list is joined into one text with one item
                // per line.
                string value = stored is string[] items ? string.Join(Environment.NewLine, items) : Convert.ToString(stored, CultureInfo.InvariantCulture);

                if (type == typeof(string))
                    return (T)(object)value;

                if (type.IsEnum)
                    return (T)Enum.Parse(type, value, true);

                if (type == typeof(bool))
                {
                    // Flags stored as numbers, such as the 1 or 0 that ToRegistry writes, map to
                    // true for nonzero; other text must be "True" or "False" in any case.
                    if (long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out long number))
                        return (T)(object)(number != 0);
                    return (T)(object)bool.Parse(value);
                }

                if (type == typeof(DateTime))
                    return (T)(object)DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);

                if (type == typeof(Guid))
                    return (T)(object)Guid.Parse(value);

                if (type == typeof(TimeSpan))
                    return (T)(object)TimeSpan.Parse(value, CultureInfo.InvariantCulture);

                // Widens a DWord read into a long setting without going through text.
                if (stored is int && type == typeof(long))
                    return (T)(object)Convert.ToInt64(stored);

                return (T)TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidCastException || e is OverflowException || e is NotSupportedException)
            {
                // Only these conversion errors fall back to the default; any other exception
                // reaches the caller.
                return defaultValue;
            }
        }

        /// <summary>
        /// Text for a settings file; a string list stays a string[].
        /// </summary>
        internal static object ToText<T>(T value)
        {
            switch ((object)value)
            {
                case null:
                    return string.Empty;
                case string text:
                    return text;
                case IEnumerable<string> items:
                    return items.ToArray();
                case DateTime date:
                    // The "o" format pairs with the RoundtripKind parse in FromStored, so the
                    // date's kind survives a write and read.
                    return date.ToString("o", CultureInfo.InvariantCulture);
                case Enum enumValue:
                    return enumValue.ToString();
                case IFormattable formattable:
                    return formattable.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        internal static object ToRegistry<T>(T value, out RegistryValueKind kind)
        {
            switch ((object)value)
            {
                case int number:
                    kind = RegistryValueKind.DWord;
                    return number;
                case bool flag:
                    kind = RegistryValueKind.DWord;
                    // Stored as 1 or 0, which the numeric path of FromStored reads back.
                    return flag ? 1 : 0;
                case long number:
                    kind = RegistryValueKind.QWord;
                    return number;
                case byte[] bytes:
                    kind = RegistryValueKind.Binary;
                    return bytes;
            }

            object text = ToText(value);
            // A string list, which ToText keeps as string[], becomes a multi-string value;
            // everything else is stored as plain text.
            kind = text is string[] ? RegistryValueKind.MultiString : RegistryValueKind.String;
            return text;
        }
    }
}
