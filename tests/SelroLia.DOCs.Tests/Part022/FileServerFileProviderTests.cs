using System.Net;
using System.Net.Sockets;

using SelroLia.DOCs.DatabaseToolkit;

using Xunit;

namespace SelroLia.DOCs.Tests.Part022
{
	/// <summary>
	/// The check DestinationFileProvidersHolder (068) makes before it sends imported files to a
	/// file server: through the file server's own client (041 FileClient over 059).
	/// </summary>
	public class FileServerFileProviderTests
	{
		[Fact]
		public void IsAlive_IsFalse_WhenNothingListensAtTheAddress()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();

			var provider = new FileServerFileProvider("127.0.0.1:" + port, "Main");

			Assert.False(provider.IsAlive());
		}
	}
}
