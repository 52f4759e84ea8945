namespace SelroLia.DOCs.Common
{
	public static partial class StringsHelper
	{
		/// <summary>
		/// Cuts out every part of <paramref name="source"/> that runs from <paramref name="start"/> to the
		/// next <paramref name="end"/> (both markers included) and puts <paramref name="hint"/> in its place.
		/// A start with no end after it is cut to the end of the text, so nothing between the markers
		/// is left (the query log hides encryption parts this way).
		/// </summary>
		public static string RemoveSubstringsAndInsertHint(string source, string start, string end, string hint)
		{
			if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(start))
				return source;

			var index = source.IndexOf(start, System.StringComparison.Ordinal);
			if (index < 0)
				return source;

			var result = new System.Text.StringBuilder(source.Length);
			var from = 0;
			while (index >= 0)
			{
				result.Append(source, from, index - from).Append(hint);
				var to = string.IsNullOrEmpty(end) ? -1 : source.IndexOf(end, index + start.Length, System.StringComparison.Ordinal);
				if (to < 0)
					return result.ToString();

				from = to + end.Length;
				index = source.IndexOf(start, from, System.StringComparison.Ordinal);
			}

			return result.Append(source, from, source.Length - from).ToString();
		}
	}
}
