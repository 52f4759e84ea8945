using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SelroLia.DOCs.RPC.Discovery
{
	/// <summary>
	/// UDP multicast channel shared by the discovery server and client. Messages go to the
	/// discovery group (DiscoveryConstants.MulticastEndPoint). Every received datagram is read as a
	/// SearchMessage: a NotifyMessage is an answer (OnResponseReceived), any other message a
	/// search request (OnRequestReceived).
	/// </summary>
	public abstract class DiscoveryChannel : IDisposable
	{
		private readonly object _sync = new object();
		private DiscoverySocket _broadcastSocket;
		private DiscoverySocket _responseSocket;
		private volatile bool _isDisposed;

		public bool IsDisposed => _isDisposed;

		/// <summary>
		/// Starts receiving the search requests and notifications sent to the discovery group.
		/// </summary>
		protected void BeginListeningForBroadcasts()
		{
			lock (_sync)
			{
				if (_isDisposed || _broadcastSocket != null)
					return;

				var socket = SockeelreRio.CreateUdpMulticastSocket();
				try
				{
					socket.BindToDiscoveryPort();
				}
				catch
				{
					socket.Dispose();
					throw;
				}

				_broadcastSocket = socket;
				StartReceiving(socket);
			}
		}

		protected void StopListeningForBroadcastsAsync()
		{
			DiscoverySocket socket;
			lock (_sync)
			{
				socket = _broadcastSocket;
				_broadcastSocket = null;
			}
			socket?.Dispose();
		}

		protected void StopListeningForResponsesAsync()
		{
			DiscoverySocket socket;
			lock (_sync)
			{
				socket = _responseSocket;
				_responseSocket = null;
			}
			socket?.Dispose();
		}

		/// <summary>
		/// Starts receiving the answers to this channel's messages (before the first send, so no
		/// answer is missed).
		/// </summary>
		protected void StartListen()
		{
			GetResponseSocket();
		}

		/// <summary>
		/// Sends the serialized message to the discovery group from the answer socket, which is
		/// opened (and starts receiving) on first use.
		/// </summary>
		protected void SendMessageAsync(ArraySegment<byte> data)
		{
			var socket = GetResponseSocket();
			if (socket == null)
				return;

			try
			{
				socket.Socket.SendTo(data.Array, data.Offset, data.Count, SocketFlags.None, DiscoveryConstants.MulticastEndPoint);
			}
			catch (ObjectDisposedException)
			{
			}
			catch (SocketException)
			{
				// Discovery is best effort: a message that cannot be sent is dropped.
			}
		}

		private DiscoverySocket GetResponseSocket()
		{
			lock (_sync)
			{
				if (_isDisposed)
					return null;

				var socket = _responseSocket;
				if (socket != null)
					return socket;

				socket = SockeelreRio.CreateUdpSocket();
				try
				{
					socket.BindToDiscoveryPort();
				}
				catch
				{
					socket.Dispose();
					throw;
				}

				_responseSocket = socket;
				StartReceiving(socket);
				return socket;
			}
		}

		/// <summary>
		/// Dispatches a received message; overrides may move the handling to another thread.
		/// </summary>
		protected virtual void OnDeserializeMessage(SearchMessage message)
		{
			if (_isDisposed || message == null)
				return;

			if (message is NotifyMessage notify)
				OnResponseReceived(notify);
			else
				OnRequestReceived(message);
		}

		protected virtual void OnRequestReceived(SearchMessage message)
		{
		}

		protected virtual void OnResponseReceived(NotifyMessage message)
		{
		}

		private void StartReceiving(DiscoverySocket socket)
		{
			var thread = new Thread(() => ReceiveLoop(socket))
			{
				IsBackground = true,
				Name = "Service discovery",
			};
			thread.Start();
		}

		private void ReceiveLoop(DiscoverySocket socket)
		{
			var buffer = new byte[DiscoveryConstants.DefaultUdpSocketBufferSize];

			while (!_isDisposed && !socket.IsDisposed)
			{
				int count;
				try
				{
					EndPoint remote = socket.Socket.AddressFamily == AddressFamily.InterNetworkV6
						? new IPEndPoint(IPAddress.IPv6Any, 0)
						: new IPEndPoint(IPAddress.Any, 0);
					count = socket.Socket.ReceiveFrom(buffer, ref remote);
				}
				catch (ObjectDisposedException)
				{
					return;
				}
				catch (SocketException)
				{
					if (socket.IsDisposed)
						return;
					continue;
				}

				if (count <= 0)
					continue;

				SearchMessage message;
				try
				{
					message = MessageSerializer.Deserialize(buffer, count);
				}
				catch
				{
					// Datagrams that are not discovery messages are ignored.
					continue;
				}

				try
				{
					OnDeserializeMessage(message);
				}
				catch
				{
				}
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			if (_isDisposed)
				return;
			_isDisposed = true;

			if (disposing)
			{
				StopListeningForBroadcastsAsync();
				StopListeningForResponsesAsync();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
