using System;
using System.Collections.Generic;

using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.WCF.Communication;

namespace SelroLia.DOCs.WCF.Host
{
	/// <summary>
	/// The WCF service hosts of one server (one per hosted service type) and the containment that
	/// starts and stops them.
	/// </summary>
	internal sealed class ServerServiceHostManager : IDisposable
	{
		private readonly List<ServerServiceHostPacket> _hosts = new List<ServerServiceHostPacket>();
		private Action _onClosed;
		private Action _onFaulted;
		private bool _disposed;

		public ServerServiceHostManager(ServerSettings settings)
		{
			Settings = settings ?? throw new ArgumentNullException(nameof(settings));
			Containment = new WcfServerContainment(settings, this);
		}

		public ServerSettings Settings { get; }

		public ServerContainment Containment { get; }

		/// <summary>
		/// Closing or faulting of any host is reported through these callbacks.
		/// </summary>
		public void SetEvents(Action onClosed, Action onFaulted)
		{
			_onClosed = onClosed;
			_onFaulted = onFaulted;
		}

		/// <summary>
		/// Adds a host for the service type; endpoints are added to the returned packet.
		/// </summary>
		public ServerServiceHostPacket AddService(ServiceConfiguration service, Type serviceType, bool publishMetadata, int id)
		{
			if (_disposed)
				throw new ObjectDisposedException(nameof(ServerServiceHostManager));

			var packet = new ServerServiceHostPacket(Settings, service, serviceType, publishMetadata, id);
			packet.Closed += (s, e) => _onClosed?.Invoke();
			packet.Faulted += (s, e) => _onFaulted?.Invoke();
			_hosts.Add(packet);
			return packet;
		}

		/// <summary>
		/// Opens every host; if one fails, the ones already open are aborted and the error is
		/// rethrown.
		/// </summary>
		public void Open()
		{
			var opened = new List<ServerServiceHostPacket>(_hosts.Count);
			try
			{
				foreach (var host in _hosts)
				{
					host.Open();
					opened.Add(host);
				}
			}
			catch
			{
				foreach (var host in opened)
					host.Abort();
				throw;
			}
		}

		public void Close()
		{
			foreach (var host in _hosts)
				host.Close();
		}

		public void Kill()
		{
			foreach (var host in _hosts)
				host.Abort();
		}

		public void Dispose()
		{
			if (_disposed)
				return;
			_disposed = true;
			Kill();
			_hosts.Clear();
		}
	}
}
