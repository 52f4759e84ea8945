using System;
using System.Collections.Generic;
using System.Text;

namespace SelroLia.DOCs.Common.Extensions
{
	public static class StringSymbolsExtensions
	{
		/// <summary>
		/// The text with each character replaced by the characters the function gives for it (none
		/// removes it). Null gives null.
		/// </summary>
		public static string ReplaceSymbols(this string text, Func<char, IEnumerable<char>> replace)
		{
			if (replace == null)
				throw new ArgumentNullException(nameof(replace));
			if (text == null)
				return null;

			var builder = new StringBuilder(text.Length);
			foreach (char c in text)
			{
				foreach (char r in replace(c))
					builder.Append(r);
			}
			return builder.ToString();
		}
	}
}
