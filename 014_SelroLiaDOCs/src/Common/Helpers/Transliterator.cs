using System.Collections.Generic;
using System.Text;

namespace SelroLia.DOCs.Common.Helpers
{
	/// <summary>
	/// Writes Cyrillic (Russian) letters in Latin letters, for names that must be plain ASCII such
	/// as database object names.
	/// </summary>
	public static class Transliterator
	{
		private static readonly Dictionary<char, string> _map = new Dictionary<char, string>
		{
			['а'] = "a", ['б'] = "b", ['в'] = "v", ['г'] = "g", ['д'] = "d", ['е'] = "e", ['ё'] = "e",
			['ж'] = "zh", ['з'] = "z", ['и'] = "i", ['й'] = "y", ['к'] = "k", ['л'] = "l", ['м'] = "m",
			['н'] = "n", ['о'] = "o", ['п'] = "p", ['р'] = "r", ['с'] = "s", ['т'] = "t", ['у'] = "u",
			['ф'] = "f", ['х'] = "kh", ['ц'] = "ts", ['ч'] = "ch", ['ш'] = "sh", ['щ'] = "shch",
			['ъ'] = "", ['ы'] = "y", ['ь'] = "", ['э'] = "e", ['ю'] = "yu", ['я'] = "ya",
		};

		/// <summary>
		/// Latin letters and digits and the allowed characters stay; Cyrillic letters become their
		/// Latin spelling (an upper-case letter starts with an upper-case letter); every other
		/// character is dropped.
		/// </summary>
		public static string TransliterateString(string source, List<char> allowedChars)
		{
			if (string.IsNullOrEmpty(source))
				return source;

			var builder = new StringBuilder(source.Length + 8);
			foreach (char c in source)
			{
				if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || (allowedChars != null && allowedChars.Contains(c)))
				{
					builder.Append(c);
				}
				else if (_map.TryGetValue(char.ToLowerInvariant(c), out string latin) && latin.Length > 0)
				{
					builder.Append(char.IsUpper(c) ? char.ToUpperInvariant(latin[0]) + latin.Substring(1) : latin);
				}
			}

			return builder.ToString();
		}
	}
}
