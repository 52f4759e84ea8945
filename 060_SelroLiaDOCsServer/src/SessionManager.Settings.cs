using System.Reflection;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.RPC.Server;

namespace SelroLia.DOCs.Server
{
	public static partial class SessionManager
	{
		/// <summary>
		/// Reads the session settings (SessionLostTimeout, SessionIdleTimeout, SessionKeepAlive)
		/// and the transport (CommunicationMode, DataSerializer, Compression) from the server
		/// program's configuration. Runs before the service hosts are created, which take these
		/// values.
		/// </summary>
		/// <param name="assembly">The server program, whose configuration file is read.</param>
		public static void ReloadAppConfiguration(Assembly assembly)
		{
			SessionSettings.InitializeSettings(assembly);
			DataFormatterSettings.InitializeClientAppSettings(assembly);
		}
	}
}
