using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Exceptions;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Services;

using Xunit;

namespace SelroLia.DOCs.Tests.Part059
{
	// A small service declared the way the product declares its services (AppServer/AppClient):
	// an abstract server with [AttachedTo] operations and a static Info, and the matching client.
	public abstract class EchoServer : ServiceServer
	{
		public static ServiceInfo Info { get; } = new ServiceInfo("SelroLia.DOCs.Tests.Part059", "Echo", InstanceMode.PerSession, TransferMode.Buffered);

		[AttachedTo("Echo")]
		public abstract ValueTask<string> Echo(string text, ServerCallContext context);

		[AttachedTo("Fail")]
		public abstract ValueTask<int> Fail(string reason, ServerCallContext context);
	}

	public sealed class EchoServerImpl : EchoServer
	{
		public override async ValueTask<string> Echo(string text, ServerCallContext context)
		{
			// "slow" answers after two seconds, past a short call timeout.
			if (text == "slow")
				await Task.Delay(2000);
			return "echo:" + text;
		}

		public override ValueTask<int> Fail(string reason, ServerCallContext context)
		{
			throw new InvalidOperationException(reason);
		}
	}

	public abstract class EchoClient : ServiceClient
	{
		public static ServiceInfo Info { get; } = EchoServer.Info;

		protected EchoClient(ClientSettings settings) : base(settings)
		{
		}

		[AttachedTo("Echo")]
		public abstract ValueTask<string> EchoAsync(string text, ClientCallContext context = null);

		[AttachedTo("Fail")]
		public abstract ValueTask<int> FailAsync(string reason, ClientCallContext context = null);
	}

	// WCF rows are left out: Mono's WCF refuses the generated contract, which (as on .NET) holds a
	// synchronous operation and its task-based Async twin under one name ("contract 'Echo' cannot
	// have two operations for 'S_IsAlive' that have the identical names and different set of
	// parameters.", ContractDescriptionGenerator.GetOrCreateOperation).
	/// <summary>
	/// A call made through 059's client (ServiceManager.Create) to a service hosted by 059's server
	/// (ServerSettings.Run) on 127.0.0.1, over the gRPC transport library 059 loads by file name.
	/// </summary>
	public class RpcCallTests
	{
		private static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		private static ServerContainment Host(CommunicationMode mode, int port)
		{
			// The serializer and compression lists as the product's settings give them (no
			// serializer chosen: an empty list, so the server takes its mode's default).
			var settings = new ServerSettings(typeof(EchoServerImpl), mode,
				DataFormatterSettings.SupportingDataSerializerAlgorithms, DataFormatterSettings.SupportingCompressionAlgorithms, port);
			return settings.Run();
		}

		private static EchoClient Connect(CommunicationMode mode, int port)
		{
			var settings = new ClientSettings("127.0.0.1:" + port, mode, DataSerializerAlgorithm.Default, CompressionAlgorithm.None);
			return ServiceManager.Create<EchoClient>(settings);
		}

		[Theory]
		[InlineData(CommunicationMode.GRPC)]
		public async Task Call_ReachesHostedService_AndReturnsItsResult(CommunicationMode mode)
		{
			int port = FreePort();
			using (var host = Host(mode, port))
			{
				var client = Connect(mode, port);
				try
				{
					Assert.Equal("echo:abc", await client.EchoAsync("abc"));
				}
				finally
				{
					((IDisposable)client).Dispose();
				}
			}
		}

		[Theory]
		[InlineData(CommunicationMode.GRPC)]
		public async Task ServerException_ReachesClient_AsServiceDetailException(CommunicationMode mode)
		{
			int port = FreePort();
			using (var host = Host(mode, port))
			{
				var client = Connect(mode, port);
				try
				{
					var error = await Assert.ThrowsAsync<ServiceDetailException>(async () => await client.FailAsync("broken"));
					Assert.Contains("broken", error.ToString());
				}
				finally
				{
					((IDisposable)client).Dispose();
				}
			}
		}

		// A call whose timeout has passed ends as a TimeoutException naming the method (059's
		// ExceptionCreator.Timeout, through the gRPC transport's DeadlineExceeded).
		[Theory]
		[InlineData(CommunicationMode.GRPC)]
		public async Task ACallPastItsTimeout_EndsAsATimeoutNamingTheMethod(CommunicationMode mode)
		{
			int port = FreePort();
			using (var host = Host(mode, port))
			{
				var client = Connect(mode, port);
				try
				{
					var error = await Assert.ThrowsAsync<TimeoutException>(async () => await client.EchoAsync("slow", new ClientCallContext(TimeSpan.FromMilliseconds(200))));
					Assert.Contains("Echo", error.Message);
				}
				finally
				{
					((IDisposable)client).Dispose();
				}
			}
		}

		// A server's port whose last connection the server closed stays in TIME-WAIT for a while
		// after the server stopped; nothing listens there, so a host starts on it again at once.
		[Theory]
		[InlineData(CommunicationMode.GRPC)]
		public async Task AHostStartsOnAPortLeftInTimeWait(CommunicationMode mode)
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			using (var client = new TcpClient())
			{
				client.Connect(IPAddress.Loopback, port);
				listener.AcceptTcpClient().Close();
				listener.Stop();
			}

			using (var host = Host(mode, port))
				await host.ShutdownAsync();
		}

		[Fact]
		public void AnalyzeAddress_TakesThePortAfterTheLastColon()
		{
			var spec = ServiceManager.AnalyzeAddress("127.0.0.1:21400", "Echo", 21321, udpDiscovery: false);

			Assert.Equal("127.0.0.1:21400", spec.Address);
			// An explicit port is what the user typed, so it is shown back as is.
			Assert.Equal("127.0.0.1:21400", spec.UserConnectionString);
		}

		[Fact]
		public void AnalyzeAddress_WithoutPort_UsesTheDefaultPort()
		{
			var spec = ServiceManager.AnalyzeAddress("127.0.0.1", "Echo", 21321, udpDiscovery: false);

			Assert.Equal("127.0.0.1:21321", spec.Address);
			Assert.Equal("127.0.0.1", spec.UserConnectionString);
		}
	}
}
