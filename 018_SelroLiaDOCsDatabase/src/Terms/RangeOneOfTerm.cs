/*
 * Turns a list of integers into a SQL condition on one field. A RangeCollection splits the values
 * into ranges and single elements, bounded by a minimum range size and a maximum range count.
 * GetText writes the ranges as BETWEEN clauses and the single elements as IN lists, all joined by
 * OR inside one pair of parentheses, with an optional NOT in front. GetValues expands everything
 * back into a set of integers, and Clone rebuilds a new term from that set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Collections;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.Database.Terms
{
    [DebuggerDisplay("RangeTerm: Elements={_rangeCollection.Elements.Count}; Ranges={_rangeCollection.Ranges.Count}")]
    public class RangeOneOfTerm : OneOfTerm
	{
		private RangeOneOfTerm(string fieldName, IEnumerable<int> values, int minRangeSize = _defaultMinRangeSize, int maxRangesCount = _defaultMaxRangesCount)
			: base(fieldName)
		{
			// A null or empty list throws here. TryCreateRangeOneOfTerm never lets an empty list
			// through unless minRangeSize is zero or less.
			if (values.IsNullOrEmpty())
			{
				throw new ArgumentException("Collection should contain elements", nameof(values));
			}

			_maxRangesCount = maxRangesCount;
			_minRangeSize = minRangeSize;

			_rangeCollection = new RangeCollection(values, _minRangeSize, _maxRangesCount);
		}

		public static bool TryCreateRangeOneOfTerm(string fieldName, IEnumerable values, out RangeOneOfTerm rangeOneOfTerm, bool not = false, int minRangeSize = _defaultMinRangeSize, int maxRangesCount = _defaultMaxRangesCount)
		{
			var asIntegerCollection = values as IEnumerable<int>;

			// Take stops once it has minRangeSize items, so a long list is not enumerated in full.
			// With the default of 10, a list of 9 ints is rejected. A list whose element type is
			// not int, such as a List<long>, fails the as-cast and is also rejected.
			if (asIntegerCollection != null && asIntegerCollection.Take(minRangeSize).Count() == minRangeSize)
			{
				rangeOneOfTerm = new RangeOneOfTerm(fieldName, asIntegerCollection, minRangeSize, maxRangesCount) { Not = not };
				return true;
			}

			rangeOneOfTerm = null;

			return false;
		}

		internal override bool GetText(DatabaseGateway database, StringBuilder builder)
		{
			builder.Append((Not ? "NOT " : string.Empty) + "( ");
			GetRangesText(builder);
			GetElementsText(database, builder);
			builder.AppendLine(" )");

			return true;
		}

		/// <summary>
		/// Ranges are inclusive at both ends. The HashSet merges any value that appears both as an
		/// element and inside a range.
		/// </summary>
		internal IReadOnlyCollection<int> GetValues()
		{
			var hashSet = new HashSet<int>(_rangeCollection.Elements);

			var ranges = _rangeCollection.Ranges;

			if (ranges.IsNullOrEmpty())
			{
				return hashSet;
			}

			foreach (var range in ranges)
			{
				for (int i = range.From; i <= range.To; i++)
				{
					hashSet.Add(i);
				}
			}

			return hashSet;
		}

		private void GetRangesText(StringBuilder builder)
		{
			var ranges = _rangeCollection?.Ranges;

			if (ranges.IsNullOrEmpty())
			{
				return;
			}

			var count = ranges.Count;

			var result = new List<string>(count);

			// The comment shows how many ranges were used out of the allowed maximum.
			var comment = $"/* {nameof(_rangeCollection.Ranges)} {count}/{_maxRangesCount} */";

			foreach (var range in ranges)
			{
				result.Add($"({Field} BETWEEN {range.From} AND {range.To})");
			}

			builder.Append(comment + " " + string.Join(" OR ", result));
		}

		private void GetElementsText(DatabaseGateway database, StringBuilder builder)
		{
			if (database == null)
			{
				throw new ArgumentNullException(nameof(database));
			}

			if (_rangeCollection.Elements.Count == 0)
			{
				return;
			}

			// If ranges were already written, the first IN list needs a leading OR. If there are
			// no ranges, only later lists get one.
			var hasChanged = _rangeCollection.Ranges.Count > 0;

			// Elements are split into chunks no larger than the server's IN-list limit. Each chunk
			// becomes its own IN clause, joined by OR.
			foreach (var segment in _rangeCollection.Elements.SplitBySegments(database.Features.MaxInListItemsCount))
			{
				var s = string.Join(", ", segment);

				if (hasChanged)
				{
					builder.Append(" OR ");
				}
				else
				{
					hasChanged = true;
				}

				string comment = segment.Count >= _minRangeSize ? $" /* count: {segment.Count} */" : string.Empty;
				builder.Append(Field + " IN" + comment + " (" + s + ")");
			}
		}

		public override object Clone()
		{
			// The ranges are not copied. The expanded values go back through a new
			// RangeCollection, which works out the ranges again.
			return new RangeOneOfTerm(Field, GetValues(), _minRangeSize, _maxRangesCount) { Not = Not, FixedForCloning = FixedForCloning };
		}

		#region Constants

		private const int _defaultMaxRangesCount = 5;
		private const int _defaultMinRangeSize = 10;

		#endregion

		#region Not Public Members

		private readonly int _maxRangesCount;
		private readonly int _minRangeSize;
		private readonly RangeCollection _rangeCollection;

		#endregion
	}
}
