using SelroLia.DOCs.RPC.Discovery;

using Xunit;

namespace SelroLia.DOCs.Tests.Part059
{
	public class DiscoveryServiceTests
	{
		private static DiscoveryService Found(string serverName, string serviceName, string instanceName, int port)
		{
			return DiscoveryServiceCreator.FromMessage(new NotifyMessage
			{
				ServerName = serverName,
				ServiceName = serviceName,
				InstanceName = instanceName,
				Port = port,
			});
		}

		// Two services of one server, each instance named after its service, stay two services.
		[Fact]
		public void ServicesOfOneServerNamedAfterTheirInstancesDiffer()
		{
			var docs = Found("SRV", "DOCs", "DOCs", 1);
			var files = Found("SRV", "Files", "Files", 2);

			Assert.NotEqual(docs, files);
		}
	}
}
