using System;
using System.Collections.Generic;

using SqlServerObfuscators.Helpers;

namespace SelroLia.DOCs.DbObfuscatorCore.ValuesObfuscators
{
    /// <summary>
    /// Class for original values obfuscation.
    /// </summary>
    internal class RawValuesObfuscator
    {
        #region Fields

        /// <summary>
        /// Identifier mapping.
        /// </summary>
        private static readonly Dictionary<Guid, Guid> _guidsMapping = new Dictionary<Guid, Guid>(1024);
        #endregion //Fields

        #region Methods 

        internal int ObfuscateInt(int rawValue, bool isUnique)
        {
            return Randomizers.RandomInt(rawValue, isUnique).Value;
        }

        internal long ObfuscateLong(long rawValue, bool isUnique)
        {
            return Randomizers.RandomLong(rawValue, isUnique).Value;
        }

        internal float ObfuscateFloat(float rawValue, bool isUnique)
        {
            return Randomizers.RandomFloat(rawValue, isUnique).Value;
        }

        internal double ObfuscateDouble(double rawValue, bool isUnique)
        {
            return Randomizers.RandomDouble(rawValue, isUnique).Value;
        }

        internal decimal ObfuscateDecimal(decimal rawValue, bool isUnique)
        {
            return Randomizers.RandomDecimal(rawValue, isUnique).Value;
        }

        internal DateTime ObfuscateDateTime(DateTime rawValue, bool isUnique)
        {
            // isUnique is not passed on, so dates get no uniqueness handling.
            return Randomizers.RandomDateTime(rawValue).Value;
        }

        internal string ObfuscateString(string rawValue, bool isUnique, int maxLength)
        {
            return Randomizers.ObfuscateString(rawValue, isUnique, maxLength);
        }

        internal char ObfuscateChar()
        {
            return Randomizers.RandomChar();
        }

        /// <summary>
        /// The masked value of a parameter: by the value's own type, for the parameter types that
        /// have a masking function (Consts.ObfuscateFunctions); NULL, other types and other values
        /// stay as they are. Unique parameters get unique values (GUIDs by mapping).
        /// </summary>
        internal object Obfuscate(object rawValue, SelroLia.DOCs.Data.ParameterTypeId parameterType, int maxLength, bool isUnique)
        {
            if (rawValue == null || rawValue is DBNull || !Consts.ObfuscateFunctions.ContainsKey(parameterType))
                return rawValue;

            // Dispatch is by the value's CLR type, so a listed parameter type whose value has
            // another type, such as byte, falls to the default branch unchanged.
            switch (rawValue)
            {
                case int intValue:
                    return ObfuscateInt(intValue, isUnique);
                case long longValue:
                    return ObfuscateLong(longValue, isUnique);
                case short shortValue:
                    // A short is masked as an int and clamped back into range. For example, a
                    // masked 40000 becomes 32767.
                    return (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, ObfuscateInt(shortValue, isUnique)));
                case float floatValue:
                    return ObfuscateFloat(floatValue, isUnique);
                case double doubleValue:
                    return ObfuscateDouble(doubleValue, isUnique);
                case decimal decimalValue:
                    return ObfuscateDecimal(decimalValue, isUnique);
                case DateTime dateTimeValue:
                    return ObfuscateDateTime(dateTimeValue, isUnique);
                case string stringValue:
                    return ObfuscateString(stringValue, isUnique, maxLength);
                case Guid guidValue:
                    return ObfuscateGuid(guidValue, isUnique);
                default:
                    return rawValue;
            }
        }

        internal Guid ObfuscateGuid(Guid rawValue, bool mapping)
        {
            // Without mapping, every call returns a fresh GUID, even for equal inputs.
            if (!mapping)
                return Guid.NewGuid();
            var value = Guid.Empty;
            // With mapping, the first call for a GUID stores a new replacement and later calls
            // return that same replacement.
            if (!_guidsMapping.TryGetValue(rawValue, out value))
            {
                value = Guid.NewGuid();
                _guidsMapping[rawValue] = value;
            }
            return value;
        }

        /// <summary>
        /// Clears the guids mapping.
        /// </summary>
        internal void Reset()
        {
            _guidsMapping.Clear();
        }
        #endregion
    }
}
