/*
 * Replaces each %%NAME%% or %%NAME[i]%% in a line with that preprocessor variable's value, writing
 * booleans in lower case and leaving markers for unknown names untouched.
 */
#region Using Directives

using System;
using System.Collections;
using System.Text.RegularExpressions;

#endregion

namespace SelroLia.DOCs.Common
{
	public static class VariablesProcessor
	{
		private static readonly Regex _reFindVariables = new Regex("%%(?<val>.*?)\\%%", RegexOptions.Compiled | RegexOptions.Singleline);

		public static string Process(Preprocessor preprocessor, string line)
		{
			return _reFindVariables.Replace(line, m =>
			{
				var variableName = m.Value.Trim('%', ' ').ToUpper();

				// Index is -1 when there are no brackets. "%%L[2]%%" reads element 2 of list L; an
				// index past the end gives null, which leaves the marker unchanged.
				var index = ValuesHelper.GetInt32Value(StringsHelper.ExtractFrom(variableName, "[", "]"), -1);
				if (index >= 0)
				{
					variableName = variableName.Substring(0, variableName.IndexOf('['));
				}

				var value = preprocessor.GetVariableValue(variableName);
				if (index >= 0 && value is IList list)
				{
					value = index < list.Count ? list[index] : null;
				}

				if (value is bool boolValue)
				{
					return boolValue.ToString().ToLowerInvariant();
				}

				return value?.ToString() ?? m.Value;
			});
		}
	}
}
