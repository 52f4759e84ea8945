/*
 * Builds a short label for a formula from its first non-blank line, removing a leading "return "
 * and trailing spaces and semicolons, so "return a + b;" gives "a + b". A formula with several
 * lines gets " ..." appended. A blank formula, or a line longer than maxNameLength characters,
 * falls back to text or the formula caption.
 */
using System;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros
{
	public static class FormulaMacroExtensions
	{
		public static string GetShortCode(string formula, string text = null, int maxNameLength = 80)
		{
			if (String.IsNullOrWhiteSpace(formula) == false)
			{
				var lines = StringsHelper.SplitByNewLine(formula, StringSplitOptions.RemoveEmptyEntries);
				string code = lines.FirstOrDefault(l => !String.IsNullOrWhiteSpace(l));

				if (String.IsNullOrEmpty(code) == false)
				{
					code = code.TrimStart(); // Если в начале есть пробелы
					if (code.StartsWith("return "))
						code = code.Substring("return ".Length).TrimStart(); // Обрезает return и возможно пробелы

					int indexOfLastNotSpaceChar = code.Length - 1;
					for (int i = indexOfLastNotSpaceChar; i >= 0; i--)
					{
						var c = code[i];
						if (c == ' ' || c == ';')
							continue;

						// The line is cut only when trailing spaces or semicolons were found. A
						// line made only of those characters stays unchanged.
						if (i != indexOfLastNotSpaceChar)
							code = code.Substring(0, i + 1);

						break;
					}

					if (code.Length <= maxNameLength)
					{
						if (lines.Length <= 1)
							return code;

						return code + " ...";
					}
				}
			}

			return text ?? Texts.Formula;
		}
	}
}
