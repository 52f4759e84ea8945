using System;
using System.Text;
using System.Text.RegularExpressions;

namespace SelroLia.DOCs.Model.Mail.Converters
{
	/// <summary>
	/// Recognises HTML and RTF bodies and escapes text for RTF.
	/// </summary>
	public static class RtfHtmlManager
	{
		private static readonly Regex HtmlStart = new Regex(@"^\s*(<!DOCTYPE\s+html|<html[\s>])|<body[\s>]", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

		/// <summary>
		/// A document that starts as HTML (a doctype or html element) or has a body element.
		/// </summary>
		public static bool IsHtmlString(string text)
		{
			return !string.IsNullOrEmpty(text) && HtmlStart.IsMatch(text);
		}

		/// <summary>
		/// A text that starts as an RTF group.
		/// </summary>
		public static bool IsRtfString(string text)
		{
			return !string.IsNullOrEmpty(text) && text.TrimStart().StartsWith(@"{\rtf", StringComparison.Ordinal);
		}

		/// <summary>
		/// The text as RTF content: braces and backslashes escaped, line breaks as paragraph ends,
		/// characters outside ASCII as \u escapes.
		/// </summary>
		public static string GetRtfUnicodeEscapedString(string text)
		{
			if (string.IsNullOrEmpty(text))
				return string.Empty;

			var result = new StringBuilder(text.Length + 16);
			for (var i = 0; i < text.Length; i++)
			{
				var c = text[i];
				switch (c)
				{
					case '\\':
					case '{':
					case '}':
						result.Append('\\').Append(c);
						break;
					case '\r':
						if (i + 1 < text.Length && text[i + 1] == '\n')
							i++;
						result.Append(@"\par ");
						break;
					case '\n':
						result.Append(@"\par ");
						break;
					default:
						if (c < 0x80)
							result.Append(c);
						else
							result.Append(@"\u").Append((short)c).Append('?');
						break;
				}
			}

			return result.ToString();
		}
	}
}
