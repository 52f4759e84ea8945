using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.SqlMapper.Internal
{
	/// <summary>
	/// Helpers shared by the providers.
	/// </summary>
	internal static class CommonHelper
	{
		/// <summary>
		/// The members of availableValues whose bits are all set in flags, in the order of
		/// availableValues; zero members are never returned.
		/// </summary>
		public static List<T> GetEnumItems<T>(T flags, IEnumerable<T> availableValues)
			where T : Enum
		{
			var result = new List<T>();
			ulong bits = Convert.ToUInt64(flags);
			foreach (var value in availableValues)
			{
				ulong item = Convert.ToUInt64(value);
				if (item != 0 && (bits & item) == item)
					result.Add(value);
			}

			return result;
		}
	}
}
