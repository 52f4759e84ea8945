/*
 * Describes one hosted service: its implementation type, optional per-service algorithm overrides
 * and network-discovery options. ServerSettings calls Initialize on each ServiceConfiguration
 * while it is being built. That call links the service to the server settings and filters any
 * overrides with the server's communication mode. Without overrides, the algorithm properties read
 * through to those settings, and they return null before Initialize. WcfServiceConfiguration fixes
 * the mode to Http and reports no ServiceInfo.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.RPC.Discovery;
using SelroLia.DOCs.RPC.Generator;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.RPC.Server
{
	public class ServiceConfiguration
	{
		/// <summary>
		/// Computed on first access from the base type of ServiceType, not from ServiceType itself.
		/// </summary>
		private readonly Lazy<ServiceInfo> _serviceInfo;

		/// <summary>
		/// Null means "inherit from ServerSettings". A non-null value is replaced by its filtered
		/// form in Initialize.
		/// </summary>
		private IReadOnlyCollection<DataSerializerAlgorithm> _dataSerializerAlgorithms;
		private IReadOnlyCollection<CompressionAlgorithm> _compressionAlgorithms;

		public ServiceConfiguration(Type serviceType, IReadOnlyCollection<DataSerializerAlgorithm> dataSerializerAlgorithms = null, IReadOnlyCollection<CompressionAlgorithm> compressionAlgorithms = null,
			NetworkDiscoveryMode networkDiscovery = NetworkDiscoveryMode.None, Action<NetworkDiscoveryOptions> onCreateNetworkDiscovery = null)
		{
			ServiceType = serviceType ?? throw new ArgumentNullException(nameof(serviceType));

			_dataSerializerAlgorithms = dataSerializerAlgorithms;
			_compressionAlgorithms = compressionAlgorithms;

			// A callback given without a mode turns discovery on in Standard mode.
			if (networkDiscovery == NetworkDiscoveryMode.None && onCreateNetworkDiscovery != null)
				networkDiscovery = NetworkDiscoveryMode.Standard;

			NetworkDiscovery = networkDiscovery;
			OnCreateNetworkDiscovery = onCreateNetworkDiscovery;

			_serviceInfo = new Lazy<ServiceInfo>(() => ServiceTypes.GetServiceInfo(ServiceType.BaseType));
		}

		public static ServiceConfiguration Create<TServiceType>(IReadOnlyCollection<DataSerializerAlgorithm> dataSerializerAlgorithms = null, IReadOnlyCollection<CompressionAlgorithm> compressionAlgorithms = null, NetworkDiscoveryMode networkDiscovery = NetworkDiscoveryMode.None, Action<NetworkDiscoveryOptions> onCreateNetworkDiscovery = null)
		{
			return new ServiceConfiguration(typeof(TServiceType), dataSerializerAlgorithms, compressionAlgorithms, networkDiscovery, onCreateNetworkDiscovery);
		}

		public Type ServiceType { get; }

		/// <summary>
		/// Reads the override first, then the server set. The result is null until Initialize has
		/// set Settings.
		/// </summary>
		public IReadOnlyCollection<DataSerializerAlgorithm> DataSerializerAlgorithms => _dataSerializerAlgorithms ?? Settings?.DataSerializerAlgorithms;
		public IReadOnlyCollection<CompressionAlgorithm> CompressionAlgorithms => _compressionAlgorithms ?? Settings?.CompressionAlgorithms;

		public NetworkDiscoveryMode NetworkDiscovery { get; }
		public Action<NetworkDiscoveryOptions> OnCreateNetworkDiscovery { get; }

		/// <summary>
		/// The base class defines no mode of its own. The WCF subclass returns Http.
		/// </summary>
		public virtual CommunicationMode? Communication => null;
		public virtual ServiceInfo ServiceInfo => _serviceInfo.Value;

		public ServerSettings Settings { get; private set; }

		/// <summary>
		/// Called at the end of the ServerSettings constructor. A second call from another
		/// ServerSettings replaces Settings and filters the already-filtered overrides with the new
		/// mode.
		/// </summary>
		internal void Initialize(ServerSettings settings)
		{
			Settings = settings;

			if (_dataSerializerAlgorithms != null)
				_dataSerializerAlgorithms = ServerAlgorithmManager.GetDataSerializerAlgorithms(settings.Communication, _dataSerializerAlgorithms);

			if (_compressionAlgorithms != null)
				_compressionAlgorithms = ServerAlgorithmManager.GetCompressionAlgorithms(_compressionAlgorithms);
		}

		public override string ToString()
		{
			return ServiceType.Name;
		}
	}

	/// <summary>
	/// Needs an interface type and a non-blank name. The base lazy ServiceInfo is never evaluated,
	/// because this override returns null.
	/// </summary>
	public sealed class WcfServiceConfiguration : ServiceConfiguration
	{
		public WcfServiceConfiguration(Type serviceType, Type interfaceType, string name, TransferMode transfer = TransferMode.Default,
			IReadOnlyCollection<DataSerializerAlgorithm> dataSerializerAlgorithms = null, IReadOnlyCollection<CompressionAlgorithm> compressionAlgorithms = null,
			NetworkDiscoveryMode networkDiscovery = NetworkDiscoveryMode.None, Action<NetworkDiscoveryOptions> onCreateNetworkDiscovery = null)
			: base(serviceType, dataSerializerAlgorithms, compressionAlgorithms, networkDiscovery, onCreateNetworkDiscovery)
		{
			// Whitespace-only names count as missing and throw ArgumentNullException.
			if (string.IsNullOrWhiteSpace(name))
				throw new ArgumentNullException(nameof(name));

			InterfaceType = interfaceType ?? throw new ArgumentNullException(nameof(interfaceType));
			Name = name;
			TransferMode = transfer;
		}

		public Type InterfaceType { get; }
		public string Name { get; }
		public TransferMode TransferMode { get; }

		public override CommunicationMode? Communication => CommunicationMode.Http;
		public override ServiceInfo ServiceInfo => null;
	}
}
