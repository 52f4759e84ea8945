using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// Helpers for text that passed through XML.
	/// </summary>
	public static class StringsXmlHelper
	{
		private static readonly Regex _escape = new Regex("&(lt|gt|amp|quot|apos|#[0-9]+|#x[0-9a-fA-F]+);", RegexOptions.Compiled);

		/// <summary>
		/// Replaces the XML escapes of a text (&amp;lt; &amp;gt; &amp;amp; &amp;quot; &amp;apos; and
		/// character references) by the characters they stand for, e.g. "a &amp;lt; b" gives "a &lt; b".
		/// </summary>
		public static string ClearXmlEscapeSymbols(string text)
		{
			if (string.IsNullOrEmpty(text))
				return text;

			return _escape.Replace(text, match =>
			{
				string name = match.Groups[1].Value;
				switch (name)
				{
					case "lt": return "<";
					case "gt": return ">";
					case "amp": return "&";
					case "quot": return "\"";
					case "apos": return "'";
				}

				int code = name.StartsWith("#x", StringComparison.Ordinal)
					? int.Parse(name.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)
					: int.Parse(name.Substring(1), CultureInfo.InvariantCulture);
				return char.ConvertFromUtf32(code);
			});
		}
	}
}
