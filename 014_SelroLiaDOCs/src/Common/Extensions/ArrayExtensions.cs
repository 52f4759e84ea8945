using System;

namespace SelroLia.DOCs.Common.Extensions
{
	public static class ArrayExtensions
	{
		/// <summary>
		/// A new array with the items of <paramref name="first"/> followed by those of
		/// <paramref name="second"/>; a null array counts as empty.
		/// </summary>
		public static T[] Merge<T>(this T[] first, T[] second)
		{
			if (first == null || first.Length == 0)
				return second == null ? Array.Empty<T>() : (T[])second.Clone();
			if (second == null || second.Length == 0)
				return (T[])first.Clone();

			var result = new T[first.Length + second.Length];
			Array.Copy(first, result, first.Length);
			Array.Copy(second, 0, result, first.Length, second.Length);
			return result;
		}
	}
}
