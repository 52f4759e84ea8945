using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SelroLia.DOCs.Common.Extensions
{
    /// <summary>
    /// Enum helpers that read each enum's members once and keep them: names, values and the keys
    /// its members carry in KeyDescription attributes.
    /// </summary>
    public static partial class AdvancedEnumsExtensions
    {
        /// <summary>
        /// A key under which a member is known elsewhere (a table alias, a type name in a
        /// database). KeyType tells which kind of key it is; the default one answers a null
        /// KeyType.
        /// </summary>
        [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
        public sealed class KeyDescription : Attribute
        {
            public KeyDescription( string key, string keyType, bool isDefault = false )
            {
                Key = key;
                KeyType = keyType;
                IsDefault = isDefault;
            }

            public string Key { get; }

            public string KeyType { get; }

            public bool IsDefault { get; }
        }

        public static class EnumHelper<T> where T : struct, IComparable, IFormattable, IConvertible
        {
            public static readonly T[] AllValues = (T[])Enum.GetValues(typeof(T));

            public static readonly string[] AllNames = AllValues.Select(v => v.ToString()).ToArray();

            public static readonly int Count = AllValues.Length;

            private static readonly Dictionary<T, string> _names = AllValues.Distinct().ToDictionary(v => v, v => v.ToString());

            /// <summary>
            /// Each value with its position among AllValues.
            /// </summary>
            public static Dictionary<T, int> MapAllValues()
            {
                var map = new Dictionary<T, int>(Count);
                for ( int i = 0; i < AllValues.Length; i++ )
                {
                    if ( !map.ContainsKey(AllValues[i]) )
                        map.Add(AllValues[i], i);
                }
                return map;
            }

            public static string ToStringFast( T value )
            {
                return _names.TryGetValue(value, out var name) ? name : value.ToString();
            }
        }

        /// <summary>
        /// Reads a member back from one of its KeyDescription keys or from its name.
        /// </summary>
        public static class EnumDescriptionHelper<T> where T : struct, IComparable, IFormattable, IConvertible
        {
            public static T Parse( string text, bool ignoreCase )
            {
                if ( !TryParse(text, ignoreCase, out var value) )
                    throw new ArgumentException($"'{text}' is not a value of {typeof(T).Name}.", nameof(text));
                return value;
            }

            public static bool TryParse( string text, bool ignoreCase, out T value )
            {
                value = default;
                if ( text == null )
                    return false;

                var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
                foreach ( var member in EnumHelper<T>.AllValues )
                {
                    if ( GetKeyDescriptions((Enum)(object)member).Any(d => string.Equals(d.Key, text, comparison)) )
                    {
                        value = member;
                        return true;
                    }
                }

                if ( !Enum.GetNames(typeof(T)).Any(n => string.Equals(n, text, comparison)) )
                    return false;

                value = (T)Enum.Parse(typeof(T), text, ignoreCase);
                return true;
            }
        }

        private static readonly ConcurrentDictionary<Enum, KeyDescription[]> _keyDescriptions = new ConcurrentDictionary<Enum, KeyDescription[]>();

        private static KeyDescription[] GetKeyDescriptions( Enum value )
        {
            return _keyDescriptions.GetOrAdd(value, v =>
            {
                var field = v.GetType().GetField(v.ToString(), BindingFlags.Public | BindingFlags.Static);
                return field == null ? new KeyDescription[0] : field.GetCustomAttributes<KeyDescription>(false).ToArray();
            });
        }

        /// <summary>
        /// The member's name, read from a cache instead of formatting it each time.
        /// </summary>
        public static string EnumToString<T>( this T value ) where T : struct, IComparable, IFormattable, IConvertible
        {
            return EnumHelper<T>.ToStringFast(value);
        }

        /// <summary>
        /// The member's name, for a value known only as <see cref="Enum"/>.
        /// </summary>
        public static string EnumToString( this Enum value )
        {
            return value.ToString();
        }

        /// <summary>
        /// The member's key of the given kind (the default key for a null keyType), or its name
        /// when it has none.
        /// </summary>
        public static string ToDescription( this Enum value, string keyType = null )
        {
            var descriptions = GetKeyDescriptions(value);
            var description = keyType == null
                ? descriptions.FirstOrDefault(d => d.IsDefault)
                : descriptions.FirstOrDefault(d => d.KeyType == keyType);
            return description?.Key ?? value.ToString();
        }
    }
}
