using System.Collections.Generic;

namespace SelroLia.DOCs.SqlMapper.Internal
{
	internal static class NullableListExtensions
	{
		/// <summary>
		/// The values that are not null, in their order; an IN list has no place for NULL.
		/// </summary>
		public static List<T> ToNotNull<T>(this List<T?> values) where T : struct
		{
			var result = new List<T>(values.Count);
			foreach (T? value in values)
			{
				if (value.HasValue)
					result.Add(value.Value);
			}

			return result;
		}
	}
}
