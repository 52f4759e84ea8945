namespace SelroLia.DOCs.Common
{
	public static partial class StringsHelper
	{
		/// <summary>
		/// Removes one leading open bracket and one trailing close bracket: "[Name]" gives "Name",
		/// "((a))" gives "(a)". Null stays null.
		/// </summary>
		public static string TrimBrackets(this string value, char open, char close)
		{
			if (string.IsNullOrEmpty(value))
				return value;

			int start = value[0] == open ? 1 : 0;
			int end = value.Length > start && value[value.Length - 1] == close ? value.Length - 1 : value.Length;
			return value.Substring(start, end - start);
		}
	}
}
