using System;
using System.Collections.Generic;
using System.Text;

namespace SelroLia.DOCs.Common.Extensions
{
	public static class StringReplaceSymbolsExtensions
	{
		/// <summary>
		/// Builds a new string in which each character is replaced by the characters the replacer
		/// returns for it (none drops it). Null stays null.
		/// </summary>
		public static string ReplaceSymbols(this string value, Func<char, IEnumerable<char>> replacer)
		{
			if (value == null)
				return null;

			var builder = new StringBuilder(value.Length);
			foreach (char c in value)
			{
				foreach (char replaced in replacer(c))
					builder.Append(replaced);
			}

			return builder.ToString();
		}
	}
}
