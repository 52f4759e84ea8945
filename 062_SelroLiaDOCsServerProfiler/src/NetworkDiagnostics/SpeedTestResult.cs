/*
 * Records one speed test run: its direction, a start time taken from local time at construction,
 * and an elapsed time that only this assembly can set.
 */
using System;
using System.Collections.Concurrent;
using SelroLia.DOCs.Data.NetworkDiagnostics;

namespace SelroLia.DOCs.Server.Profiler.NetworkDiagnostics
{
	public class SpeedTestResult
	{
		public SpeedTestResult(SpeedTestDirection direction)
		{
			Direction = direction;

			Start = DateTime.Now;
		}

		public DateTime Start { get; }

		public TimeSpan EllapsedTime { get; internal set; }

		public SpeedTestDirection Direction { get; }
	}
}
