/*
 * Splits count items into (offset, count) chunks no larger than Details.MaxInListItems. With a
 * limit of 1000, a count of 2500 gives (0,1000), (1000,1000), (2000,500). Any count up to the
 * limit, zero included, yields the single pair (0, count).
 */
using System.Collections.Generic;

namespace SelroLia.DOCs.SqlMapper.Databases
{
	public static class DatabaseExtensions
	{
		public static IEnumerable<(int offset, int count)> GetIntervals(this Database database, int count)
		{
			var packetSize = database.Details.MaxInListItems;

			if (count <= packetSize)
			{
				yield return (0, count);
				yield break;
			}

			var offset = 0;
			var currentCount = count;
			while (currentCount > 0)
			{
				if (currentCount > packetSize)
				{
					yield return (offset, packetSize);
					offset += packetSize;
					currentCount -= packetSize;
				}
				else
				{
					yield return (offset, currentCount);
					break;
				}
			}
		}
	}
}
