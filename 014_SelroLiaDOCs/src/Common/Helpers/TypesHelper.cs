using System;
using System.Globalization;

namespace SelroLia.DOCs.Common.Helpers
{
	/// <summary>
	/// Converts values read from a database or a data table to a requested type.
	/// </summary>
	public static class TypesHelper
	{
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
		public static object Convert(object value, Type type, bool throwOnError = true)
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
	}
}
