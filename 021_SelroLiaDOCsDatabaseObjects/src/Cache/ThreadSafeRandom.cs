using System;
using System.Threading;

namespace SelroLia.DOCs.DatabaseObjects.Cache
{
	/// <summary>
	/// Random numbers for cache life times, safe to use from any thread: each thread has its own
	/// generator, seeded from a shared one so that threads started together do not get the same
	/// sequence.
	/// </summary>
	internal static class ThreadSafeRandom
	{
		private static readonly Random _seeds = new Random();

		private static readonly ThreadLocal<Random> _random = new ThreadLocal<Random>(() =>
		{
			lock (_seeds)
				return new Random(_seeds.Next());
		});

		/// <summary>
		/// A number from <paramref name="minValue"/> (included) to <paramref name="maxValue"/> (excluded).
		/// </summary>
		public static int Next(int minValue, int maxValue) => _random.Value.Next(minValue, maxValue);
	}
}
