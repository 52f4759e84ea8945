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
	}
}
