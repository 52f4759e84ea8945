namespace SelroLia.DOCs.Common
{
	public static partial class StringsHelper
	{
		/// <summary>
		/// The text cut to at most maxLength characters by taking out its middle (an ellipsis stands
		/// for it), so its start and end stay readable; a text that fits is returned as it is.
		/// </summary>
		public static string TrimStringWithCenterCrop(this string text, int maxLength)
		{
			const string ellipsis = "...";
			if (text == null || text.Length <= maxLength)
				return text;
			if (maxLength <= ellipsis.Length)
				return text.Substring(0, maxLength);

			int kept = maxLength - ellipsis.Length;
			int head = (kept + 1) / 2;
			return text.Substring(0, head) + ellipsis + text.Substring(text.Length - (kept - head));
		}
	}
}
