using System.Collections.Generic;
using System.Text;

namespace SelroLia.DOCs.Common.Helpers
{
	/// <summary>
	/// Latin spelling of a Russian text for names that must be plain ASCII (database objects):
	/// Cyrillic letters are transliterated, ASCII letters and digits and the allowed characters are
	/// kept, anything else is dropped.
	/// </summary>
	public static class Transliterator
	{
		private static readonly Dictionary<char, string> _letters = new Dictionary<char, string>
		{
			{ 'а', "a" }, { 'б', "b" }, { 'в', "v" }, { 'г', "g" }, { 'д', "d" }, { 'е', "e" }, { 'ё', "e" },
			{ 'ж', "zh" }, { 'з', "z" }, { 'и', "i" }, { 'й', "y" }, { 'к', "k" }, { 'л', "l" }, { 'м', "m" },
			{ 'н', "n" }, { 'о', "o" }, { 'п', "p" }, { 'р', "r" }, { 'с', "s" }, { 'т', "t" }, { 'у', "u" },
			{ 'ф', "f" }, { 'х', "kh" }, { 'ц', "ts" }, { 'ч', "ch" }, { 'ш', "sh" }, { 'щ', "shch" },
			{ 'ъ', "" }, { 'ы', "y" }, { 'ь', "" }, { 'э', "e" }, { 'ю', "yu" }, { 'я', "ya" }
		};

		public static string TransliterateString(string text, List<char> allowedChars = null)
		{
			if (string.IsNullOrEmpty(text))
				return text;

			var builder = new StringBuilder(text.Length * 2);
			foreach (char c in text)
			{
				if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || (allowedChars != null && allowedChars.Contains(c)))
				{
					builder.Append(c);
					continue;
				}

				char lower = char.ToLowerInvariant(c);
				if (!_letters.TryGetValue(lower, out string latin) || latin.Length == 0)
					continue;

				if (lower != c)
					latin = char.ToUpperInvariant(latin[0]) + latin.Substring(1);
				builder.Append(latin);
			}

			return builder.ToString();
		}
	}
}
