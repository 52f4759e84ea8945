namespace SelroLia.DOCs.Common
{
	public static partial class StringsHelper
	{
		/// <summary>
		/// Cuts out every part of the text that runs from a start marker to the next end marker
		/// (both markers included) and writes the hint in its place. A start marker with no end
		/// marker after it cuts to the end of the text. Null or empty text is returned as is.
		/// </summary>
		public static string RemoveSubstringsAndInsertHint(string source, string start, string end, string hint)
		{
			if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(start) || string.IsNullOrEmpty(end))
				return source;

			var builder = new System.Text.StringBuilder(source.Length);
			int position = 0;
			while (position < source.Length)
			{
				int startIndex = source.IndexOf(start, position, System.StringComparison.Ordinal);
				if (startIndex < 0)
					break;

				builder.Append(source, position, startIndex - position).Append(hint);
				int endIndex = source.IndexOf(end, startIndex + start.Length, System.StringComparison.Ordinal);
				position = endIndex < 0 ? source.Length : endIndex + end.Length;
			}

			if (position < source.Length)
				builder.Append(source, position, source.Length - position);
			return builder.ToString();
		}
	}
}
