using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Connection;
using SelroLia.DOCs.Common.Plugins;

namespace SelroLia.DOCs.Model
{
	/// <summary>
	/// Hands the interactive login (the connection window, the connection settings and the update
	/// window) to the universal login library (<see cref="AdditionalAssemblies.UniversalLogin"/>),
	/// which implements <see cref="ILoginGateway"/>; the library is loaded on first use.
	/// </summary>
	internal static class LoginGateway
	{
		private static readonly object _sync = new object();
		private static ILoginGateway _gateway;

		private static ILoginGateway Gateway
		{
			get
			{
				lock (_sync)
				{
					if (_gateway == null)
					{
						var type = new AssemblyLoader(AdditionalAssemblies.UniversalLogin).GetInterfaceInAssembly<ILoginGateway>(true);
						_gateway = (ILoginGateway)Activator.CreateInstance(type, true);
					}

					return _gateway;
				}
			}
		}

		public static bool ConnectInternal(IConnectCallback connectCallback, bool reregister, Guid? activeConfiguration)
		{
			return Gateway.ConnectInternal(connectCallback, reregister, activeConfiguration);
		}

		public static bool SetConnectionParameters(IConnectCallback connectCallback, Guid? activeConfiguration)
		{
			return Gateway.SetConnectionParameters(connectCallback, activeConfiguration);
		}

		public static bool RunUpdate(IConnectCallback connectCallback, string message, string errorDetails, Version updateVersion,
			bool updateRequestRequired, string serverName, string userName, string password, CommunicationMode communication, object ownerWindow)
		{
			return Gateway.RunUpdate(connectCallback, message, errorDetails, updateVersion, updateRequestRequired, serverName, userName,
				password, communication, ownerWindow);
		}
	}
}
