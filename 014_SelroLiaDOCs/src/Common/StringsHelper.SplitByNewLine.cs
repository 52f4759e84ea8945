using System;

namespace SelroLia.DOCs.Common
{
	public static partial class StringsHelper
	{
		/// <summary>
		/// The text's lines, split at "\r\n", "\n" or "\r"; null gives no lines.
		/// </summary>
		public static string[] SplitByNewLine(this string text, StringSplitOptions options = StringSplitOptions.None)
		{
			if (text == null)
				return Array.Empty<string>();

			return text.Split(new[] { "\r\n", "\n", "\r" }, options);
		}
	}
}
