namespace SelroLia.DOCs.Common
{
	public static partial class StringsHelper
	{
		/// <summary>
		/// The text cut to maxLength characters, its end replaced by the ellipsis when it was
		/// longer; null stays null.
		/// </summary>
		public static string TrimStringWithEllipsis(this string value, int maxLength, string ellipsis)
		{
			if (value == null || value.Length <= maxLength)
				return value;

			ellipsis = ellipsis ?? string.Empty;
			int keep = maxLength - ellipsis.Length;
			return keep <= 0 ? value.Substring(0, maxLength) : value.Substring(0, keep) + ellipsis;
		}

		/// <summary>
		/// The text cut to maxLength characters; a cut text ends with service info giving the full
		/// length, e.g. "…[5000]", within the limit. Null stays null.
		/// </summary>
		public static string CropWithServiceInfo(string value, int maxLength)
		{
			if (value == null || value.Length <= maxLength)
				return value;

			return TrimStringWithEllipsis(value, maxLength, "…[" + value.Length + "]");
		}
	}
}
