using System;

namespace SelroLia.DOCs.Common
{
	public static partial class StringsHelper
	{
		private static readonly string[] _newLines = { "\r\n", "\n", "\r" };

		/// <summary>
		/// The lines of the text, split at any line break ("\r\n", "\n" or "\r").
		/// </summary>
		public static string[] SplitByNewLine(this string text, StringSplitOptions options = StringSplitOptions.None)
		{
			return text.Split(_newLines, options);
		}
	}
}
