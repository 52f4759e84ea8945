using System;

namespace SelroLia.DOCs.Common.Extensions
{
	public static class EnumFlagsExtensions
	{
		/// <summary>
		/// True when the value and the flags share at least one set bit.
		/// </summary>
		public static bool HasAnyFlag<T>(this T value, T flags) where T : struct, Enum
		{
			return (Convert.ToUInt64(value) & Convert.ToUInt64(flags)) != 0;
		}
	}
}
