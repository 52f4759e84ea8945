using System;
using System.Linq;

namespace SelroLia.DOCs.Common.Extensions
{
	/// <summary>
	/// String helpers the client model calls.
	/// </summary>
	public static partial class StringExtensions
	{
		public static bool IsNotNullOrWhiteSpace(this string value) => !string.IsNullOrWhiteSpace(value);

		/// <summary>
		/// The string as a guid; Guid.Empty when it is null, empty or not a guid.
		/// </summary>
		public static Guid GetGuid(this string value) => Guid.TryParse(value, out var result) ? result : Guid.Empty;

		/// <summary>
		/// The string with only the characters the predicate keeps; null gives null.
		/// </summary>
		public static string RemoveSymbols(this string value, Func<char, bool> keep)
		{
			if (keep == null)
				throw new ArgumentNullException(nameof(keep));

			return value == null ? null : new string(value.Where(keep).ToArray());
		}
	}
}
