using System;
using System.Linq;

namespace SelroLia.DOCs.Common.Extensions
{
	/// <summary>
	/// String helpers the client model calls.
	/// </summary>
	public static partial class StringExtensions
	{
		public static bool IsNotNullOrWhiteSpace(this string value) => !string.IsNullOrWhiteSpace(value);

		/// <summary>
		/// The string without the characters XML cannot hold (control characters, lone surrogates),
		/// so it can be written into an attribute; null gives null.
		/// </summary>
		public static string ReplaceXmlEscapeSymbols(this string value)
		{
			if (value == null || value.All(System.Xml.XmlConvert.IsXmlChar))
				return value;

			var builder = new System.Text.StringBuilder(value.Length);
			for (int i = 0; i < value.Length; i++)
			{
				if (System.Xml.XmlConvert.IsXmlChar(value[i]))
					builder.Append(value[i]);
				else if (i + 1 < value.Length && System.Xml.XmlConvert.IsXmlSurrogatePair(value[i + 1], value[i]))
					builder.Append(value[i]).Append(value[++i]);
			}

			return builder.ToString();
		}

		/// <summary>
		/// The string as a guid; Guid.Empty when it is null, empty or not a guid.
		/// </summary>
		public static Guid GetGuid(this string value) => Guid.TryParse(value, out var result) ? result : Guid.Empty;

		/// <summary>
		/// The string with only the characters the predicate keeps; null gives null.
		/// </summary>
		public static string RemoveSymbols(this string value, Func<char, bool> keep)
		{
			if (keep == null)
				throw new ArgumentNullException(nameof(keep));

			return value == null ? null : new string(value.Where(keep).ToArray());
		}
	}
}
