/*
 * Orders strings in natural order by treating each one as alternating runs of ASCII digits and
 * non-digit text. CompareMixed takes the leading run of each string on every pass and compares
 * digit runs by integer value. It compares text runs by string.Compare and then by length, and
 * stops at the first difference. ExtendedString supplies the run boundaries, and the ascending
 * flag reverses every non-zero result.
 */
using System;

namespace SelroLia.Reporting.Bom
{
	// Методы для сравнения строк
	public static class CompareHelper
	{
		/// <summary>
		/// Метод сравнивает две строки всеми возможными способами
		/// </summary>
		/// <param name="left">Первая строка</param>
		/// <param name="right">Вторая строка</param>
		/// <param name="ascending">Порядок сортировки</param>
		public static int CompareMixed(string left, string right, bool ascending)
		{
			// Each pass removes one equal run from both strings. For example, "item9" and "item10"
			// match on "item", then 9 < 10 decides, so "item9" sorts first when ascending.
			while (left.Length != 0 && right.Length != 0)
			{
				// получаем символ первой строки
				char leftChar = left[0];
				// получаем символ второй строки
				char rightChar = right[0];

				if (leftChar >= '0' && leftChar <= '9' && rightChar >= '0' && rightChar <= '9')
				{
					// The first character is a digit here, so the index is never 0. A result of -1
					// means the whole string is digits, so all of it is parsed. A run too long for
					// int fails TryParse and counts as 0.
					int leftI = left.IndexOfNotNumber();
					int leftNumber = 0;

					if (leftI > 0)
					{
						int.TryParse(left.Substring(0, leftI), out leftNumber);
					}
					else
					{
						int.TryParse(left, out leftNumber);
					}

					int rightI = right.IndexOfNotNumber();
					int rightNumber = 0;

					if (rightI > 0)
					{
						int.TryParse(right.Substring(0, rightI), out rightNumber);
					}
					else
					{
						int.TryParse(right, out rightNumber);
					}

					if (leftNumber != rightNumber)
					{
						if (ascending)
						{
							return leftNumber < rightNumber ? -1 : 1;
						}
						else
						{
							return rightNumber < leftNumber ? -1 : 1;
						}
					}

					// Equal values such as "007" and "7" count as the same run, and the loop goes
					// on to what follows.
					left = leftI == -1 ? string.Empty : left.Substring(leftI);
					right = rightI == -1 ? string.Empty : right.Substring(rightI);
				}
				else
				{
					int leftI = left.IndexOfNumber();
					int rightI = right.IndexOfNumber();

					string leftString = leftI == -1 ? left : left.Substring(0, leftI);
					string rightString = rightI == -1 ? right : right.Substring(0, rightI);

					// A run is empty when that side starts with a digit and the other does not.
					// When ascending, the side that starts with a digit sorts first, so "5a" comes
					// before "a".
					if (leftString.Length == 0 || rightString.Length == 0)
					{
						if (ascending ? leftString.Length == 0 : rightString.Length == 0)
						{
							return -1;
						}
						else
						{
							return 1;
						}
					}

					// сравниваем строки

					int stringResult = string.Compare(leftString, 0, rightString, 0, Math.Min(leftString.Length, rightString.Length));

					if (stringResult != 0)
					{
						if (ascending)
						{
							return stringResult < 0 ? -1 : 1;
						}
						else
						{
							return stringResult > 0 ? -1 : 1;
						}
					}

					// сравниваем строки по длине текстовой части
					if (leftString.Length != rightString.Length)
					{
						if (ascending)
						{
							return leftString.Length < rightString.Length ? -1 : 1;
						}
						else
						{
							return rightString.Length < leftString.Length ? -1 : 1;
						}
					}

					left = leftI != -1 ? left.Substring(leftI) : string.Empty;
					right = rightI != -1 ? right.Substring(rightI) : string.Empty;
				}
			}

			// A string that runs out first sorts first when ascending.
			if (left.Length == 0 && right.Length == 0)
			{
				return 0;
			}

			if (ascending ? left.Length == 0 : right.Length == 0)
			{
				return -1;
			}

			return 1;
		}
	}

	/// <summary>
	/// Only ASCII '0'–'9' count as digits here, as in CompareMixed.
	/// </summary>
	internal static class ExtendedString
	{
		/// <summary>
		/// Returns the index of the first ASCII digit, or -1 when there is none. IndexOfNotNumber
		/// mirrors it and gives the first non-digit.
		/// </summary>
		public static int IndexOfNumber(this string value)
		{
			for (int i = 0; i < value.Length; i++)
			{
				char c = value[i];

				if (c >= '0' && c <= '9')
				{
					return i;
				}
			}

			return -1;
		}

		public static int IndexOfNotNumber(this string value)
		{
			for (int i = 0; i < value.Length; i++)
			{
				char c = value[i];

				if (c < '0' || c > '9')
				{
					return i;
				}
			}

			return -1;
		}
	}
}
