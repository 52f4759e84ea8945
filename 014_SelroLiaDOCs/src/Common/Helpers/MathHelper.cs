/*
 * Two integer helpers: Euclid's remainder loop for the greatest common divisor, and Cantor pairing
 * that maps two integers to one.
 */
namespace SelroLia.DOCs.Common.Helpers
{
	using System.Runtime.CompilerServices;

	public static class MathHelper
	{
		public static int Gcd(int x, int y)
		{
			// Gcd(12, 18) steps through (18, 12), (12, 6), (6, 0) and returns 6.
			while (y != 0)
			{
				// NOTE: обмен (x, y)
				var t = x % y;
				x = y;
				y = t;
			}

			return x;
		}

		/// <summary>
		/// Read https://letmegooglethat.com/?q=Cantor+pairing+function
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int Combine(int a, int b)
		{
			// Combine(1, 2) = 3 * 4 / 2 + 1 = 7.
			return (a + b) * (a + b + 1) / 2 + a;
		}
	}
}
