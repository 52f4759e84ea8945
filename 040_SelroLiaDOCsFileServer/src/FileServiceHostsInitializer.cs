using SelroLia.DOCs.FileServer.Services;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.FileServer
{
	/// <summary>
	/// Starts the file server's RPC host (FileServerImpl) on the configured port, with HTTP when
	/// the configuration enables it, with the transport and session timeouts that the program's
	/// appSettings name (CommunicationMode, SessionLostTimeout...).
	/// </summary>
	internal static class FileServiceHostsInitializer
	{
		public static ServerContainment InitializeServiceHosts()
		{
			var assembly = typeof(FileServiceHostsInitializer).Assembly;
			DataFormatterSettings.InitializeClientAppSettings(assembly);
			SessionSettings.InitializeSettings(assembly);

			var config = FileServerService.Config;
			return new ServerSettings(typeof(FileServerImpl), config.Port, config.HttpEnabled).Run();
		}
	}
}
