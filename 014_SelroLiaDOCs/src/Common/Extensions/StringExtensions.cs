namespace SelroLia.DOCs.Common.Extensions
{
	public static partial class StringExtensions
	{
		/// <summary>
		/// True when the string holds at least one character.
		/// </summary>
		public static bool IsNotNullOrEmpty(this string value) => !string.IsNullOrEmpty(value);
	}
}
