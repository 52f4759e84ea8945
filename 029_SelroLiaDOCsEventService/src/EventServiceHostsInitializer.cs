using SelroLia.DOCs.Common;
using SelroLia.DOCs.EventService.Services;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.EventService
{
	/// <summary>
	/// Starts the ServerExchange host through which the application server reaches the event
	/// service, where the application server's client (060 EventServerConnection) looks for it:
	/// on Linux on the loopback port that the exchange token holds (HttpNet, MessagePack, LZ4),
	/// elsewhere on the named pipe named by the token (after the instance name, when one is set).
	/// </summary>
	internal static class EventServiceHostsInitializer
	{
		public static ServerContainment InitializeServiceHosts()
		{
			if (CurrentOperatingSystem.IsLinux())
			{
				return new ServerSettings(typeof(ServerExchangeServerImpl), CommunicationMode.HttpNet,
						new[] { DataSerializerAlgorithm.MessagePack }, new[] { CompressionAlgorithm.LZ4 },
						int.Parse(ServerExchangeToken.Get()))
					.Run();
			}

			return ServerSettings.NamedPipe(typeof(ServerExchangeServerImpl), ServerExchangeToken.GetInstanceName()).Run();
		}
	}
}
