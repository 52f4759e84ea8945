using System.Collections.Generic;

namespace SelroLia.DOCs.Common.Extensions
{
	public static class OneOfExtensions
	{
		/// <summary>
		/// Whether the value equals one of the given values (default equality).
		/// </summary>
		public static bool OneOf<T>(this T value, params T[] values)
		{
			if (values == null)
				return false;

			var comparer = EqualityComparer<T>.Default;
			foreach (T item in values)
			{
				if (comparer.Equals(value, item))
					return true;
			}

			return false;
		}

		/// <summary>
		/// Whether the value equals none of the given values.
		/// </summary>
		public static bool NotOneOf<T>(this T value, params T[] values) => !value.OneOf(values);
	}
}
