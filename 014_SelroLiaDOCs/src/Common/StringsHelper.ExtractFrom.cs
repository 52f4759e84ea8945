namespace SelroLia.DOCs.Common
{
	public static partial class StringsHelper
	{
		/// <summary>
		/// The text between the first <paramref name="start"/> and the next <paramref name="end"/> after it.
		/// An empty start means from the beginning, an empty end (or an end that does not follow) means to
		/// the end: ("KEY|value", "", "|") gives "KEY", ("KEY|value", "|", "") gives "value". When start is
		/// not found the result is an empty string.
		/// </summary>
		public static string ExtractFrom(this string source, string start, string end)
		{
			if (string.IsNullOrEmpty(source))
				return string.Empty;

			var from = 0;
			if (!string.IsNullOrEmpty(start))
			{
				var index = source.IndexOf(start, System.StringComparison.Ordinal);
				if (index < 0)
					return string.Empty;
				from = index + start.Length;
			}

			if (string.IsNullOrEmpty(end))
				return source.Substring(from);

			var to = source.IndexOf(end, from, System.StringComparison.Ordinal);
			return to < 0 ? source.Substring(from) : source.Substring(from, to - from);
		}
	}
}
