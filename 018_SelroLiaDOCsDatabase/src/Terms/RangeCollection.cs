using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.Database.Terms
{
	/// <summary>
	/// Splits a set of integers into runs of consecutive values (written as BETWEEN) and the
	/// single values left over (written as IN lists). Only runs of at least minRangeSize values
	/// become ranges, and at most maxRangesCount of them, the longest first.
	/// </summary>
	internal class RangeCollection
	{
		/// <summary>
		/// A run of consecutive values; both bounds are inclusive.
		/// </summary>
		internal struct Range
		{
			public Range(int from, int to)
			{
				From = from;
				To = to;
			}

			public int From { get; }

			public int To { get; }

			public int Length => To - From + 1;
		}

		public RangeCollection(IEnumerable<int> values, int minRangeSize, int maxRangesCount)
		{
			if (values == null)
			{
				throw new ArgumentNullException(nameof(values));
			}

			var sorted = values.Distinct().OrderBy(v => v).ToList();

			// Runs of consecutive values in ascending order.
			var runs = new List<Range>();
			for (int i = 0; i < sorted.Count;)
			{
				int j = i;
				while (j + 1 < sorted.Count && sorted[j + 1] == sorted[j] + 1)
				{
					j++;
				}

				runs.Add(new Range(sorted[i], sorted[j]));
				i = j + 1;
			}

			var ranges = runs
				.Where(r => minRangeSize > 0 && r.Length >= minRangeSize)
				.OrderByDescending(r => r.Length)
				.ThenBy(r => r.From)
				.Take(Math.Max(maxRangesCount, 0))
				.OrderBy(r => r.From)
				.ToList();

			Ranges = ranges;
			Elements = sorted.Where(v => !ranges.Any(r => v >= r.From && v <= r.To)).ToList();
		}

		/// <summary>
		/// Runs written as BETWEEN, in ascending order.
		/// </summary>
		public IReadOnlyList<Range> Ranges { get; }

		/// <summary>
		/// Values outside every range, in ascending order.
		/// </summary>
		public IReadOnlyList<int> Elements { get; }
	}
}
