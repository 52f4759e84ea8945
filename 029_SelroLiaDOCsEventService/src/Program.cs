/*
 * Sets the thread culture and configures logging, then hands control to HostBuilderHelper.Run with
 * a factory that creates the single EventServerService under the configured service name.
 */
using System;
using System.ServiceProcess;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers.Configuration;
using SelroLia.DOCs.EventServiceConfig;
using SelroLia.DOCs.Server.Common.Hosting;
using SelroLia.DOCs.Server.Common.Logging;

using ServerResources = SelroLia.DOCs.ServerResources.Strings;
using SelroLia.DOCs.Common.Extensions.Framework;

namespace SelroLia.DOCs.EventService
	{
	internal static class Program
		{
		static async Task Main(string[] args)
			{
			try
				{
				ProductConfiguration.SetCurrentThreadCulture();
				NLogConfigure.Configure("SelroLia EventService", "EventService", false);
				await HostBuilderHelper.Run(() => new EventServerService(EventServiceConfiguration.ServiceName), args).ConfigureAwait(false);
				}
			catch (Exception ex) when ((ex is OperationCanceledException) == false)
				{
				// Any failure except cancellation is reported through the native logger and
				// rethrown; cancellation propagates without being reported.
				NativeLogger.HandleException(ex, "EventService");
				throw;
				}
			}
		}
	}
