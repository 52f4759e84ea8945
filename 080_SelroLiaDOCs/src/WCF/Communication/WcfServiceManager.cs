/*
 * Builds WCF clients and servers for the RPC layer, and finds servers on the network through UDP
 * discovery. For a client, the service description is read from the client type. A binding is
 * chosen from the named-pipe flag, whether a proxy is set, and the transfer mode. The address is
 * built the same way, the client is created by a formatter, and then its endpoint gets extra
 * behaviors. For a server, the configurations are grouped into one host packet per definition
 * type, and each configuration adds its own endpoints to that packet. The discovery overloads
 * compose a net.tcp address and resolve it, turning the response metadata into a DiscoveryService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Discovery;
using SelroLia.DOCs.RPC.Exceptions;
using SelroLia.DOCs.RPC.Generator;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Services;
using SelroLia.DOCs.WCF.Formatters;
using SelroLia.DOCs.WCF.Host;
using SelroLia.DOCs.WCFExtensions.Bindings;
using SelroLia.DOCs.WCFExtensions.Behaviors;
using SelroLia.DOCs.WCFExtensions.Endpoint;
using BindingConfigurator = SelroLia.DOCs.WCFExtensions.Bindings.BindingConfigurator;
using ServiceConfiguration = SelroLia.DOCs.RPC.Server.ServiceConfiguration;
using TransferMode = SelroLia.DOCs.RPC.Services.TransferMode;

namespace SelroLia.DOCs.WCF.Communication
{
	/// <summary>
	///     Реализует интерфейс для создания клиентов и серверов сервисов.
	/// </summary>
	public sealed class WcfServiceManager : IServiceManager
	{
		/// <summary>
		///     Создает сервер для указанных описаний сервисов.
		/// </summary>
		/// <param name="settings"> Параметры сервера. </param>
		/// <returns> Вложение серверов. </returns>
		public ServerContainment Create(ServerSettings settings)
		{
			if (settings == null) {
				throw new ArgumentNullException(nameof(settings));
			}
			// Bind must run before Containment is returned, so that the caller receives a
			// container whose hosts and endpoints are already registered.
			var server = new ServerServiceHostManager(settings);
			Bind(server, settings);
			return server.Containment;
		}

		/// <summary>
		///     Создает экземпляр клиента с указанными параметрами.
		/// </summary>
		/// <param name="settings"> Параметры клиента. </param>
		/// <typeparam name="TClient">
		///     Интерфейс клиента. Клиент должен быть унаследован от класса
		///     <see cref="ServiceClient" />; должен быть указан как самый начальный атрибут,
		///     и должен содержать атрибуты <see cref="ClientAttribute" />,
		///     <see cref="ServiceContractAttribute" />.
		///     Все методы должны быть помечены атрибутом <see cref="OperationContractAttribute" />.
		/// </typeparam>
		/// <returns>
		///     Экземпляр клиента.
		/// </returns>
		public TClient Create<TClient>(ClientSettings settings) where TClient : ServiceClient
		{
			if (settings == null) {
				throw new ArgumentNullException(nameof(settings));
			}
			// The name and transfer mode in this ServiceInfo drive both the binding choice and the
			// address, so the two always agree for one client type.
			ServiceInfo serviceInfo = ServiceTypes.GetServiceInfo(typeof(TClient));
			Binding binding = CreateBinding(serviceInfo, settings);
			EndpointAddress address = CreateAddress(serviceInfo, settings);
			TClient result = CreateClient<TClient>(settings, binding, address);
			// Only clients that implement IWcfClient get behaviors and endpoint configuration; any
			// other ServiceClient is returned exactly as the formatter built it.
			var wcfClient = result as IWcfClient;
			if (wcfClient != null) {
				// The substitute behavior is added only when at least one DateTimeKind setting
				// differs from Unspecified. Inserting it at index 0 places it ahead of the
				// behaviors already in the collection.
				if (settings.DateTimeKindToSerialize != DateTimeKind.Unspecified ||
					settings.DateTimeKindToDeserialize != DateTimeKind.Unspecified) {
					var objectSubstituteEndpointBehavior = new ObjectSubstituteEndpointBehavior(
						settings.DateTimeKindToSerialize, settings.DateTimeKindToDeserialize);
					wcfClient.Endpoint.Behaviors.Insert(0, objectSubstituteEndpointBehavior);
				}
				// This runs for every IWcfClient, whether or not the DateTimeKind behavior was
				// added above.
				EndpointConfigurator.ConfigureEndpoint(wcfClient.Endpoint, settings.DataSerializer);
			}
			return result;
		}

		/// <summary>
		///     Создает объект для поиска сервера в сети.
		/// </summary>
		/// <param name="serviceName">
		///     Название интерфейса сервиса.
		///     Может быть <see langword="null" />, тогда сервер будет искаться без учета интерфейса.
		/// </param>
		/// <returns>
		///     Экземпляр поиска серверов в сети.
		/// </returns>
		public NetworkDiscoverySearcher Discovery(string serviceName)
		{
			return new WcfNetworkDiscoverySearcher(serviceName);
		}

		/// <summary>
		///     Осуществляет поиск сервера в сети.
		/// </summary>
		/// <param name="serverName">
		///     Адрес сервера.
		/// </param>
		/// <param name="instanceName">
		///     Название экземпляра.
		/// </param>
		/// <param name="serviceName">
		///     Название интерфейса сервиса.
		/// </param>
		/// <param name="searchTime">
		///     Время, в течении которого осуществлять поиск сервера.
		/// </param>
		/// <returns>
		///     Информация о сервере.
		/// </returns>
		/// <seealso cref="DiscoveryService" />
		public DiscoveryService Discovery(string serverName, string instanceName, string serviceName, TimeSpan searchTime)
		{
			string address = GetNetTcpAddress(serverName, instanceName, serviceName);
			return FindServer(address, searchTime);
		}

		/// <summary>
		///     Асинхронно осуществляет поиск сервера в сети.
		/// </summary>
		/// <param name="serverName">
		///     Адрес сервера.
		/// </param>
		/// <param name="instanceName">
		///     Название экземпляра.
		/// </param>
		/// <param name="serviceName">
		///     Название интерфейса сервиса.
		/// </param>
		/// <param name="searchTime">
		///     Время, в течении которого осуществлять поиск сервера.
		/// </param>
		/// <param name="cancellationToken">
		///     Токен уничтожения.
		/// </param>
		/// <returns>
		///     Задача на получение информации о сервере.
		/// </returns>
		/// <seealso cref="DiscoveryService" />
		public Task<DiscoveryService> DiscoveryAsync(string serverName, string instanceName, string serviceName, TimeSpan searchTime, CancellationToken cancellationToken)
		{
			string address = GetNetTcpAddress(serverName, instanceName, serviceName);
			return FindServerAsync(address, searchTime, cancellationToken);
		}

		/// <summary>
		///     Осуществляет поиск сервера в сети.
		/// </summary>
		/// <param name="serverName">
		///     Адрес сервера.
		/// </param>
		/// <param name="port">
		///     Порт сервера.
		/// </param>
		/// <param name="serviceName">
		///     Название интерфейса сервиса.
		/// </param>
		/// <param name="searchTime">
		///     Время, в течении которого осуществлять поиск сервера.
		/// </param>
		/// <returns>
		///     Информация о сервере.
		/// </returns>
		/// <seealso cref="DiscoveryService" />
		public DiscoveryService Discovery(string serverName, int port, string serviceName, TimeSpan searchTime)
		{
			string address = GetNetTcpAddress(serverName, port, serviceName);
			return FindServer(address, searchTime);
		}

		/// <summary>
		///     Асинхронно осуществляет поиск сервера в сети.
		/// </summary>
		/// <param name="serverAddress">
		///     Адрес сервера.
		/// </param>
		/// <param name="port">
		///     Порт сервера.
		/// </param>
		/// <param name="serviceName">
		///     Название интерфейса сервиса.
		/// </param>
		/// <param name="searchTime">
		///     Время, в течении которого осуществлять поиск сервера.
		/// </param>
		/// <param name="cancellationToken">
		///     Токен уничтожения.
		/// </param>
		/// <returns>
		///     Задача на получение информации о сервере.
		/// </returns>
		/// <seealso cref="DiscoveryService" />
		public Task<DiscoveryService> DiscoveryAsync(string serverAddress, int port, string serviceName, TimeSpan searchTime, CancellationToken cancellationToken)
		{
			string address = GetNetTcpAddress(serverAddress, port, serviceName);
			return FindServerAsync(address, searchTime, cancellationToken);
		}

		private static TClient CreateClient<TClient>(ClientSettings settings, Binding binding, EndpointAddress remoteAddress) where TClient : ServiceClient
		{
			var clientFormatter = ClientFormatter<TClient>.Default;
			return clientFormatter.Create(settings, binding, remoteAddress);
		}

		private static Binding CreateBinding(ServiceInfo info, ClientSettings settings)
		{
			// The checks run in a fixed order: named-pipe mode overrides everything, a null Proxy
			// selects net.tcp, and otherwise HTTP is used. For example, with NamedPipeMode false,
			// Proxy null and StreamedRequest, the result is a net.tcp binding set up by
			// SetNetTcpStreamedRequestBinding with the WindowsAuthentication flag.
			if (settings.NamedPipeMode) {
				return new DOCsNetNamedPipeBinding {
					MaxConnections = settings.MaxConnectionsInNamedPipe,
				};
			}
			if (settings.Proxy == null) {
				switch (info.TransferMode) {
				case TransferMode.Streamed: {
					DOCsNetTcpBinding binding = CreateNetTcpBinding(settings);
					BindingConfigurator.SetNetTcpStreamedBinding(binding, settings.WindowsAuthentication);
					return binding;
				}
				case TransferMode.StreamedRequest: {
					DOCsNetTcpBinding binding = CreateNetTcpBinding(settings);
					BindingConfigurator.SetNetTcpStreamedRequestBinding(binding, settings.WindowsAuthentication);
					return binding;
				}
				case TransferMode.StreamedResponse: {
					DOCsNetTcpBinding binding = CreateNetTcpBinding(settings);
					BindingConfigurator.SetNetTcpStreamedResponseBinding(binding, settings.WindowsAuthentication);
					return binding;
				}
				// Buffered, and any transfer mode not listed above, falls through to the plain
				// net.tcp setup.
				default: {
					DOCsNetTcpBinding binding = CreateNetTcpBinding(settings);
					BindingConfigurator.SetNetTcpBinding(binding, settings.WindowsAuthentication);
					return binding;
				}
				}
			}
			// This branch is reached only when a proxy is set, but only its non-null state
			// matters; the proxy object itself is not passed to the binding. Buffered services get
			// a dual HTTP binding, and every streamed mode shares the basic HTTP streamed binding.
			if (info.TransferMode == TransferMode.Buffered) {
				DOCsDualHttpBinding binding = CreateDualHttpBinding(settings);
				BindingConfigurator.SetDualHttpBinding(binding);
				return binding;
			} else {
				DOCsBasicHttpBinding binding = CreateBasicHttpBinding(settings);
				BindingConfigurator.SetHttpStreamedBinding(binding);
				return binding;
			}
		}

		private static EndpointAddress CreateAddress(ServiceInfo info, ClientSettings settings)
		{
			// A server address that cannot form a Uri is reported as ServiceNotFoundException
			// rather than UriFormatException. The error names settings.Name, or info.Name when
			// that is null.
			try {
				if (settings.NamedPipeMode) {
					// Named-pipe addresses are created without an endpoint identity, so
					// WindowsAuthentication has no effect on them here.
					return new EndpointAddress(new Uri(EndpointConfigurator.GetNamedPipeAddress(settings.ServerAddress, info.Name)));
				}
				// The first argument is true when no proxy is set, mirroring the net.tcp versus
				// HTTP choice made in CreateBinding.
				return new EndpointAddress(
					new Uri(EndpointConfigurator.GetAddress(
						settings.Proxy == null,
						settings.ServerAddress,
						info.Name,
						settings.WindowsAuthentication,
						settings.Compression,
						settings.DataSerializer)),
					CreateIdentity(settings.WindowsAuthentication));
			} catch (UriFormatException e) {
				throw new ServiceNotFoundException(settings.Name ?? info.Name, settings.ServerAddress, e);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		private static DOCsNetTcpBinding CreateNetTcpBinding(ClientSettings settings)
		{
			// Every net.tcp client binding starts with transport security and buffered transfer.
			// Any setup specific to the transfer mode is left to the BindingConfigurator call that
			// follows in CreateBinding.
			return new DOCsNetTcpBinding(
				settings.TrafficMeter,
				settings.Compression,
				settings.DataSerializer,
				SecurityMode.Transport,
				System.ServiceModel.TransferMode.Buffered);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		private static DOCsBasicHttpBinding CreateBasicHttpBinding(ClientSettings settings)
		{
			// The HTTP streamed client binding uses no security mode and Streamed transfer. The
			// WindowsAuthentication setting is not applied to it.
			return new DOCsBasicHttpBinding(
				settings.TrafficMeter,
				settings.Compression,
				settings.DataSerializer,
				BasicHttpSecurityMode.None,
				System.ServiceModel.TransferMode.Streamed);
		}

		private static EndpointIdentity CreateIdentity(bool windowsAuthentication)
		{
			// With Windows authentication off, the address carries no identity. With it on, an SPN
			// identity is built from the value WindowsHelper.GetSid returns.
			if (!windowsAuthentication) {
				return null;
			}
			return EndpointIdentity.CreateSpnIdentity(WindowsHelper.GetSid());
		}

		private static WcfServerDefinition Bind(ServiceConfiguration service)
		{
			// Reflection closes ServerFormatter<> over the service type and reads its static
			// Default property, which is why the target passed to GetValue is null.
			var formatter = (IServerFormatter)ServerFormatterType.MakeGenericType(service.ServiceType).GetProperty("Default").GetValue(null);
			return formatter.CreateServerDefinition(service);
		}

		private static void Bind(ServerServiceHostManager server, ServerSettings settings)
		{
			// Hosts are keyed by definition type. Several configurations that resolve to the same
			// type therefore share one host packet, and each one adds its own endpoints to it.
			var hosts = new Dictionary<Type, ServerServiceHostPacket>();
			foreach (ServiceConfiguration serviceConfiguration in settings.Services) {
				ServiceInfo info;
				WcfServerDefinition definition;
				// Configurations without a Communication object go through the generic formatter
				// path. With one, only WcfServiceConfiguration is handled, and other kinds are
				// skipped without an error.
				if (serviceConfiguration.Communication == null) {
					info = serviceConfiguration.ServiceInfo;
					definition = Bind(serviceConfiguration);
				} else {
					if (!(serviceConfiguration is WcfServiceConfiguration wcfServiceConfiguration)) {
						continue;
					}
					// For the WCF-specific path, the instance mode comes from the
					// ServiceBehaviorAttribute on the implementation type rather than from the
					// configuration.
					InstanceMode instanceMode = GetInstanceMode(wcfServiceConfiguration.ServiceType);
					definition = new WcfServerDefinition(wcfServiceConfiguration);
					info = new ServiceInfo(
						wcfServiceConfiguration.InterfaceType.Namespace,
						wcfServiceConfiguration.Name,
						instanceMode,
						wcfServiceConfiguration.TransferMode);
				}
				if (!hosts.TryGetValue(definition.Type, out ServerServiceHostPacket hostPacket)) {
					// The id passed to AddService is the same for every host created in this loop.
					// For example, Port 8000 gives 8010.
					int id = settings.Port + 10;
					hostPacket = server.AddService(serviceConfiguration, definition.Type, false, id);
					hosts.Add(definition.Type, hostPacket);
				}
				AddEndpoint(settings, serviceConfiguration, info, definition, hostPacket);
			}
		}

		private static void AddEndpoint(ServerSettings settings, ServiceConfiguration service, ServiceInfo info, WcfServerDefinition definition, ServerServiceHostPacket host)
		{
			// In named-pipe mode a service gets only the pipe endpoint. No net.tcp or HTTP
			// endpoint is added, even when HttpEnabled is set.
			if (settings.NamedPipeMode) {
				host.AddNetPipeEndpoint(definition.Interface, settings.InstanceName, info.Name, info.InstanceMode, settings.MaxConnectionsInNamedPipe);
				return;
			}
			// The buffered case passes true flags and Buffered, and pairs with a dual HTTP
			// endpoint. Every streamed mode passes false flags and the mapped WCF mode, and pairs
			// with a streamed HTTP endpoint; both HTTP endpoints use HttpPort.
			if (info.TransferMode == TransferMode.Buffered) {
				host.AddServiceEndpoint(definition.Interface, info, service, true, System.ServiceModel.TransferMode.Buffered, true);
				if (settings.HttpEnabled) {
					host.AddDualHttpEndpoint(definition.Interface, settings.HttpPort, settings.InstanceName, info.Name, info.InstanceMode, true);
				}
			} else {
				host.AddServiceEndpoint(definition.Interface, info, service, false, GetTransferMode(info.TransferMode), false);
				if (settings.HttpEnabled) {
					host.AddStreamedHttpEndpoint(definition.Interface, settings.HttpPort, settings.InstanceName, info.Name, info.InstanceMode);
				}
			}
		}

		/// <summary>
		/// Translates the library enum into the WCF enum of the same name. Buffered, and any
		/// unlisted value, maps to Buffered, which matches the default branch in CreateBinding.
		/// </summary>
		private static System.ServiceModel.TransferMode GetTransferMode(TransferMode bindingMode)
		{
			System.ServiceModel.TransferMode mode;
			switch (bindingMode) {
			case TransferMode.Streamed:
				mode = System.ServiceModel.TransferMode.Streamed;
				break;
			case TransferMode.StreamedRequest:
				mode = System.ServiceModel.TransferMode.StreamedRequest;
				break;
			case TransferMode.StreamedResponse:
				mode = System.ServiceModel.TransferMode.StreamedResponse;
				break;
			default:
				mode = System.ServiceModel.TransferMode.Buffered;
				break;
			}
			return mode;
		}

		private static InstanceMode GetInstanceMode(Type serviceType)
		{
			// Only attributes declared directly on the type count, because inherit is false. With
			// no attribute, the mode is PerSession, the same as an explicit PerSession; Single and
			// any other value map to Shared.
			ServiceBehaviorAttribute serviceBehaviorAttribute = serviceType.GetCustomAttributes(ServiceBehaviorAttributeType, false).OfType<ServiceBehaviorAttribute>().FirstOrDefault();
			if (serviceBehaviorAttribute == null) {
				return InstanceMode.PerSession;
			}
			switch (serviceBehaviorAttribute.InstanceContextMode) {
			case InstanceContextMode.PerSession:
				return InstanceMode.PerSession;
			case InstanceContextMode.PerCall:
				return InstanceMode.PerCall;
			default:
				return InstanceMode.Shared;
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		private static DOCsDualHttpBinding CreateDualHttpBinding(ClientSettings settings)
		{
			return new DOCsDualHttpBinding(
				settings.TrafficMeter,
				settings.Compression,
				settings.DataSerializer);
		}

		private static System.ServiceModel.Discovery.ResolveCriteria CreateResolveCriteria(string address, TimeSpan searchTime)
		{
			// A zero search time means "use the default": TimeSpan.Zero is replaced by
			// NetworkDiscoverySearcher.SearchServerTime, while any other value is used unchanged.
			return new System.ServiceModel.Discovery.ResolveCriteria {
				Address = new EndpointAddress(address),
				Duration = searchTime == default(TimeSpan) ? NetworkDiscoverySearcher.SearchServerTime : searchTime
			};
		}

		private static DiscoveryService FindServer(string address, TimeSpan searchTime)
		{
			// Each search creates its own discovery client over a new UDP endpoint and disposes it
			// when the call ends, so nothing is shared between calls.
			using (var discovery = new System.ServiceModel.Discovery.DiscoveryClient(new System.ServiceModel.Discovery.UdpDiscoveryEndpoint())) {
				System.ServiceModel.Discovery.ResolveResponse response = discovery.Resolve(CreateResolveCriteria(address, searchTime));
				return response.GetServerInfo();
			}
		}

		private static async Task<DiscoveryService> FindServerAsync(string address, TimeSpan searchTime, CancellationToken cancellationToken)
		{
			using (var discoveryClient = new System.ServiceModel.Discovery.DiscoveryClient(new System.ServiceModel.Discovery.UdpDiscoveryEndpoint())) {
				// The cancellation token is forwarded to the resolve call. ConfigureAwait(false)
				// lets the continuation that reads the response run without returning to the
				// caller's context.
				System.ServiceModel.Discovery.ResolveResponse response = await discoveryClient.ResolveTaskAsync(CreateResolveCriteria(address, searchTime), cancellationToken).ConfigureAwait(false);
				return response.GetServerInfo();
			}
		}

		private static string GetNetTcpAddress(string serverAddress, string instanceName, string serviceName)
		{
			return "net.tcp://" + serverAddress + "/" + instanceName + "/" + serviceName;
		}

		private static string GetNetTcpAddress(string serverAddress, int port, string serviceName)
		{
			return $"net.tcp://{serverAddress}:{port}/{serviceName}";
		}

		/// <summary>
		/// Cached Type objects used by the reflection in Bind and GetInstanceMode, so typeof is not
		/// repeated on each call.
		/// </summary>
		private static readonly Type ServerFormatterType = typeof(ServerFormatter<>);
		private static readonly Type ServiceBehaviorAttributeType = typeof(ServiceBehaviorAttribute);
	}
}
