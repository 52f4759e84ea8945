/*
 * Wraps one WCF ServiceHost for a service type and fills it with endpoints before it is opened:
 * TCP endpoints for each serializer and compression pair, plus optional metadata, named-pipe and
 * HTTP endpoints. Every Add method first writes the instance mode onto the host's single
 * ServiceBehaviorAttribute, so the mode from the last call holds for the whole host. The host's
 * Closed and Faulted events are raised again with the packet as sender. Endpoints must be added
 * before Open, because WCF refuses new endpoints on an opened host.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Description;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Services;
using SelroLia.DOCs.WCFExtensions.Bindings;
using SelroLia.DOCs.WCFExtensions.Endpoint;

using ServiceConfiguration = SelroLia.DOCs.RPC.Server.ServiceConfiguration;
using TransferMode = System.ServiceModel.TransferMode;

namespace SelroLia.DOCs.WCF.Host
{
	/// <summary>
	/// One WCF ServiceHost with the endpoints of a service. TCP endpoints follow the addresses the
	/// client builds (EndpointConfigurator.GetAddress): net.tcp://host:port/Name/docs, with the
	/// compression and serializer prefixes appended, one endpoint per pair the server supports.
	/// </summary>
	internal sealed class ServerServiceHostPacket
	{
		private readonly ServerSettings _settings;
		private readonly ServiceConfiguration _service;
		private readonly ServiceHost _host;

		public ServerServiceHostPacket(ServerSettings settings, ServiceConfiguration service, Type serviceType, bool publishMetadata, int id)
		{
			_settings = settings ?? throw new ArgumentNullException(nameof(settings));
			_service = service ?? throw new ArgumentNullException(nameof(service));
			Id = id;
			PublishMetadata = publishMetadata;

			// The host's events are forwarded so that listeners get this packet, and the Id it
			// carries, instead of the ServiceHost itself.
			_host = new ServiceHost(serviceType ?? throw new ArgumentNullException(nameof(serviceType)));
			_host.Closed += (s, e) => Closed?.Invoke(this, EventArgs.Empty);
			_host.Faulted += (s, e) => Faulted?.Invoke(this, EventArgs.Empty);

			// When the host description already holds a debug behaviour, faults sent to clients
			// carry exception details; SetInstanceMode sets the same flag on the service
			// behaviour.
			var debug = _host.Description.Behaviors.Find<ServiceDebugBehavior>();
			if (debug != null)
				debug.IncludeExceptionDetailInFaults = true;
		}

		public int Id { get; }

		public bool PublishMetadata { get; }

		public ServiceHost Host => _host;

		public event EventHandler Closed;
		public event EventHandler Faulted;

		/// <summary>
		/// TCP endpoints for every serializer and compression pair of the service: with the DOCs
		/// sign-in always, with Windows authentication only on Windows.
		/// </summary>
		public void AddServiceEndpoint(Type contract, ServiceInfo info, ServiceConfiguration service, bool buffered, TransferMode transferMode, bool duplex)
		{
			// The instance mode goes onto the shared service behaviour before any endpoint is
			// added.
			SetInstanceMode(info.InstanceMode);

			// Count example: 2 serializers and 3 compression algorithms give 6 endpoints, or 12 on
			// Windows, where each pair also gets a Windows-authentication endpoint.
			bool windows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

			foreach (DataSerializerAlgorithm dataSerializer in service.DataSerializerAlgorithms)
			{
				foreach (CompressionAlgorithm compression in service.CompressionAlgorithms)
				{
					AddTcpEndpoint(contract, info, buffered, transferMode, dataSerializer, compression, false);
					if (windows)
						AddTcpEndpoint(contract, info, buffered, transferMode, dataSerializer, compression, true);
				}
			}

			// The metadata endpoint takes its address from the packet Id and the service name,
			// apart from the service endpoints.
			if (PublishMetadata)
			{
				_host.Description.Behaviors.Add(new ServiceMetadataBehavior());
				_host.AddServiceEndpoint(typeof(IMetadataExchange), MetadataExchangeBindings.CreateMexTcpBinding(),
					EndpointConfigurator.GetNetTcpMetadataServerAddress(Id, info.Name));
			}
		}

		private void AddTcpEndpoint(Type contract, ServiceInfo info, bool buffered, TransferMode transferMode,
			DataSerializerAlgorithm dataSerializer, CompressionAlgorithm compression, bool windowsAuthentication)
		{
			// The binding's own transfer mode is Buffered when buffered is set, while the
			// BindingConfigurator call below is still chosen by transferMode; any mode that is not
			// streamed falls to the plain TCP setup.
			var binding = new DOCsNetTcpBinding(_settings.TrafficMeter, compression, dataSerializer, SecurityMode.Transport,
				buffered ? TransferMode.Buffered : transferMode);

			switch (transferMode)
			{
				case TransferMode.Streamed:
					BindingConfigurator.SetNetTcpStreamedBinding(binding, windowsAuthentication);
					break;
				case TransferMode.StreamedRequest:
					BindingConfigurator.SetNetTcpStreamedRequestBinding(binding, windowsAuthentication);
					break;
				case TransferMode.StreamedResponse:
					BindingConfigurator.SetNetTcpStreamedResponseBinding(binding, windowsAuthentication);
					break;
				default:
					BindingConfigurator.SetNetTcpBinding(binding, windowsAuthentication);
					break;
			}

			// The server listens on localhost at the configured port, and the path comes from the
			// same GetAddress the client uses, so both sides agree on name, authentication,
			// compression and serializer parts.
			string address = EndpointConfigurator.GetAddress(true, "localhost:" + _settings.Port, info.Name,
				windowsAuthentication, compression, dataSerializer);

			var endpoint = _host.AddServiceEndpoint(contract, binding, address);
			EndpointConfigurator.ConfigureEndpoint(endpoint, dataSerializer);
		}

		public void AddNetPipeEndpoint(Type contract, string instanceName, string name, InstanceMode instanceMode, int maxConnections)
		{
			SetInstanceMode(instanceMode);

			// Named-pipe and HTTP endpoints always use the default serializer, unlike TCP, which
			// gets one endpoint per serializer.
			var binding = new DOCsNetNamedPipeBinding { MaxConnections = maxConnections };
			var endpoint = _host.AddServiceEndpoint(contract, binding, EndpointConfigurator.GetNamedPipeAddress(instanceName, name));
			EndpointConfigurator.ConfigureEndpoint(endpoint, DataSerializerAlgorithm.Default);
		}

		public void AddDualHttpEndpoint(Type contract, int httpPort, string instanceName, string name, InstanceMode instanceMode, bool buffered)
		{
			SetInstanceMode(instanceMode);

			var binding = new DOCsDualHttpBinding(_settings.TrafficMeter);
			BindingConfigurator.SetDualHttpBinding(binding);
			AddHttpEndpoint(contract, binding, httpPort, instanceName, name);
		}

		public void AddStreamedHttpEndpoint(Type contract, int httpPort, string instanceName, string name, InstanceMode instanceMode)
		{
			SetInstanceMode(instanceMode);

			var binding = new DOCsBasicHttpBinding(_settings.TrafficMeter);
			BindingConfigurator.SetHttpStreamedBinding(binding);
			AddHttpEndpoint(contract, binding, httpPort, instanceName, name);
		}

		private void AddHttpEndpoint(Type contract, System.ServiceModel.Channels.Binding binding, int httpPort, string instanceName, string name)
		{
			// A positive httpPort replaces the port of the configured HTTP address, and zero or a
			// negative value keeps it; with 8080 the endpoint listens on port 8080 whatever the
			// configured address says.
			var address = new UriBuilder(EndpointConfigurator.GetHttpServerAddress(instanceName, name));
			if (httpPort > 0)
				address.Port = httpPort;

			var endpoint = _host.AddServiceEndpoint(contract, binding, address.Uri);
			EndpointConfigurator.ConfigureEndpoint(endpoint, DataSerializerAlgorithm.Default);
		}

		/// <summary>
		/// The service's instance mode decides how WCF creates service objects.
		/// </summary>
		private void SetInstanceMode(InstanceMode instanceMode)
		{
			// One ServiceBehaviorAttribute is reused or added, so repeated calls overwrite the
			// same settings.
			var behavior = _host.Description.Behaviors.Find<ServiceBehaviorAttribute>();
			if (behavior == null)
			{
				behavior = new ServiceBehaviorAttribute();
				_host.Description.Behaviors.Add(behavior);
			}

			// PerCall and Single map directly, and every other InstanceMode value gives one
			// service object per session.
			switch (instanceMode)
			{
				case InstanceMode.PerCall:
					behavior.InstanceContextMode = InstanceContextMode.PerCall;
					break;
				case InstanceMode.Single:
					behavior.InstanceContextMode = InstanceContextMode.Single;
					break;
				default:
					behavior.InstanceContextMode = InstanceContextMode.PerSession;
					break;
			}

			// Multiple lets WCF dispatch calls concurrently on one service object, which matters
			// for Single and PerSession instances.
			behavior.ConcurrencyMode = ConcurrencyMode.Multiple;
			behavior.IncludeExceptionDetailInFaults = true;
		}

		public void Open()
		{
			_host.Open();
		}

		public void Close()
		{
			try
			{
				// Close is graceful only from the Opened state; in any other state, or when Close
				// throws (for example on a timeout), the host is aborted so the error does not
				// reach the caller.
				if (_host.State == CommunicationState.Opened)
					_host.Close();
				else
					_host.Abort();
			}
			catch
			{
				_host.Abort();
			}
		}

		public void Abort()
		{
			// Abort drops the host at once, without waiting for calls still running.
			_host.Abort();
		}
	}
}
