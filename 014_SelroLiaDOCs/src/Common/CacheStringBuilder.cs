using System;
using System.Text;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// Hands out one reusable StringBuilder per thread. GetBuilder returns the cached, cleared
	/// builder (or a new one when it is taken or too large), GetString returns the text and puts
	/// the builder back for the next caller on the same thread.
	/// </summary>
	public static class CacheStringBuilder
	{
		private const int MaxCachedCapacity = 4096;

		[ThreadStatic]
		private static StringBuilder _cached;

		public static StringBuilder GetBuilder(int capacity = 256)
		{
			StringBuilder builder = _cached;
			if (builder != null && capacity <= builder.Capacity)
			{
				_cached = null;
				builder.Clear();
				return builder;
			}

			return new StringBuilder(capacity);
		}

		public static string GetString(this StringBuilder builder)
		{
			string result = builder.ToString();
			if (builder.Capacity <= MaxCachedCapacity)
				_cached = builder;

			return result;
		}
	}
}
