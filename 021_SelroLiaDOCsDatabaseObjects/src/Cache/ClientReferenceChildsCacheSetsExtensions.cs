/*
 * Keeps sets of integer ids as a flat list of inclusive ranges stored in pairs, so indexes 0 and 1
 * hold the first range's min and max, indexes 2 and 3 the next, and so on in ascending order.
 * BinarySetIndex finds the pair holding a value, and AddToSet and RemoveFromSet use it to grow,
 * merge, shrink or split ranges in place. SetInt holds one pending range and pours it into such a
 * list through AddToSet.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using SelroLia.DOCs.Common.Collections;

namespace SelroLia.DOCs.DatabaseObjects.Cache
{
	/// <summary>
	/// One pending id range plus its child info and a delta; only Min..Max reaches the list.
	/// </summary>
	[DebuggerDisplay("{Min}..{Max}; {HasChildren}; {Delta}")]
	sealed class SetInt
	{
		public int Min { get; set; }
		public int Max { get; set; }
		public ObjectChildInfo HasChildren { get; set; }
		public int Delta { get; set; }

		/// <summary>
		/// A range of 0..0 with no child info and zero Delta counts as empty, so MoveToSetsList
		/// skips it.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				return
					Min == 0 &&
					Max == 0 &&
					HasChildren == ObjectChildInfo.None &&
					Delta == 0;
			}
		}

		public void Clear()
		{
			Min = 0;
			Max = 0;
			HasChildren = ObjectChildInfo.None;
			Delta = 0;
		}

		public SetInt()
		{
		}

		public SetInt(int min, int max, ObjectChildInfo hasChildren, int delta = 0)
		{
			Init(min, max, hasChildren, delta);
		}

		public void Init(int min, int max, ObjectChildInfo hasChildren, int delta = 0)
		{
			Min = min;
			Max = max;
			HasChildren = hasChildren;
			Delta = delta;
		}

		/// <summary>
		/// Adds each id from Min to Max one at a time, then clears, so a second call adds nothing.
		/// </summary>
		public void MoveToSetsList(List<Int32> setsList, bool sortList)
		{
			if (IsEmpty)
			{
				return;
			}

			for (int id = Min; id <= Max; id++)
			{
				setsList.AddToSet(id, sortList);
			}

			Clear();
		}
	}

	static class SetsExtensions
	{
		internal static bool BinaryExists(this IList<Int32> sets, int value)
		{
			return sets.BinarySetIndex(value) >= 0;
		}

		/// <summary>
		/// Returns the even index of the pair whose range holds value, or -1; any list with fewer
		/// than two entries always gives -1.
		/// </summary>
		internal static int BinarySetIndex(this IList<Int32> sets, int value)
		{
			if (sets == null || sets.Count < 2 || value < sets[0] || value > sets[sets.Count - 1])
			{
				return -1;
			}

			var setsCount = sets.Count;
			var i = 0;
			var j = setsCount - 1;
			// For an even count, j becomes the count itself, an exclusive upper bound.
			if (j % 2 != 0)
			{
				// тут списки всегда четные - если на входе был нечетный список - он уже на входе был неправилен.
				j++;
			}

			while (i < j)
			{
				int index = i + (j - i) / 2;

				// Rounds down to a pair start, e.g. [1,3,5,7] with value 6: i=0, j=4, index 2, and
				// 5..7 holds 6.
				if (index % 2 != 0)
				{
					index--;
				}

				if (index >= 0 && index < setsCount && value >= sets[index] && index < setsCount - 1 && value <= sets[index + 1])
				{
					return index;
				}

				if (index >= 0 && index < setsCount && value <= sets[index])
				{
					j = index;
				}
				else
				{
					i = index + 2;
				}
			}

			if (j >= 0 && j < setsCount && sets[j] >= value && j < setsCount - 1 && sets[j + 1] <= value)
			{
				return j;
			}

			return -1;
		}

		internal static void AddToSet(this IList<Int32> sets, int value, bool sortList)
		{
			var index = sets.BinarySetIndex(value);
			if (index >= 0)
			{
				return;
			}

			var added_to_sets1 = false;
			var added_to_setsN = false;
			var value_m1 = value - 1;
			index = sets.BinarySetIndex(value_m1);
			if (index >= 0)
			{
				// Moves to the found pair's max; the range is extended only if it ends exactly at
				// value-1.
				index++;
				if (sets[index] == value_m1)
				{
					sets[index] = value;
					added_to_sets1 = true;
				}
			}

			var value_p1 = value + 1;
			index = sets.BinarySetIndex(value_p1);
			// Here index is a pair start, so a range beginning at value+1 is extended down to
			// value.
			if (index >= 0 && sets[index] == value_p1)
			{
				sets[index] = value;
				added_to_setsN = true;

				// Both neighbours now meet at value, so the two pairs become one.
				if (added_to_sets1)
				{
					// E.g. [1,3,5,7] adding 4 gives [1,4,4,7], and removing the inner 4s leaves
					// [1,7].
					sets.RemoveAt(index);
					sets.RemoveAt(index - 1);
				}
			}

			// Only positive values start a new single-value pair, appended at the end.
			if (!added_to_sets1 && !added_to_setsN && 0 < value)
			{
				var last = sets.Count > 0 ? sets[sets.Count - 1] : 0;

				sets.Add(value);
				sets.Add(value);

				// Sorting the flat values keeps pairs intact because ranges don't overlap.
				if (sortList && last > value)
				{
					if (sets is List<int> list)
					{
						list.Sort();
					}
					else if (sets is int[] array)
					{
						Array.Sort(array);
					}
				}
			}
		}

		internal static void RemoveFromSet(this List<int> sets, int value, ConcurrentHashSet<int> items, bool addNegative)
		{
			var index = sets.BinarySetIndex(value);
			if (index < 0)
			{
				return;
			}

			var min = sets[index];
			var max = sets[index + 1];

			if (min == max)
			{
				sets.RemoveRange(index, 2);
			}
			else if (max - min == 1)
			{
				var last = min == value ? sets[index + 1] : sets[index];

				if (last != 0)
				{
					if (addNegative)
					{
						last = -last;
					}

					items.RemoveAdd(-last, last);
				}

				sets.RemoveRange(index, 2);
			}
			else if (value == min)
			{
				sets[index] = min + 1;
			}
			else if (value == min + 1)
			{
				sets[index] = min + 2;

				if (min != 0)
				{
					if (addNegative)
					{
						min = -min;
					}

					items.RemoveAdd(-min, min);
				}
			}
			else if (value == max - 1)
			{
				sets[index + 1] = max - 2;

				if (max != 0)
				{
					if (addNegative)
					{
						max = -max;
					}

					items.RemoveAdd(-max, max);
				}
			}
			else if (value == max)
			{
				sets[index + 1] = max - 1;
			}
			else
			{
				// A value strictly inside splits the range, e.g. [1,9] removing 5 gives [1,4,6,9].
				sets.InsertRange(index + 1, new[] { value - 1, value + 1 });
			}
		}
	}
}
