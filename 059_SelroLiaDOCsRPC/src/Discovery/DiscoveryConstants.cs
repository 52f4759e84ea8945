/*
 * Holds the shared discovery values: the 16 ms poll slice used by the search loops, the 3 s
 * fallback search time, the multicast and wildcard endpoints and the socket settings.
 */
using System;
using System.Net;

namespace SelroLia.DOCs.RPC.Discovery
{
	static class DiscoveryConstants
	{
		public const int IterationMilliseconds = 16;

		public const int DefaultMulticastTimeToLive = 4;
		public const int DefaultUdpSocketBufferSize = 8192;

		public static readonly IPAddress MulticastIPAddress = IPAddress.Parse("239.255.255.250");
		public static readonly IPEndPoint MulticastEndPoint = new IPEndPoint(MulticastIPAddress, 21320);

		public static readonly IPEndPoint AnyEndPoint = new IPEndPoint(IPAddress.Any, 0);

		public static readonly TimeSpan DefaultSearchTime = TimeSpan.FromSeconds(3);
	}
}
