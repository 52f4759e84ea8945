/*
 * Reports whether a TCP connection can be opened to a "host:port" string. A host that is not an IP
 * literal is resolved through DNS to the last IPv4 address it lists. Malformed input, a failed
 * lookup or a refused connection gives false rather than an exception.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace SelroLia.DOCs.Server.NetworkDiagnostics
{
    internal static class NetworkDiagnosticsManager
    {
        public static bool Check(string address)
        {
            // Exactly one colon is required, so "srv:80" passes, while a bare host or an IPv6
            // literal such as "::1:80" returns false at once.
            if (string.IsNullOrWhiteSpace(address) || address.Count(s => s == ':') != 1)
                return false;

            try
            {
                string[] addressTokens = address.Split(':');

                string host = addressTokens[0];
                int port = int.Parse(addressTokens[1]);

                if (!IPAddress.TryParse(host, out IPAddress ipAddress))
                    ipAddress = Dns.GetHostEntry(host).AddressList.LastOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork);

                if (ipAddress == null)
                    return false;

                using (TcpClient client = new TcpClient())
                    client.Connect(ipAddress, port);

                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
