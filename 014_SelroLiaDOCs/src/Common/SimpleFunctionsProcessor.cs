using System.Linq;
using System.Text.RegularExpressions;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// Puts function results into a line: "$NAME$" or "$NAME$(a, b)". A name no function answers
	/// to stays in the text as it is (dollar-quoted SQL such as "$body$" passes through).
	/// </summary>
	public static class SimpleFunctionsProcessor
	{
		private static readonly Regex _reFindFunctions = new Regex(@"(?<name>\$[A-Za-z0-9_]+\$)(\((?<args>[^()]*)\))?", RegexOptions.Compiled);
		private static readonly Regex _reFunctionName = new Regex(@"^\$[A-Z0-9_]+\$$", RegexOptions.Compiled);

		public static string Process(Preprocessor preprocessor, string line, int lineNumber = 0)
		{
			if (string.IsNullOrEmpty(line) || line.IndexOf('$') < 0)
				return line;

			return _reFindFunctions.Replace(line, m =>
			{
				var argsGroup = m.Groups["args"];
				var arguments = argsGroup.Success
					? argsGroup.Value.Split(',').Select(a => a.Trim()).Where(a => a.Length > 0).ToArray()
					: new string[0];

				var result = preprocessor.ExecuteFunction(m.Groups["name"].Value, lineNumber, arguments);
				if (result == null)
					return m.Value;

				// Arguments the function did not use are left after its value.
				return argsGroup.Success && result.UsedArguments == 0 && arguments.Length > 0
					? result + m.Value.Substring(m.Groups["name"].Length)
					: result.ToString();
			});
		}

		/// <summary>
		/// A function name is upper-case letters, digits and "_" between dollar signs.
		/// </summary>
		internal static bool IsCorrectFunctionName(Preprocessor preprocessor, string functionName)
		{
			return !string.IsNullOrEmpty(functionName) && _reFunctionName.IsMatch(functionName);
		}
	}

	/// <summary>
	/// Runs after the whole text is put together: variables and functions whose names were only
	/// formed by an earlier substitution are put in.
	/// </summary>
	internal static class Postprocessor
	{
		internal static string Postprocess(Preprocessor preprocessor, string text)
		{
			if (string.IsNullOrEmpty(text))
				return text;

			return SimpleFunctionsProcessor.Process(preprocessor, VariablesProcessor.Process(preprocessor, text));
		}
	}
}
