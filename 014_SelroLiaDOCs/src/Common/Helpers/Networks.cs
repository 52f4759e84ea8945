/*
 * Reads the OS TCP tables to test whether a port is in use or to find the first free one. It also
 * picks one primary network interface and reports its IPv4 and MAC address. The interface must be
 * up, not loopback, and have a physical address, with descriptions lacking "virtual" preferred.
 * Each getter's result, fallback included, is kept in a static field and returned on later calls.
 * Reset clears only the two IP caches.
 */
namespace SelroLia.DOCs.Common.Helpers
{
	using System;
	using System.Linq;
	using System.Net;
	using System.Net.NetworkInformation;
	using System.Runtime.InteropServices;

	// NOTE: https://docs.microsoft.com/en-us/dotnet/standard/microsoft-extensions/pooling-http-connections в целом никто не рекоммендует пулить такие штуки как и время жизни кеширование, кеширование там занимает в основном только 1 секунду
	public static class Networks
	{
		/// <summary>
		/// Once set, these are returned without querying interfaces again; a cached fallback such
		/// as IPAddress.None sticks until Reset.
		/// </summary>
		private static IPAddress _machineIPAddress;
		private static IPAddress _loopbackIPAddress;
		private static PhysicalAddress _currentMacAddress;

		public static bool IsTcpPortBusy(int port)
		{
			var ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
			// Off Windows, Mono lists every socket of the connection table as a listener (outgoing
			// and TIME-WAIT ones too); there the table's Listen rows are the listening sockets.
			var tcpConnInfoArray = RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
				? ipGlobalProperties.GetActiveTcpListeners()
				: ipGlobalProperties.GetActiveTcpConnections().Where(c => c.State == TcpState.Listen).Select(c => c.LocalEndPoint).ToArray();

			// Only the port is compared, so a listener on any local address counts as busy.
			return tcpConnInfoArray.Any(l => l.Port == port);
		}

		public static int GetAvailableDynamicTcpPort()
		{
			// 49152 is where the IANA dynamic/private range begins.
			return GetAvailableTcpPort(49152);
		}

		public static int GetAvailableTcpPort(int startingPort)
		{
			if (startingPort > UInt16.MaxValue)
			{
				throw new ArgumentException($"Can't be greater than {UInt16.MaxValue}", nameof(startingPort));
			}

			// NOTE: Evaluate current system tcp connections. This is the same information provided by the netstat command
			var ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();

			// Deferred query: the OS tables are read only when Except enumerates it below.
			var busyPorts = ipGlobalProperties
				.GetActiveTcpConnections()
				.Select(c => c.LocalEndPoint)
				.Concat(ipGlobalProperties.GetActiveTcpListeners())
				.Select(e => e.Port)
				;

			const int maxPort = UInt16.MaxValue;

			// Scans startingPort through 65535 in order; FirstOrDefault yields 0 when every port
			// is busy.
			var availablePort = Enumerable.Range(startingPort, maxPort - startingPort + 1)
				.Except(busyPorts)
				.FirstOrDefault();

			return availablePort;
		}

		public static IPAddress GetMachineIPAddress()
		{
			// A null from the lookup is cached as IPAddress.None, so later calls don't retry.
			var ip = _machineIPAddress ?? GetMachineIPAddressCore() ?? IPAddress.None;

			_machineIPAddress = ip;

			return ip;
		}

		public static IPAddress GetLoopbackIPAddress()
		{
			var loopbackIP = _loopbackIPAddress ?? GetLoopbackIPAddresCore() ?? IPAddress.Loopback;

			_loopbackIPAddress = loopbackIP;

			return loopbackIP;
		}

		public static PhysicalAddress GetCurrentMacAddress()
		{
			// Reset leaves this cache alone, so a MAC found once is kept for the process.
			var mac = _currentMacAddress ?? GetCurrentMacAddressCore() ?? PhysicalAddress.None;

			_currentMacAddress = mac;

			return mac;
		}

		private static IPAddress GetMachineIPAddressCore()
		{
			var nic = GetNetworkInterface();

			if (nic == null)
			{
				return null;
			}

			// First IPv4 unicast address; an IPv6-only interface gives null and the getter's
			// fallback.
			var ip = nic.GetIPProperties().UnicastAddresses
					.Where(x => x.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
					.Select(x => x.Address)
					.FirstOrDefault();

			return ip;
		}

		private static IPAddress GetLoopbackIPAddresCore()
		{
			// Takes the first loopback interface the OS lists.
			var nic = NetworkInterface
				.GetAllNetworkInterfaces()
				.FirstOrDefault(x => x.NetworkInterfaceType == NetworkInterfaceType.Loopback);

			if (nic == null)
			{
				return null;
			}

			var ip = nic.GetIPProperties().UnicastAddresses
					.Where(x => x.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
					.Select(x => x.Address)
					.FirstOrDefault();

			return ip;
		}

		private static PhysicalAddress GetCurrentMacAddressCore()
		{
			var nic = GetNetworkInterface();

			return nic?.GetPhysicalAddress();
		}

		private static NetworkInterface GetNetworkInterface()
		{
			var enabledInterfaces = NetworkInterface.GetAllNetworkInterfaces()
				.Where(ni =>
				{
					if (ni.NetworkInterfaceType == NetworkInterfaceType.Loopback)
					{
						return false;
					}

					if (ni.OperationalStatus != OperationalStatus.Up)
					{
						return false;
					}

					// Interfaces without a physical address are dropped here.
					if (ni.GetPhysicalAddress().GetAddressBytes().Length == 0)
					{
						return false;
					}

					return true;
				})
				.OrderByDescending(NetworkKeySelector);

			// Case-insensitive match; when every candidate mentions "virtual", the first ranked
			// one is used, and null when none passed the filter.
			var nic = enabledInterfaces
				.FirstOrDefault(ni => ni.Description.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) == -1)
				??
				enabledInterfaces
				.FirstOrDefault();

			return nic;
		}

		private static int NetworkKeySelector(NetworkInterface ni)
		{
			var runtimeEnvIsWindows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

			// Off Windows every key is 0, and the stable sort keeps the OS order.
			if (!runtimeEnvIsWindows)
			{
				return default;
			}

			var address = ni.GetIPProperties().UnicastAddresses
					.FirstOrDefault(x => x.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);

			// Higher PrefixOrigin ranks first, e.g. Dhcp (3) ahead of Manual (1); interfaces
			// without IPv4 get 0.
			return address != null ? (int)address.PrefixOrigin : default;
		}

		public static void Reset()
		{
			_machineIPAddress = null;
			_loopbackIPAddress = null;
		}
	}
}
