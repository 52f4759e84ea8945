/*
 * Hosts the caching file server as one service instance per process. The constructor records the
 * service name and publishes the instance in a static field. Start loads configuration, registers
 * data, brings up the RPC service hosts and creates the checksum cache, and Stop shuts the hosts
 * down and ends logging. Other classes reach the configuration and checksum cache through the
 * static Config and Checksums properties, which read from that single instance, so they work only
 * after the constructor has run. Process-wide handlers log unhandled exceptions and unobserved
 * task exceptions.
 */
using System;

using NLog;

using SelroLia.DOCs.CachingFileServerConfig;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.FileServer.Contract;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.Server.Common;
using SelroLia.DOCs.Server.Common.Hosting;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.CachingFileServer
{
	internal class CachingFileServerService : IServiceImplementation
	{
		/// <summary>
		/// Set at the end of the constructor and never cleared; the static accessors dereference
		/// it, so they throw if no instance exists yet.
		/// </summary>
		static CachingFileServerService _instance;

		readonly string _serviceName;

		ServerContainment _server;

		ChecksumCache _checksums;

		#region Config

		/// <summary>
		/// Holds the defaults of a new configuration object until Load runs in Start.
		/// </summary>
		readonly CachingFileServerConfiguration _config = new CachingFileServerConfiguration();

		public static CachingFileServerConfiguration Config => _instance._config;

		#endregion

		public CachingFileServerService(string serviceName)
		{
			// A second construction in the same process is rejected before any state changes.
			if (_instance != null)
				throw new InvalidOperationException("Only one instance of SelroLia.DOCs.CachingFileServerService is allowed");

			ProductConfiguration.SetCurrentThreadCulture();

			// Any failure in this block is swallowed, so _instance is still published below and
			// _serviceName may stay null.
			try
			{
				CachingFileServerConfiguration config = new CachingFileServerConfiguration();
				config.Load();

				_serviceName = serviceName;
			}
			catch
			{
			}

			_instance = this;
		}

		public static ChecksumCache Checksums => _instance._checksums;

		#region IServiceImplementation Members

		public void Dispose()
		{
			_checksums?.Dispose();
			_server?.Dispose();
		}

		public void Start()
		{
			try
			{
				ProductConfiguration.SetCurrentThreadCulture();

				AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
				System.Threading.Tasks.TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;

				// Loaded before the hosts are initialized and before the startup message reads
				// Config.Port.
				_config.Load();

				RegisterData.Register();

				_server = CachingFileServiceHostsInitializer.InitializeServiceHosts();

				// The checksum cache is created only after the service hosts are initialized.
				_checksums = new ChecksumCache();

				NLog.Info(string.Format(Strings.Texts.CachingFileServerStarted, @"\\" + Environment.MachineName + @"\'" + _serviceName + @"'", Config.Port));
			}
			catch (Exception e)
			{
				NLog.Info(e, e.Message);
				// Only the original message text is carried over; the exception itself is logged
				// above but not attached as an inner exception.
				throw new CachingFileServerServiceException(string.Format(Strings.Texts.CachingFileServerInitailizationError + e.Message));
			}
		}

		public void Stop()
		{
			try
			{
				ProductConfiguration.SetCurrentThreadCulture();

				NLog.Info("Stopping services hosts");

				// Blocks until the asynchronous shutdown completes; a failure is logged below and
				// not rethrown, so the stop message and logging shutdown still run.
				_server.ShutdownAsync().Wait();

				NLog.Info("Services successfully stopped");
			}
			catch (Exception e)
			{
				NLog.Info(e, Strings.Texts.CachingFileServerStopError + e.Message);
			}

			NLog.Info(@"'" + _serviceName + @"' : " + Strings.Texts.CachingFileServerStoped);
			// Called last so that the final stop message is still written.
			NLogHelper.EndWork();
		}

		public string GetConsoleTitle()
		{
			string name = "CachingFileServer";
			string instanceName = ProductConfiguration.GetSetupInstanceName();
			if (!string.IsNullOrWhiteSpace(instanceName))
			{
				name += " [" + instanceName + "]";
			}
			// With instance name A and port 8080 this gives "CachingFileServer [A] Port: 8080 ..."
			// followed by the framework info and a Ctrl+L hint.
			return name + string.Format(" Port: {0} {1} | Нажмите Ctrl+L для очистки окна", Config.Port, FrameworkInfoManager.GetInfo());
		}

		#endregion

		internal static readonly Logger NLog = NLogHelper.Log;

		private void OnUnhandledException(object sender, UnhandledExceptionEventArgs args)
		{
			NLog.Error(args.ExceptionObject as Exception, "UnhandledException");
		}

		private void OnUnobservedTaskException(object sender, System.Threading.Tasks.UnobservedTaskExceptionEventArgs args)
		{
			NLog.Error(args.Exception, "UnobservedTaskException");
			// Marks the exception as observed after logging it, so the runtime does not escalate
			// it.
			args.SetObserved();
		}
	}
}
