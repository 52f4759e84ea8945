/*
 * Creates gRPC servers and clients for the RPC layer. A server is built either on a named pipe or
 * on a Grpc.Core.Server listening on the machine address and configured port, then every service
 * without its own communication is bound once per serializer and compression pair it lists.
 * Binding resolves a ServerFormatter for the service type by reflection and registers the service
 * for discovery. Discovery through this manager is not supported and always throws.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.GRPC.Formatters;
using SelroLia.DOCs.GRPC.InstanceHolder;
using SelroLia.DOCs.GRPC.NamedPipe;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Discovery;
using SelroLia.DOCs.RPC.Generator;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.GRPC.Communication
{
	public sealed class GrpcServiceManager : IServiceManager
	{
		private static readonly Type _serverFormatterType = typeof(ServerFormatter<>);

		public ServerContainment Create(ServerSettings settings)
		{
			if (settings == null)
				throw new ArgumentNullException(nameof(settings));

			// The gRPC logger is process-wide, so each Create call sets it again before anything
			// else starts.
			Grpc.Core.GrpcEnvironment.SetLogger(TraceLogger.Instance);

			ServerContainment containment;
			if (settings.NamedPipeMode)
			{
				var serverAddress = GrpcUtils.GetPipeName(settings.InstanceName);
				var server = new NamedPipeServer(serverAddress, settings.MaxConnectionsInNamedPipe);

				containment = new GrpcNamedPipeServerContainment(settings, server);
				BindNamedPipe(serverAddress, server.ServiceBinder, containment, settings);
			}
			else
			{
				var server = new Grpc.Core.Server(GrpcUtils.Options);

				containment = new GrpcServerContainment(settings, server);
				// Falls back to the IPv6 any-address when no machine address is found, e.g. port
				// 5000 gives [::]:5000.
				Bind($"{SelroLia.DOCs.Common.Helpers.Networks.GetMachineIPAddress()?.ToString() ?? "[::]"}:{settings.Port}", server.Services, containment, settings);
			}

			return containment;
		}

		public TClient Create<TClient>(ClientSettings settings) where TClient : ServiceClient
		{
			if (settings == null)
				throw new ArgumentNullException(nameof(settings));

			Grpc.Core.GrpcEnvironment.SetLogger(TraceLogger.Instance);
			// All client construction is delegated to the cached formatter for TClient.
			return ClientFormatter<TClient>.Default.Create(settings);
		}

		public NetworkDiscoverySearcher Discovery(String serviceName)
		{
			// Every discovery overload throws NotSupportedException; callers must locate services
			// by other means.
			throw new NotSupportedException("Use standard service discovery");
		}

		public DiscoveryService Discovery(String serverName, String instanceName, String serviceName, TimeSpan searchTime)
		{
			throw new NotSupportedException("Use standard service discovery");
		}

		public Task<DiscoveryService> DiscoveryAsync(String serverName, String instanceName, String serviceName, TimeSpan searchTime, CancellationToken cancellationToken)
		{
			throw new NotSupportedException("Use standard service discovery");
		}

		public DiscoveryService Discovery(String serverName, Int32 port, String serviceName, TimeSpan searchTime)
		{
			throw new NotSupportedException("Use standard service discovery");
		}

		public Task<DiscoveryService> DiscoveryAsync(String serverName, Int32 port, String serviceName, TimeSpan searchTime, CancellationToken cancellationToken)
		{
			throw new NotSupportedException("Use standard service discovery");
		}

		private static void Bind(String serviceAddress, Grpc.Core.Server.ServiceDefinitionCollection definitions, ServerContainment containment, ServerSettings settings)
		{
			// One session cache is shared by all services and all serializer and compression
			// variants bound on this server.
			var sessions = new SessionCache(settings.SessionLostTimeout, settings.SessionIdleTimeout, true);

			// Services that carry their own Communication are left to it and not bound here.
			foreach (var service in settings.Services.Where(s => s.Communication == null))
			{
				var serviceInfo = service.ServiceInfo;

				foreach (var dataSerializer in service.DataSerializerAlgorithms)
				{
					foreach (var compression in service.CompressionAlgorithms)
					{
						var buildSettings = new ServerBuildSettings(serviceInfo, settings, serviceAddress, service.ServiceType, dataSerializer, compression);
						// The containment must implement IChannelsHolder and
						// IDiscoveryServerContainment; the casts throw otherwise. A service
						// listing two serializers and three compressions yields six definitions.
						var definition = BindCore(sessions, buildSettings, (IChannelsHolder)containment);

						definitions.Add(definition);
					}
				}

				((IDiscoveryServerContainment)containment).AddDiscoveryService(service);
			}
		}

		private static void BindNamedPipe(String serviceAddress, ServiceBinderBase binder, ServerContainment containment, ServerSettings settings)
		{
			// Named-pipe sessions use zero timeouts and false for the third argument, unlike the
			// network server.
			var sessions = new SessionCache(default(TimeSpan), default(TimeSpan), false);

			foreach (var service in settings.Services.Where(s => s.Communication == null))
			{
				var serviceInfo = service.ServiceInfo;

				foreach (var dataSerializer in service.DataSerializerAlgorithms)
				{
					foreach (var compression in service.CompressionAlgorithms)
					{
						var buildSettings = new ServerBuildSettings(serviceInfo, settings, serviceAddress, service.ServiceType, dataSerializer, compression);
						BindCore(sessions, buildSettings, binder, (IChannelsHolder)containment);
					}
				}

				((IDiscoveryServerContainment)containment).AddDiscoveryService(service);
			}
		}

		private static ServerServiceDefinition BindCore(SessionCache sessions, ServerBuildSettings settings, IChannelsHolder channelsHolder)
		{
			var serviceType = ServerStructure.GetServiceType(settings.ServiceType);
			// ServerFormatter<> is closed over the resolved service type at run time, and its
			// static Default property supplies the formatter instance.
			var serviceFormatter = (IServerFormatter)_serverFormatterType.MakeGenericType(serviceType).GetProperty(nameof(ServerFormatter<Object>.Default)).GetValue(null);

			return serviceFormatter.CreateServerDefinition(sessions, settings, channelsHolder);
		}

		private static void BindCore(SessionCache sessions, ServerBuildSettings settings, ServiceBinderBase binder, IChannelsHolder channelsHolder)
		{
			var serviceType = ServerStructure.GetServiceType(settings.ServiceType);
			var serviceFormatter = (IServerFormatter)_serverFormatterType.MakeGenericType(serviceType).GetProperty(nameof(ServerFormatter<Object>.Default)).GetValue(null);

			serviceFormatter.Bind(sessions, settings, binder, channelsHolder);
		}
	}
}
