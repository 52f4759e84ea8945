/*
 * Opens a short-lived profiler client to an application server and uses it either to fetch a
 * diagnostics report or to time repeated upload and download calls. Both static entry points
 * create a NetworkProfiler inside a using block, call CreateService to resolve the address and
 * build the client, then call remote methods on _service. Dispose, or else the finalizer,
 * unregisters and closes the channel.
 */
using System;
using System.Diagnostics;
using System.IO;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.DatabaseToolkit.Services;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Services;
using SelroLia.DOCs.Server.Profiler.NetworkDiagnostics;
using SelroLia.DOCs.Data.NetworkDiagnostics;
using DiagnosticsResult = SelroLia.DOCs.Server.Profiler.NetworkDiagnostics.DiagnosticsResult;

namespace SelroLia.DOCs.Server.Profiler
{
	public sealed class NetworkProfiler : IDisposable
	{
		private ProfilerClient _service;
		public string ServerName { get; private set; }

		#region private methods
		/// <summary>
		/// Resolves the address with the default application server port and rewrites server to the
		/// resolved address. communication is overridden only when the address names a mode.
		/// Returns the server name with instance.
		/// </summary>
		internal static string GetServerAddress(ref CommunicationMode communication, ref string server)
		{
			ServiceSpecification specification = ServiceManager.AnalyzeAddress(server, "App", ServerDefaultPort.ApplicationServer);
			server = specification.Address;

			if (specification.Communication.HasValue)
				communication = specification.Communication.Value;

			return specification.ServerNameWithInstance;
		}

		private void CreateService(
			string serverName,
			string userName,
			CommunicationMode communication,
			DataSerializerAlgorithm dataSerializer,
			CompressionAlgorithm compression)
		{
			// serverName now holds the resolved address used by the client settings, while
			// ServerName keeps the name with instance.
			ServerName = GetServerAddress(ref communication, ref serverName);

			ClientSettings settings = new ClientSettings(
				serverName, 
				communication, 
				dataSerializer, 
				compression,
                DateTimeKind.Unspecified,
                DateTimeKind.Unspecified, 
				(ITrafficMeter)null,
				(System.Net.IWebProxy)null,
				userName == null, 
				serverName,
				10);

			_service = ServiceManager.Create<ProfilerClient>(settings);

			// Every remote call made through this profiler is bounded by the short operation
			// timeout.
			_service.Channel.OperationTimeout = ServiceTimeouts.Short;
		}

		/// <summary>
		/// After the first run _service is null, so repeated calls return at once. Unregister runs
		/// before the channel is closed.
		/// </summary>
		private void Close()
		{
			if (_service == null)
				return;

			try
			{
				_service.Unregister();
				_service.Channel.Close();
			}
			catch
			{
				// В случае ошибки, все равно закрываемся.
			}

			_service = null;
		}
		#endregion

		public void Dispose()
		{
			Close();

			// Cleanup has already run, so the finalizer is skipped.
			GC.SuppressFinalize(this);
		}

		~NetworkProfiler()
		{
			Close();
		}

		public static DiagnosticsResult GetDiagnosticsInfo(string serverName)
		{
			DiagnosticsOptions diagnosticsOptions = new DiagnosticsOptions() {ClientVersion = "18.0.3.0", ContractVersion = 15000,
	        Host = Environment.MachineName};
			// Any failure, such as a connection error or timeout, yields a DiagnosticsResult built
			// from null instead of an exception.
			try
			{
				using (var np = new NetworkProfiler())
				{
					np.CreateService(serverName, null, DataFormatterSettings.DefaultCommunicationMode, DataFormatterSettings.DefaultDataSerializerAlgorithm, DataFormatterSettings.DefaultCompressionAlgorithm);
					var diagnosticsResult = np._service.GetDiagnosticsInfo(diagnosticsOptions);
					return new DiagnosticsResult(diagnosticsResult);
				}
			}
			catch
			{
				return new DiagnosticsResult(null);
			}
		}

		/// <summary>
		/// Unlike GetDiagnosticsInfo, exceptions from connecting or from remote calls reach the
		/// caller, although the using block still closes the client.
		/// </summary>
		public static SpeedTestResults SpeedTest (SpeedTestSetting speedTestSetting)
		{
			var result = new SpeedTestResults(speedTestSetting);
			using (var np = new NetworkProfiler())
			{
				var timer = new Stopwatch();

				// One random buffer of DataSize bytes is reused for every upload, and the server
				// is told the same size before the loop.
				byte[] data = new byte[speedTestSetting.DataSize];
                Random r = new Random(DateTime.Now.Millisecond);

				np.CreateService(speedTestSetting.TcpAddress, null, DataFormatterSettings.DefaultCommunicationMode, DataFormatterSettings.DefaultDataSerializerAlgorithm, DataFormatterSettings.DefaultCompressionAlgorithm);
				r.NextBytes(data);
				np._service.SpeedTestInitialize(speedTestSetting.DataSize);

				// Each repeat adds an upload test and then a download test, so Repeats = 3 adds
				// six. With Repeats = 0, no tests are added.
				for (int i = 0; i < speedTestSetting.Repeats; i++)
				{
					var uploadResult = new SpeedTestResult(SpeedTestDirection.Upload);
					// Restart zeroes and starts the stopwatch, so each elapsed time covers only
					// the single remote call that follows.
					timer.Restart();
					np._service.UploadTest(data);
					uploadResult.EllapsedTime = timer.Elapsed;
					result.AddTest(uploadResult);

					var downloadResult = new SpeedTestResult(SpeedTestDirection.Download);
					timer.Restart();
					np._service.DownloadTest();
					downloadResult.EllapsedTime = timer.Elapsed;
					result.AddTest(downloadResult);
				}
			}
			return result;
		}
	}
}
