/*
 * Entry point: sets the thread culture, configures logging and runs the host with a factory that
 * creates the service under its configured name. Failures other than cancellation are logged
 * natively and rethrown; a cancellation propagates without that logging.
 */
using System;
using System.Threading.Tasks;

using SelroLia.DOCs.CachingFileServerConfig;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Server.Common.Hosting;
using SelroLia.DOCs.Server.Common.Logging;

namespace SelroLia.DOCs.CachingFileServer
{
	internal static class Program
	{
		private static async Task Main(string[] args)
		{
			try
			{
				ProductConfiguration.SetCurrentThreadCulture();
				NLogConfigure.Configure("SelroLia CachingFileServer", "CachingFileServer");
				await HostBuilderHelper.Run(() => new CachingFileServerService(CachingFileServerConfiguration.ServiceName), args).ConfigureAwait(false);
			}
			catch (Exception ex) when (ex is not OperationCanceledException)
			{
				NativeLogger.HandleException(ex, "CachingFileServer");
				throw;
			}
		}
	}
}
