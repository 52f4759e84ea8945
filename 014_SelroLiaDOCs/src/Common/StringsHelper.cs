namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// String helpers.
	/// </summary>
	public static partial class StringsHelper
	{
		/// <summary>
		/// Cuts the string to at most maxLength characters; a cut string ends with the given ending,
		/// which counts toward maxLength. Null and short strings are returned as they are.
		/// </summary>
		public static string TrimMax(this string str, int maxLength, string ending = "...")
		{
			if (str == null || str.Length <= maxLength)
				return str;

			ending = ending ?? string.Empty;
			if (ending.Length >= maxLength)
				return str.Substring(0, maxLength);

			return str.Substring(0, maxLength - ending.Length) + ending;
		}

		/// <summary>
		/// Replaces every occurrence of oldValue in value with newValue; false, with value left as
		/// it is, when value does not contain oldValue.
		/// </summary>
		public static bool TryReplace(ref string value, string oldValue, string newValue)
		{
			if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(oldValue) || !value.Contains(oldValue))
				return false;

			value = value.Replace(oldValue, newValue);
			return true;
		}
	}
}
