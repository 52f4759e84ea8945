/*
 * Looks up a named localized string in the Messages resources and falls back to Texts when that
 * result is null or empty; the params overload throws if both miss, then formats.
 */
using System;

namespace SelroLia.DOCs.Resources.Strings
{
	public static class Strings
	{
		public static string GetString(string stringName)
		{
			string result = Messages.ResourceManager.GetString(stringName, Messages.Culture);
			if (string.IsNullOrEmpty(result))
				result = Texts.ResourceManager.GetString(stringName, Texts.Culture);

			return result;
		}

		public static string GetString(string stringName, params object[] args)
		{
			string result = GetString(stringName);
			if (string.IsNullOrEmpty(result))
				throw new InvalidOperationException($"String '{stringName}' not found");

			// With no arguments, the text is returned as is, so placeholders such as {0} stay
			// unformatted.
			if (args == null || args.Length == 0)
				return result;

			return string.Format(result, args);
		}
	}
}
