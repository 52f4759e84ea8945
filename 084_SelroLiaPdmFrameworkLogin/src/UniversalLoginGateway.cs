using System;
using System.Windows;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Connection;

namespace SelroLia.PdmFramework.Login
{
	/// <summary>
	/// The login gate the object model loads from this library (its <c>LoginGateway</c>, for the
	/// interactive <c>ServerConnection.Open()</c>): shows the login window with the model's connect
	/// callback, which holds the connection once the window has connected.
	/// </summary>
	internal sealed class UniversalLoginGateway : ILoginGateway
	{
		public bool ConnectInternal( IConnectCallback connectCallback, bool reregister, Guid? activeConfiguration )
		{
			return ShowLoginView( connectCallback, reregister, activeConfiguration );
		}

		/// <summary>
		/// The window is shown even when the saved connection connects unasked.
		/// </summary>
		public bool SetConnectionParameters( IConnectCallback connectCallback, Guid? activeConfiguration )
		{
			return ShowLoginView( connectCallback, true, activeConfiguration );
		}

		/// <summary>
		/// Tells the user the update the server asks for; this library runs no update, so nothing
		/// is updated.
		/// </summary>
		public bool RunUpdate( IConnectCallback connectCallback, string message, string errorDetails, Version updateVersion,
			bool updateRequestRequired, string serverName, string userName, string password, CommunicationMode communication, object ownerWindow )
		{
			var text = string.IsNullOrEmpty( errorDetails ) ? message : message + Environment.NewLine + Environment.NewLine + errorDetails;
			ErrorMessageBox.Show( ownerWindow as Window, null, text );
			return false;
		}

		private static bool ShowLoginView( IConnectCallback connectCallback, bool reregister, Guid? activeConfiguration )
		{
			var connections = new ConnectionParameterManager();
			connections.Load();

			using var view = new LoginView( connectCallback, null, IntPtr.Zero );
			view.Initialize( connections, reregister, activeConfiguration );
			return view.ShowDialog() == true;
		}
	}
}
