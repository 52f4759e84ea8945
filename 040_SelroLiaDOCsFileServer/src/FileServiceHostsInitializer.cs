using SelroLia.DOCs.FileServer.Services;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.FileServer
{
	/// <summary>
	/// Starts the file server's RPC host (FileServerImpl) on the configured port, with HTTP when
	/// the configuration enables it.
	/// </summary>
	internal static class FileServiceHostsInitializer
	{
		public static ServerContainment InitializeServiceHosts()
		{
			var config = FileServerService.Config;
			return new ServerSettings(typeof(FileServerImpl), config.Port, config.HttpEnabled).Run();
		}
	}
}
