using System;
using System.Collections.Generic;
using System.Globalization;

namespace SelroLia.DOCs.Common.Helpers
{
	/// <summary>
	/// Converts values read from a database or a data table to a requested type.
	/// </summary>
	public static class TypesHelper
	{
		/// <summary>
		/// typeof(string), which the type converters compare with.
		/// </summary>
		public static readonly Type StringType = typeof(string);

		/// <summary>
		/// null and DBNull give default(T), a value of type T comes back unchanged, otherwise the
		/// value is converted to T (or to the underlying type of Nullable&lt;T&gt;). A failed
		/// conversion throws when throwOnError is set and gives default(T) otherwise.
		/// </summary>
		public static T Convert<T>(object value, bool throwOnError)
		{
			if (value == null || value is DBNull)
				return default;

			if (value is T typed)
				return typed;

			var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
			try
			{
				return (T)ConvertTo(value, type);
			}
			catch (Exception) when (!throwOnError)
			{
				return default;
			}
		}

		/// <summary>
		/// The non-generic form of Convert&lt;T&gt;: null and DBNull give the type's default value,
		/// a value of the type comes back unchanged, otherwise it is converted to the type (or to
		/// the underlying type of a Nullable). A failed conversion throws when throwOnError is set
		/// and gives the default value otherwise.
		/// </summary>
		public static object Convert(this object value, Type type, bool throwOnError = true)
		{
			if (type == null)
				throw new ArgumentNullException(nameof(type));

			if (value == null || value is DBNull)
				return ObjectHelper.GetDefaultValue(type);

			if (type.IsInstanceOfType(value))
				return value;

			try
			{
				return ConvertTo(value, Nullable.GetUnderlyingType(type) ?? type);
			}
			catch (Exception) when (!throwOnError)
			{
				return ObjectHelper.GetDefaultValue(type);
			}
		}

		/// <summary>
		/// Converts value to type as Convert does (enums by name, Guids, invariant culture);
		/// false and a null result when it cannot be converted.
		/// </summary>
		public static bool TryConvert(object value, Type type, out object result)
		{
			result = null;
			if (value == null || value is DBNull)
				return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;

			if (type.IsInstanceOfType(value))
			{
				result = value;
				return true;
			}

			var target = Nullable.GetUnderlyingType(type) ?? type;
			try
			{
				result = ConvertTo(value, target);
				return true;
			}
			catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException)
			{
				result = null;
				return false;
			}
		}

		// The conversion both Convert and TryConvert make: enums by name or number, Guids from text
		// or bytes, everything else in the invariant culture.
		private static object ConvertTo(object value, Type type)
		{
			if (type.IsEnum)
				return value is string text ? Enum.Parse(type, text, true) : Enum.ToObject(type, value);
			if (type == typeof(Guid))
				return value is byte[] bytes ? new Guid(bytes) : Guid.Parse(value.ToString());
			if (type == typeof(string))
				return System.Convert.ToString(value, CultureInfo.InvariantCulture);
			return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// True when the value is the default of its type: null, DBNull, an empty string, or a
		/// value type equal to its zero value (0, false, Guid.Empty, DateTime.MinValue...).
		/// </summary>
		public static bool IsDefaultValue(object value)
		{
			if (value == null || value is DBNull)
				return true;

			if (value is string text)
				return text.Length == 0;

			var type = value.GetType();
			return type.IsValueType && value.Equals(Activator.CreateInstance(type));
		}

		/// <summary>
		/// Converts a value that is not null to type (or to the underlying type of Nullable&lt;T&gt;),
		/// throwing when it cannot be converted.
		/// </summary>
		public static object ChangeType(object value, Type type)
		{
			return ConvertTo(value, Nullable.GetUnderlyingType(type) ?? type);
		}

		/// <summary>
		/// default(T) for the given type (see ObjectHelper.GetDefaultValue).
		/// </summary>
		public static object GetDefaultValue(this Type type)
		{
			return ObjectHelper.GetDefaultValue(type);
		}

		/// <summary>
		/// The value a parameter of the type holds when it is not set: the empty string for text,
		/// no bytes for binary data, default(T) for the others (null for Nullable&lt;T&gt;).
		/// </summary>
		public static object GetDOCsDefaultValue(this Type type)
		{
			if (type == typeof(string))
				return string.Empty;

			if (type == typeof(byte[]))
				return Array.Empty<byte>();

			return ObjectHelper.GetDefaultValue(type);
		}

		/// <summary>
		/// True when a value of type from is itself a value of type to (the same type, a derived
		/// type, an implemented interface or a boxing to object), so it needs no conversion.
		/// </summary>
		public static bool IsImplicitReferenceConversion(this Type from, Type to)
		{
			return from != null && to != null && to.IsAssignableFrom(from);
		}

		/// <summary>
		/// True when a value of type source may be assigned to type destination without an
		/// explicit conversion: as C# allows it (the same or a base type, an interface, a widening
		/// numeric conversion, a value into its Nullable&lt;T&gt;).
		/// </summary>
		public static bool AreTypesCompatible(this Type source, Type destination)
		{
			if (source == null || destination == null)
				return false;

			if (destination.IsAssignableFrom(source))
				return true;

			var underlyingDestination = Nullable.GetUnderlyingType(destination);
			if (underlyingDestination != null)
				return AreTypesCompatible(Nullable.GetUnderlyingType(source) ?? source, underlyingDestination);

			return _implicitNumericConversions.TryGetValue(source, out var targets) && Array.IndexOf(targets, destination) >= 0;
		}

		// The implicit numeric conversions of C#.
		private static readonly Dictionary<Type, Type[]> _implicitNumericConversions = new Dictionary<Type, Type[]>
		{
			{ typeof(sbyte), new[] { typeof(short), typeof(int), typeof(long), typeof(float), typeof(double), typeof(decimal) } },
			{ typeof(byte), new[] { typeof(short), typeof(ushort), typeof(int), typeof(uint), typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(decimal) } },
			{ typeof(short), new[] { typeof(int), typeof(long), typeof(float), typeof(double), typeof(decimal) } },
			{ typeof(ushort), new[] { typeof(int), typeof(uint), typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(decimal) } },
			{ typeof(int), new[] { typeof(long), typeof(float), typeof(double), typeof(decimal) } },
			{ typeof(uint), new[] { typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(decimal) } },
			{ typeof(long), new[] { typeof(float), typeof(double), typeof(decimal) } },
			{ typeof(ulong), new[] { typeof(float), typeof(double), typeof(decimal) } },
			{ typeof(char), new[] { typeof(ushort), typeof(int), typeof(uint), typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(decimal) } },
			{ typeof(float), new[] { typeof(double) } },
		};
	}
}
