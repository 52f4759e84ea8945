using SelroLia.DOCs.CachingFileServer.Services;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.CachingFileServer
{
	/// <summary>
	/// Starts the caching file server's RPC host (CachingFileServerImpl) on the configured port,
	/// with HTTP when the configuration enables it.
	/// </summary>
	internal static class CachingFileServiceHostsInitializer
	{
		public static ServerContainment InitializeServiceHosts()
		{
			var assembly = typeof(CachingFileServiceHostsInitializer).Assembly;
			DataFormatterSettings.InitializeClientAppSettings(assembly);
			SessionSettings.InitializeSettings(assembly);

			var config = CachingFileServerService.Config;
			return new ServerSettings(typeof(CachingFileServerImpl), config.Port, config.HttpEnabled).Run();
		}
	}
}
