/*
 * Maps the five comparison values of ScriptNumbersRange to their operator symbols. Any other value
 * falls back to EnumToString.
 */
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public static class ScriptNumbersRangeExt
	{
		public static string AsString(this ScriptNumbersRange range)
		{
			switch (range)
			{
				case ScriptNumbersRange.Less: return "<";
				case ScriptNumbersRange.LessOrEqual: return "<=";
				case ScriptNumbersRange.Equal: return "=";
				case ScriptNumbersRange.GreaterOrEqual: return ">=";
				case ScriptNumbersRange.Greater: return ">";
			}

			return range.EnumToString();
		}
	}
}
