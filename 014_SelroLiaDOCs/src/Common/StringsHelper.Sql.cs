using System;
using System.Globalization;

namespace SelroLia.DOCs.Common
{
	public static partial class StringsHelper
	{
		/// <summary>
		/// True when the whole text is enclosed in one pair of square brackets ("[Name]") or
		/// round brackets ("(select 1)").
		/// </summary>
		public static bool IsInBrackets(this string value)
		{
			if (string.IsNullOrEmpty(value) || value.Length < 2)
				return false;

			char first = value[0], last = value[value.Length - 1];
			return first == '[' && last == ']' || first == '(' && last == ')';
		}

		/// <summary>
		/// True for an SQL string literal: 'text' or N'text'.
		/// </summary>
		public static bool IsInQuotes(this string value)
		{
			if (string.IsNullOrEmpty(value))
				return false;

			int start = value.Length > 2 && (value[0] == 'N' || value[0] == 'n') ? 1 : 0;
			return value.Length - start >= 2 && value[start] == '\'' && value[value.Length - 1] == '\'';
		}

		/// <summary>
		/// True when the text is a number as SQL writes it: an optional sign, digits and an
		/// optional decimal point ("5", "-1.25").
		/// </summary>
		public static bool IsSqlNumeric(this string value)
		{
			if (string.IsNullOrWhiteSpace(value))
				return false;

			return decimal.TryParse(value.Trim(), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
				CultureInfo.InvariantCulture, out _);
		}

		/// <summary>
		/// True when the text holds at least one Cyrillic letter.
		/// </summary>
		public static bool IsContainsCyrillic(this string value)
		{
			if (string.IsNullOrEmpty(value))
				return false;

			foreach (char c in value)
			{
				if (c >= '\u0400' && c <= '\u04FF')
					return true;
			}

			return false;
		}

		/// <summary>
		/// string.Format with the text as the format.
		/// </summary>
		public static string FormatWith(this string format, params object[] args)
		{
			return string.Format(format, args);
		}

		/// <summary>
		/// string.Format with the text as the format and the given format provider.
		/// </summary>
		public static string FormatWith(this string format, IFormatProvider provider, params object[] args)
		{
			return string.Format(provider, format, args);
		}
	}
}
