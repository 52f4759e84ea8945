/*
 * Collects speed test runs for one setting and notifies that setting's callback as each run is
 * added.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using SelroLia.DOCs.Data.NetworkDiagnostics;

namespace SelroLia.DOCs.Server.Profiler.NetworkDiagnostics
{
	public class SpeedTestResults
	{
		public SpeedTestResults(SpeedTestSetting speedTestSetting)
		{
			SpeedTestSetting = speedTestSetting;
		}

		public SpeedTestSetting SpeedTestSetting { get; private set; }

		public List<SpeedTestResult> Results { get; } = new List<SpeedTestResult>();

		internal void AddTest(SpeedTestResult speedTest)
		{
			// The callback runs before the append, so Results does not yet hold this test during
			// the call.
			SpeedTestSetting.CallBack?.Invoke(speedTest);

			Results.Add(speedTest);
		}
	}
}
