/*
 * Gives AggressiveInlining the shorter name HotPath, for use in MethodImpl attributes.
 */
using System.Runtime.CompilerServices;

namespace SelroLia.DOCs.Common.Helpers
{
	public static class Flags
	{
		public const MethodImplOptions HotPath = MethodImplOptions.AggressiveInlining;
	}
}
