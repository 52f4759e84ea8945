using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Common.Extensions
{
	/// <summary>
	/// Splitting of a sequence into consecutive parts of a fixed size, e.g. to keep the number of
	/// ids of one query or one server request bounded.
	/// </summary>
	public static class SegmentsExtensions
	{
		/// <summary>
		/// Consecutive segments of segmentSize items in the order of the sequence; the last one
		/// holds the rest and is shorter. An empty sequence gives no segments. The sequence is read
		/// lazily, one segment at a time.
		/// </summary>
		public static IEnumerable<IReadOnlyList<T>> SplitBySegments<T>(this IEnumerable<T> items, int segmentSize)
		{
			if (items == null)
				throw new ArgumentNullException(nameof(items));
			if (segmentSize <= 0)
				throw new ArgumentOutOfRangeException(nameof(segmentSize));

			return Split(items, segmentSize);
		}

		private static IEnumerable<IReadOnlyList<T>> Split<T>(IEnumerable<T> items, int segmentSize)
		{
			var segment = new List<T>(segmentSize);
			foreach (T item in items)
			{
				segment.Add(item);
				if (segment.Count == segmentSize)
				{
					yield return segment;
					segment = new List<T>(segmentSize);
				}
			}

			if (segment.Count > 0)
				yield return segment;
		}
	}
}
