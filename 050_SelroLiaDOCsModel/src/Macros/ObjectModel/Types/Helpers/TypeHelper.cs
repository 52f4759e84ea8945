/*
 * Converts values between runtime types and reports whether a conversion between two types is
 * possible. Both Convert overloads and the public TryConvert route into one private TryConvert. It
 * walks an ordered chain of cases: null, implicit reference conversion, Nullable<T>, string, Guid,
 * other value types, accessor types, byte arrays, IconImage, and finally inheritance. The
 * throwOnError flag decides whether a failure surfaces as an exception or as the destination
 * type's default value. ParseExpression separately turns numeric text into a double.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Access;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers
{
	public static class TypeHelper
	{
        /// <summary>
        /// Cached Type handles for model classes, exposed so callers can compare against them
        /// without repeating typeof.
        /// </summary>
        public static readonly Type ClassObjectType = typeof(ClassObject);
        public static readonly Type AccessGroupType = typeof(AccessGroup);
        public static readonly Type DateTimeParameterOffsetType = typeof(DateTimeParameterOffset);
        public static readonly Type FilterType = typeof(Filter);
        public static readonly Type ReferencePathType = typeof(ReferencePath);

        /// <summary>
        /// Answers without converting anything, checking in order: primitive or string sources,
        /// then ReferenceObject pairs, then the general compatibility test.
        /// </summary>
        public static bool CanConvert(Type sourceType, Type destinationType)
        {
            if (sourceType == null)
                throw new ArgumentNullException("sourceType");

            if (destinationType == null)
                throw new ArgumentNullException("destinationType");

            // Non-array value types are probed by converting a default instance, and strings are
            // checked against IConvertible; a probe that throws means the conversion is reported as
            // impossible.
            if (!sourceType.IsArray && (sourceType.IsValueType || sourceType == typeof(string)))
            {
                // Every value type and string can produce text through ToString, so string is
                // always a reachable destination here.
                if (destinationType == typeof(string))
                    return true;

                // A string has no parameterless constructor; it converts to any IConvertible type
                // whenever its text parses.
                if (sourceType == typeof(string))
                    return destinationType == typeof(object) || typeof(IConvertible).IsAssignableFrom(destinationType);

                try
                {
                    // The probe uses the default value of the source type, so a pair that fails
                    // only for some values can still be reported here.
                    System.Convert.ChangeType(Activator.CreateInstance(sourceType), destinationType);
                    return true;
                }
                catch
                {
                    return false;
                }
            }

            // Any two types derived from ReferenceObject are reported convertible, even when
            // neither derives from the other.
            if (sourceType.IsInherit(typeof(ReferenceObject)) && destinationType.IsInherit(typeof(ReferenceObject)))
                return true;

            return sourceType.AreTypesCompatible(destinationType);
        }

        public static object Convert(object value, Type type, bool throwOnError = true, bool useBase64 = false)
        {
            object obj;
            // Passes nullable as false, so a failure yields the destination's default value rather
            // than null.
            TryConvert(value, type, out obj, throwOnError, false, useBase64);
            return obj;
        }

        public static T Convert<T>(object value, bool throwOnError = true, bool useBase64 = false)
        {
            // A null value never matches here, so it goes through the full conversion. For a
            // non-nullable value type T with throwOnError set, that path throws a
            // ConvertValueException.
            if (value is T)
                return (T)value;
            return (T)Convert(value, typeof(T), throwOnError, useBase64);
        }

        public static bool TryConvert(object value, Type type, out object result, bool useBase64 = false)
        {
            // With throwOnError off, failures return false and leave the default in result. Only a
            // null type still throws.
            return TryConvert(value, type, out result, false, false, useBase64);
        }

        private static bool TryConvert(object value, Type type, out object result, bool throwOnError, bool nullable = false, bool useBase64 = false)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            var success = true;

            try
            {
                // The first matching branch wins, so moving a branch changes results. For example,
                // strings must reach the Guid and value-type branches before the final inheritance
                // check.
                if (value == null)
                {
                    if (nullable)
                        result = null;
                    else
                    {
                        // This throw happens inside the try, so the catch rewraps it as a
                        // ConvertValueException. With throwOnError off, null to int yields 0.
                        if (throwOnError && type.IsValueType && !type.IsNullable())
                            throw new InvalidCastException(string.Format("Cannot convert object: {0} to type: {1}", value, type));
                        result = type.GetDefaultValue();
                    }
                }
                else if (value.GetType().IsImplicitReferenceConversion(type))
                    result = value;
                else if (type.GUID == typeof(Nullable<>).GUID)
                {
                    // Converts to T with nullable set, so blank or failed input becomes null
                    // instead of a default. The recursive call passes throwOnError but not
                    // useBase64.
                    var underlyingType = type.GetGenericArguments()[0];
                    return TryConvert(value, underlyingType, out result, throwOnError, true);
                }
                else if (type == typeof(string))
                {
                    var stream = value as Stream;

                    // A stream is read into a byte array first, so streams and byte arrays share
                    // the same text rule below.
                    if (stream != null)
                        value = StreamHelper.ToBytes(stream, 262144, true);

                    var bytes = value as byte[];
                    if (bytes != null)
                        result = useBase64 ? System.Convert.ToBase64String(bytes) : Encoding.UTF8.GetString(bytes);
                    else
                        result = value.ToString();
                }
                else if (type == typeof(Guid))
                {
                    var stringValue = value as string;
                    if (stringValue != null)
                    {
                        Guid guid;
                        // A failed parse sets success to false without throwing, even when
                        // throwOnError is set. The result is Guid.Empty, or null under
                        // Nullable<Guid>.
                        success = Guid.TryParse(stringValue, out guid);
                        result = !success && nullable ? null : (object)guid;
                    }
                    else
                        result = TypesHelper.ChangeType(value, type);
                }
                else if (type.IsValueType)
                {
                    var stringValue = value as string;
                    if (stringValue != null)
                    {
                        // Blank text counts as a successful conversion to the default. For
                        // example, "  " to int gives 0, and to int? gives null.
                        if (string.IsNullOrWhiteSpace(stringValue))
                        {
                            result = nullable ? null : type.GetDefaultValue();
                            return true;
                        }

                        var dateTime = default(DateTime);
                        // Dates parse with the invariant culture. If parsing fails, the text falls
                        // through to the general ChangeType path below.
                        if (type == typeof(DateTime) && DateTime.TryParse(stringValue, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime))
                        {
                            result = dateTime;
                            return true;
                        }
                    }

                    if (value.GetType().IsEnum)
                    {
                        // An enum source is first reduced to its underlying integer, so it can
                        // become a number or a different enum.
                        var enumType = Enum.GetUnderlyingType(value.GetType());
                        value = System.Convert.ChangeType(value, enumType);
                    }

                    if (type.IsEnum)
                    {
                        // Names are matched case-insensitively, so "red" finds a member named Red.
                        // Numeric values map through ToObject even when no member has that value.
                        if (value is string)
                            result = Enum.Parse(type, (string)value, true);
                        else
                            result = Enum.ToObject(type, value);
                    }
                    else
                        result = TypesHelper.ChangeType(value, type);
                }
                else if (AccessorManager.IsAccessorType(type))
                    result = AccessorManager.TryCast(value, type);
                else if (type == typeof(byte[]))
                {
                    // Icons are serialized, streams are read, and strings are UTF-8 encoded. Any
                    // other value passes through unchanged, so the result is not guaranteed to be
                    // a byte[].
                    var iconImage = value as IconImage;
                    if (iconImage != null)
                        result = iconImage.Serialize();
                    else
                    {
                        var stream = value as Stream;
                        if (stream != null)
                            result = StreamHelper.ToBytes(stream, 262144, true);
                        else
                        {
                            var stringValue = value as string;
                            if (stringValue != null)
                                result = Encoding.UTF8.GetBytes(stringValue);
                            else
                                result = value;
                        }
                    }
                }
                else if (type == typeof(IconImage))
                {
                    // An IconImage can only be built from raw bytes. Any other source is a cast
                    // failure.
                    var bytes = value as byte[];
                    if (bytes != null)
                        result = new IconImage(bytes);
                    else
                    {
                        if (throwOnError)
                            throw new InvalidCastException(string.Format("Cannot convert object: {0} to type: {1}", value, type));
                        result = type.GetDefaultValue();
                    }
                }
                else if (!value.GetType().IsInherit(type))
                {
                    if (throwOnError)
                        throw new InvalidCastException(string.Format("Cannot convert object: {0} to type: {1}", value, type));
                    result = type.GetDefaultValue();
                }
                else
                    result = value;
            }
            catch (Exception e)
            {
                // Every failure in the branches, including the InvalidCastExceptions thrown above,
                // is rethrown as a single ConvertValueException that carries the value and target
                // type.
                if (throwOnError)
                    throw new ConvertValueException(value, type, e);
                result = nullable ? null : type.GetDefaultValue();
                success = false;
            }

            return success;
        }

        [Obsolete("Use CommonHelper.GetDefaultValue")]
        public static object GetDefaultValue(Type type)
        {
            // These obsolete members only forward to the extension or helper methods named in
            // their attributes.
            return type.GetDefaultValue();
        }

        [Obsolete("Use CommonHelper.GetDOCsDefaultValue")]
        public static object GetDOCsDefaultValue(Type type)
        {
            return type.GetDOCsDefaultValue();
        }

        [Obsolete("Use CommonHelper.IsDefaultValue")]
        public static bool IsDefaultValue(object value)
        {
            return TypesHelper.IsDefaultValue(value);
        }

        public static object ParseExpression(string value)
        {
            if (value == null)
                return null;

            double numericValue;
            // The parse uses the current culture, so text such as "1,5" may or may not become a
            // number depending on the thread. "42" becomes the double 42.0, and non-numeric text
            // is returned unchanged as a string.
            if (double.TryParse(value, out numericValue))
                return numericValue;

            return value;
        }
    }
}
