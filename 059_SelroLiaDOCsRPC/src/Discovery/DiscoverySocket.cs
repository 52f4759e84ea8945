using System;
using System.Net;
using System.Net.Sockets;

namespace SelroLia.DOCs.RPC.Discovery
{
	/// <summary>
	/// A UDP socket of the discovery channel together with the machine address it was set up for
	/// (the interface its multicast membership uses).
	/// </summary>
	internal sealed class DiscoverySocket : IDisposable
	{
		private volatile bool _isDisposed;

		public DiscoverySocket(Socket socket, IPAddress address)
		{
			Socket = socket ?? throw new ArgumentNullException(nameof(socket));
			Address = address ?? throw new ArgumentNullException(nameof(address));
		}

		public Socket Socket { get; }

		public IPAddress Address { get; }

		public bool IsDisposed => _isDisposed;

		/// <summary>
		/// Binds to the discovery port on every local address of the socket's family, so the
		/// socket receives what is sent to the discovery multicast group.
		/// </summary>
		public void BindToDiscoveryPort()
		{
			var any = Socket.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any;
			Socket.Bind(new IPEndPoint(any, DiscoveryConstants.MulticastEndPoint.Port));
		}

		public void Dispose()
		{
			if (_isDisposed)
				return;
			_isDisposed = true;
			try
			{
				Socket.Close();
			}
			catch
			{
			}
		}
	}
}
