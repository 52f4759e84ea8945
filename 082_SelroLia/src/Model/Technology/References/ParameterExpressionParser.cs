using System.Text.RegularExpressions;

namespace SelroLia.Model.Technology.References
{
	/// <summary>
	/// Reads the terms a parameter expression states: the tolerance (Доп["h7"], as
	/// ToleranceExpressionBuilder writes it) and the roughness (Шер["Ra 3,2"]).
	/// </summary>
	public static class ParameterExpressionParser
	{
		private static readonly Regex _roughnessParser = new Regex("Шер\\[\"(?<text>[^\"]*)\"", RegexOptions.Compiled);
		private static readonly Regex _toleranceParser = new Regex("Доп\\[\"(?<tolerance>[a-zA-Z]+(?<qualitet>\\d+))\"", RegexOptions.Compiled);

		/// <summary> The roughness text of the expression's roughness term; empty when it has none. </summary>
		public static string GetRoughnessTextFromExpression(string expression)
		{
			Match match = _roughnessParser.Match(expression ?? string.Empty);
			return match.Success ? match.Groups["text"].Value : string.Empty;
		}

		/// <summary> The tolerance zone of the expression's tolerance term ("h7"); empty when it has none. </summary>
		public static string GetToleranceFromExpression(string expression)
		{
			Match match = _toleranceParser.Match(expression ?? string.Empty);
			return match.Success ? match.Groups["tolerance"].Value : string.Empty;
		}

		/// <summary> The grade of the expression's tolerance term; -1 when it has none. </summary>
		public static int GetKvalitetFromExpression(string expression)
		{
			Match match = _toleranceParser.Match(expression ?? string.Empty);
			return match.Success ? int.Parse(match.Groups["qualitet"].Value) : -1;
		}
	}
}
