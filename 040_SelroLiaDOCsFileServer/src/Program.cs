/*
 * Entry point: sets the product culture for this thread and as the default for new threads,
 * configures logging, then hands the host helper a factory for FileServerService. Failures other
 * than cancellation are reported to the native logger and rethrown; cancellation passes through
 * unreported.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.FileServerConfig;
using SelroLia.DOCs.Server.Common.Hosting;
using SelroLia.DOCs.Server.Common.Logging;

namespace SelroLia.DOCs.FileServer
{
	internal static class Program
	{
		private static async Task Main(string[] args)
		{
			try
			{
				ProductConfiguration.SetCurrentThreadCulture();
				CultureInfo.DefaultThreadCurrentCulture = ProductConfiguration.UICulture;
				CultureInfo.DefaultThreadCurrentUICulture = ProductConfiguration.UICulture;

				NLogConfigure.Configure(@"SelroLia FileService", "FileServer", isBackgroundService: false);

				await HostBuilderHelper.Run(() => new FileServerService(FileServerConfiguration.ServiceName), args).ConfigureAwait(continueOnCapturedContext: false);
			}
			catch (Exception e) when (e is not OperationCanceledException)
			{
				NativeLogger.HandleException(e, "FileService");
				throw;
			}
		}
	}
}
