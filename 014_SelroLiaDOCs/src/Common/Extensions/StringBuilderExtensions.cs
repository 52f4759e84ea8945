using System.Text;

namespace SelroLia.DOCs.Common.Extensions
{
	/// <summary>
	/// Trimming for a StringBuilder in place, as string.TrimEnd does for a string.
	/// </summary>
	public static class StringBuilderExtensions
	{
		/// <summary>
		/// Removes trailing white space (spaces, line breaks) and returns the same builder.
		/// </summary>
		public static StringBuilder TrimEnd(this StringBuilder builder)
		{
			int length = builder.Length;
			while (length > 0 && char.IsWhiteSpace(builder[length - 1]))
				length--;

			builder.Length = length;
			return builder;
		}
	}
}
