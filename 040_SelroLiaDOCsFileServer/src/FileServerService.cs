/*
 * Hosts the file server as a single-instance service. The constructor registers the one instance.
 * Start loads configuration, registers data, starts the service hosts and creates the checksum
 * cache. Stop shuts the hosts down and ends logging. The static Checksums and Config accessors
 * read that instance, so the constructor must have run first, and Checksums stays null until Start
 * reaches it. Start also attaches process-wide exception handlers so errors that would otherwise
 * be lost still reach the log.
 */
using System;
using System.Threading.Tasks;

using NLog;
using RPC = SelroLia.DOCs.RPC;
using Logging = SelroLia.DOCs.Server.Common.Logging;
using StringsTexts = SelroLia.DOCs.ServerResources.Strings.Texts;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.FileServer.Contract;
using SelroLia.DOCs.FileServerConfig;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.Server.Common.Hosting;

namespace SelroLia.DOCs.FileServer
{
	internal class FileServerService : IServiceImplementation, IDisposable
	{
		internal static readonly Logger NLog = NLogHelper.Log;

		private static FileServerService _instance;
		private readonly string _serviceName;
		private readonly FileServerConfiguration _config = new FileServerConfiguration();
		private ChecksumCache _checksums;
		private ServerContainment _server;

		internal FileServerService (string serviceName)
		{
			// A second construction in the same process throws, because the static accessors can
			// point at only one instance.
			if (_instance != null)
			{
				throw new InvalidOperationException("Only one instance of SelroLia.DOCs.FileServerService is allowed");
			}

			ProductConfiguration.SetCurrentThreadCulture();
			_serviceName = serviceName;
			_instance = this;
		}

		public static ChecksumCache Checksums => _instance._checksums;

		public static FileServerConfiguration Config => _instance._config;

		public void Dispose ()
		{
			_checksums?.Dispose();
			_server?.Dispose();
		}

		public void Start ()
		{
			try
			{
				ProductConfiguration.SetCurrentThreadCulture();
				AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
				TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;

				// Configuration is loaded first; the start message below reads Config.Port from
				// the loaded values.
				_config.Load();
				RegisterData.Register();
				_server = FileServiceHostsInitializer.InitializeServiceHosts();
				_checksums = new ChecksumCache();

				NLog.Info(
					string.Format(StringsTexts.FileServerStarted, @"\\" + Environment.MachineName + @"\'" + _serviceName + @"'", Config.Port));
			}
			catch (Exception e)
			{
				NLog.Info(e, e.Message);
				// The original exception is logged and its message folded into the new one; it is
				// not kept as the inner exception.
				throw new FileServerServiceException(StringsTexts.FileServerInitailizationError + e.Message);
			}
		}

		public void Stop ()
		{
			try
			{
				ProductConfiguration.SetCurrentThreadCulture();
				NLog.Info("Stopping services hosts");
				// Wait blocks until shutdown ends. Any failure, including a host that Start never
				// created, is logged rather than rethrown, so the stop message and EndWork still
				// run.
				_server.ShutdownAsync().Wait();
				NLog.Info("Services successfully stopped");
			}
			catch (Exception e)
			{
				NLog.Info(e, StringsTexts.FileServerStopError + e.Message);
			}

			NLog.Info("'" + _serviceName + "' : " + StringsTexts.FileServerStoped);
			NLogHelper.EndWork();
		}

		public string GetConsoleTitle ()
		{
			var title = "FileServer";
			var instanceName = ProductConfiguration.GetSetupInstanceName();
			if (!string.IsNullOrWhiteSpace(instanceName))
			{
				title += " [" + instanceName + "]";
			}

			return title + $" Port: {Config.Port} {FrameworkInfoManager.GetInfo()} | Нажмите Ctrl+L для очистки окна";
		}

		private void OnUnhandledException (object sender, UnhandledExceptionEventArgs args)
		{
			// ExceptionObject is not always an Exception; in that case the cast yields null and
			// only the text is logged.
			NLog.Error(args.ExceptionObject as Exception, "UnhandledException");
		}

		private void OnUnobservedTaskException (object sender, UnobservedTaskExceptionEventArgs args)
		{
			NLog.Error(args.Exception, "UnobservedTaskException");
			// Marks the exception observed so the runtime does not escalate it after it has been
			// logged.
			args.SetObserved();
		}
	}
}
