/*
 * Search limits for TimeFillCalculator: after 4,320 searched hours (180 days), a filled share
 * below 0.1 ends the search.
 */
using System;

namespace SelroLia.DOCs.Model.Optimization.Common
{
	public class TimeFillOptions
	{
		public readonly TimeSpan MinRangeForStatictics = TimeSpan.FromHours( 6 * 30 * 24 );
		public readonly double MinimalSchedulerDensity = 0.1;

		public static readonly TimeFillOptions Default = new TimeFillOptions();
	}
}
