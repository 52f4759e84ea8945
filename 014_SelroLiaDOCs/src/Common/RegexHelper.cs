using System.Text;
using System.Text.RegularExpressions;

namespace SelroLia.DOCs.Common
{
	public static class RegexHelper
	{
		/// <summary>
		/// The regular expression of a wildcard mask: "*" stands for any run of characters, "?" for one
		/// character, everything else for itself; the whole text must match ("*.tmp" matches a full path
		/// ending in ".tmp", "doc*" a name starting with "doc").
		/// </summary>
		public static Regex ToRegex(string mask, bool ignoreCase)
		{
			var pattern = new StringBuilder("^", mask.Length + 8);
			foreach (var symbol in mask)
			{
				if (symbol == '*')
					pattern.Append(".*");
				else if (symbol == '?')
					pattern.Append('.');
				else
					pattern.Append(Regex.Escape(symbol.ToString()));
			}

			pattern.Append('$');
			var options = RegexOptions.Singleline | RegexOptions.CultureInvariant;
			return new Regex(pattern.ToString(), ignoreCase ? options | RegexOptions.IgnoreCase : options);
		}
	}
}
