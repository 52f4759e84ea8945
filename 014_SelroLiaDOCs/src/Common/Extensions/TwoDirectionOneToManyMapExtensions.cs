/*
 * Maps each element of each group to its whole group, itself included. An element found in two
 * groups yields two pairs.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.DataStructures;

namespace SelroLia.DOCs.Common.Extensions
{
	public static class TwoDirectionOneToManyMapExtensions
	{
		public static TwoDirectionOneToManyMap<T, T> ToOneToManyMap<T>( this IEnumerable<ICollection<T>> items )
		{
			return new TwoDirectionOneToManyMap<T, T>( items.SelectMany(x =>x.Select(y =>new KeyValuePair<T, IEnumerable<T>>(y, x) )) );
		}
	}
}
