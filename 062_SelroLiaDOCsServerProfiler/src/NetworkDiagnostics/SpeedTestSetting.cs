/*
 * Defines the speed test directions and the caller-set test parameters: target endpoint, data
 * size, repeat count and a per-test callback.
 */
using System;
using System.Collections.Concurrent;
using SelroLia.DOCs.Data.NetworkDiagnostics;

namespace SelroLia.DOCs.Server.Profiler.NetworkDiagnostics
{
	public enum SpeedTestDirection
	{
		Download,
		Upload,
		Duplex
	}

	public class SpeedTestSetting
	{
		public string IPAddress { get; set; } = null;
		public int Port { get; set; } = 0;

		public int DataSize { get; set; } = 0;
		public int Repeats { get; set; } = 0;


		public Action<SpeedTestResult> CallBack { get; set; }

		public string TcpAddress => $"{IPAddress}:{Port}";
	}
}
