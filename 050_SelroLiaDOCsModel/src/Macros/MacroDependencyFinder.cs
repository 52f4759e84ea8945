/*
 * Rewrites a DevExpress assembly reference so its version token matches the fixed version
 * constant. References that don't match the pattern, or already carry that version, come back
 * unchanged.
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace SelroLia.DOCs.Model.Macros
{
	public static class MacroDependencyFinder
	{
		private const string DevExpressVersion = "v24.2";

		private static readonly Regex _devExpressReferenceRegex = new Regex(@"DevExpress(?:.*)\.(?<version>v\d{1,2}\.\d{1,2})(?:.*)\.dll", RegexOptions.IgnoreCase | RegexOptions.Compiled);

		public static string ReplaceDevExpressVersion(string reference)
		{
			var match = _devExpressReferenceRegex.Match(reference);
			if (match.Success)
			{
				var version = match.Groups["version"];
				if (!DevExpressVersion.Equals(version.Value))
				{
					// Example: "DevExpress.Data.v23.2.dll" becomes "DevExpress.Data.v24.2.dll".
					reference = reference
						.Remove(version.Index, version.Length)
						.Insert(version.Index, DevExpressVersion);
				}
			}

			return reference;
		}
	}
}
