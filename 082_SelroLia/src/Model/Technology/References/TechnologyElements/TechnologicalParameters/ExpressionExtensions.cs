/*
 * Reads and writes named values kept inside an expression string as bracketed pairs such as
 * [Name='value'], which is how the DSE parameter stores its component data.
 */
using System.Text.RegularExpressions;

namespace SelroLia.Model.Technology.References.TechnologyElements.TechnologicalParameters
{
	public static class ExpressionExtensions
	{
		public static string GetParamValue(this string expression, string paramName)
		{
			// The value may not contain square brackets. For example, "[Guid='1'] [Name='болт']"
			// with "Name" gives "болт", and a name with no pair gives null.
			var templatePattern = @"\[\b" + paramName + @"\b\=['](?<value>([^\[\]]*))[']\]";
			var regex = new Regex(templatePattern, RegexOptions.Compiled);

			var match = regex.Match(expression);
			if (match.Success)
				return match.Groups["value"].Value;

			return null;
		}

		/// <summary>
		/// Every matching pair is rewritten. If there is no pair, a new one is put in front:
		/// ReplaceParamValue("", "Amount", "3") gives "[Amount='3'] ".
		/// </summary>
		public static string ReplaceParamValue(this string expression, string paramName, string value)
		{
			var templatePattern = @"\[\b" + paramName + @"\b\=['](?<value>([^\[\]]*))[']\]";
			var regex = new Regex(templatePattern, RegexOptions.Compiled);

			var result = regex.IsMatch(expression)
				? regex.Replace(expression, string.Format("[{0}='{1}']", paramName, value))
				: string.Format("[{0}='{1}'] {2}", paramName, value, expression);

			return result;
		}
	}
}
