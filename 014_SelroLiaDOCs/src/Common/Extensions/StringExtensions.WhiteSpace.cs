namespace SelroLia.DOCs.Common.Extensions
{
	public static partial class StringExtensions
	{
		/// <summary>
		/// Whether the text is null, empty or white space only.
		/// </summary>
		public static bool IsNullOrWhiteSpace(this string value) => string.IsNullOrWhiteSpace(value);
	}
}
