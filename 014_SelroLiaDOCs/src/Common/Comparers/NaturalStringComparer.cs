using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Common.Comparers
{
	/// <summary>
	/// Compares strings with their runs of digits taken as numbers, so "a2" sorts before "a10"
	/// (the order of StrCmpLogicalW); letters compare without regard to case.
	/// </summary>
	public sealed class NaturalStringComparer : IComparer<string>
	{
		public static readonly NaturalStringComparer Instance = new NaturalStringComparer();

		public int Compare(string x, string y)
		{
			if (ReferenceEquals(x, y))
				return 0;
			if (x == null)
				return -1;
			if (y == null)
				return 1;

			int i = 0, j = 0;
			while (i < x.Length && j < y.Length)
			{
				if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
				{
					int startX = i, startY = j;
					while (i < x.Length && char.IsDigit(x[i]))
						i++;
					while (j < y.Length && char.IsDigit(y[j]))
						j++;

					string numberX = x.Substring(startX, i - startX).TrimStart('0');
					string numberY = y.Substring(startY, j - startY).TrimStart('0');
					// A longer number (without leading zeros) is the greater one.
					int result = numberX.Length.CompareTo(numberY.Length);
					if (result == 0)
						result = string.CompareOrdinal(numberX, numberY);
					if (result != 0)
						return result;
					continue;
				}

				int compare = string.Compare(x, i, y, j, 1, StringComparison.CurrentCultureIgnoreCase);
				if (compare != 0)
					return compare;
				i++;
				j++;
			}

			return (x.Length - i).CompareTo(y.Length - j);
		}
	}
}
