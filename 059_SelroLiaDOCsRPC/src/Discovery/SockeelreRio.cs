/*
 * Creates UDP datagram sockets for discovery, using the address family of the machine's IP address
 * and joining the discovery multicast group on that address. The socket and the address are
 * returned together in a DiscoverySocket. If setting any option throws, the socket is disposed
 * before the exception is rethrown, so its handle does not leak.
 */
using System.Net;
using System.Net.Sockets;
using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.RPC.Discovery
{
	internal static class SockeelreRio
	{
		internal static DiscoverySocket CreateUdpSocket()
		{
			IPAddress machineIPAddress = Networks.GetMachineIPAddress();

			Socket socket = new Socket(machineIPAddress.AddressFamily, SocketType.Dgram, ProtocolType.Udp);

			try
			{
				SetOptions(socket, machineIPAddress);

				return new DiscoverySocket(socket, machineIPAddress);
			}
			catch
			{
				socket?.Dispose();

				throw;
			}
		}

		internal static DiscoverySocket CreateUdpMulticastSocket()
		{
			IPAddress machineIPAddress = Networks.GetMachineIPAddress();

			Socket socket = new Socket(machineIPAddress.AddressFamily, SocketType.Dgram, ProtocolType.Udp);

			try
			{
				// Turning off exclusive use, together with ReuseAddress, lets several processes on
				// one host share the discovery port.
				socket.ExclusiveAddressUse = false;

				SetOptions(socket, machineIPAddress);

				// Loopback lets this host receive its own multicast sends, so a searcher and a
				// server on the same machine can see each other.
				socket.MulticastLoopback = true;

				return new DiscoverySocket(socket, machineIPAddress);
			}
			catch
			{
				socket?.Dispose();

				throw;
			}
		}

		private static void SetOptions(Socket socket, IPAddress ipAddress)
		{
			socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

			// A time-to-live of 4 lets multicast packets cross at most four router hops.
			socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 4);

			socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(DiscoveryConstants.MulticastIPAddress, ipAddress));
		}
	}
}
