/*
 * Resolves host names to IP addresses and tests whether an address belongs to this machine. The
 * machine's local addresses come from a DNS lookup of its own host name, and only the IPv4 entries
 * are kept.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace SelroLia.DOCs.ShellExtension
{
	public static class IpHelper
	{
		public static bool IsLocalOrLoopback(this IPAddress address)
		{
			if (address == null)
				return false;

			if (IPAddress.IsLoopback(address))
				return true;

			var localIpAddresses = GetLocalIPAddresses();
			// Compares the text form against the local IPv4 list, so a non-loopback IPv6 address
			// of this host returns false.
			return localIpAddresses.Exists(ip => ip.ToString().Equals(address.ToString()));
		}

		public static List<IPAddress> GetLocalIPAddresses()
		{
			var hostName = Dns.GetHostName();
			var ip = Dns.GetHostEntry(hostName);
			var localIPAddresses = new List<IPAddress>();
			foreach (var ipAddress in ip.AddressList)
			{
				if (ipAddress.AddressFamily == AddressFamily.InterNetwork)
					localIPAddresses.Add(ipAddress);
			}

			return localIPAddresses;
		}

		public static IPAddress GetResolvedConnecionIPAddress(string serverNameOrURL)
		{
			var result = false;
			IPHostEntry hostEntry = null;
			var resolvedAddress = default(IPAddress);

			try
			{
				// A literal address is returned as parsed, IPv6 included, and no DNS lookup is
				// made.
				if (!IPAddress.TryParse(serverNameOrURL, out resolvedAddress))
				{
					hostEntry = Dns.GetHostEntry(serverNameOrURL);
					if (hostEntry != null && hostEntry.AddressList != null && hostEntry.AddressList.Length > 0)
					{
						// A single DNS result is used whatever its address family. When there are
						// several, the first IPv4 one wins, and null is returned if none is IPv4.
						// Any exception, such as an unknown host, also gives null.
						if (hostEntry.AddressList.Length == 1)
						{
							resolvedAddress = hostEntry.AddressList[0];
							result = true;
						}
						else
						{
							foreach (IPAddress addr in hostEntry.AddressList)
							{
								if (addr.AddressFamily == AddressFamily.InterNetwork)
								{
									resolvedAddress = addr;
									result = true;
									break;
								}
							}
						}
					}
				}
				else
				{
					result = true;
				}

				return result ? resolvedAddress : null;
			}
			catch { }

			return null;
		}
	}
}
