using System;
using System.Collections.Generic;
using System.Globalization;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// Compares values of unknown types: numbers by value whatever their CLR type, other
	/// comparable values of one type by their own order, anything else by invariant text.
	/// </summary>
	public static class ObjectsCompareHelper
	{
		public static int CompareTo(object left, object right)
		{
			if (left is DBNull)
				left = null;
			if (right is DBNull)
				right = null;

			if (left == null || right == null)
				return left == null ? (right == null ? 0 : -1) : 1;

			if (IsNumber(left) && IsNumber(right))
				return Convert.ToDecimal(left, CultureInfo.InvariantCulture).CompareTo(Convert.ToDecimal(right, CultureInfo.InvariantCulture));

			if (left.GetType() == right.GetType() && left is IComparable comparable)
				return comparable.CompareTo(right);

			return StringComparer.InvariantCulture.Compare(
				Convert.ToString(left, CultureInfo.InvariantCulture),
				Convert.ToString(right, CultureInfo.InvariantCulture));
		}

		public static bool CompareObjects(object left, object right)
		{
			return CompareTo(left, right) == 0;
		}

		/// <summary>
		/// Equal texts, a null text counting as an empty one; case-sensitive unless ignoreCase.
		/// </summary>
		public static bool EquivalentTo(string left, string right, bool ignoreCase)
		{
			return string.Equals(left ?? string.Empty, right ?? string.Empty, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
		}

		private static bool IsNumber(object value)
		{
			switch (value)
			{
				case byte _:
				case sbyte _:
				case short _:
				case ushort _:
				case int _:
				case uint _:
				case long _:
				case ulong _:
				case decimal _:
					return true;
				case double d:
					return !double.IsNaN(d) && !double.IsInfinity(d) && Math.Abs(d) < 7.9e28;
				case float f:
					return !float.IsNaN(f) && !float.IsInfinity(f) && Math.Abs(f) < 7.9e28f;
				default:
					return false;
			}
		}
	}

	public static class NativeSimpleValueExtensions
	{
		/// <summary>
		/// A string that reads as a boolean, an integer, a number, a date or a version (invariant
		/// culture) becomes that value; anything else is returned as it is.
		/// </summary>
		public static object TryGetNativeSimpleValue(this object value)
		{
			if (!(value is string text))
				return value;

			var trimmed = text.Trim();
			if (bool.TryParse(trimmed, out var boolValue))
				return boolValue;
			if (long.TryParse(trimmed, NumberStyles.Integer, CultureInfo.InvariantCulture, out var longValue))
				return longValue;
			if (decimal.TryParse(trimmed, NumberStyles.Number, CultureInfo.InvariantCulture, out var decimalValue))
				return decimalValue;
			if (trimmed.IndexOf('.') != trimmed.LastIndexOf('.') && Version.TryParse(trimmed, out var version))
				return version;
			if (DateTime.TryParse(trimmed, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dateValue))
				return dateValue;

			return value;
		}
	}
}
