using System;
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model
{
	/// <summary>
	/// The connection of the program: the first connection opened in the process (the one a
	/// program opens at its start) is published here, for the code that is given no connection of
	/// its own (macros, reports, plug-ins, the obsolete serializer overloads). It is withdrawn when
	/// that connection is closed.
	/// </summary>
	public static class ServerGateway
	{
		private static ServerConnection _connection;

		/// <summary>
		/// The published connection, or null. <see cref="ServerConnection"/> sets it after a
		/// successful connect and clears it on close.
		/// </summary>
		internal static ServerConnection _serverConnection
		{
			get => _connection;
			set
			{
				if (ReferenceEquals(_connection, value))
					return;

				if (_connection != null)
					_connection.ConnectionRestored -= OnConnectionRestored;

				_connection = value;

				if (_connection != null)
					_connection.ConnectionRestored += OnConnectionRestored;
			}
		}

		/// <summary>
		/// The published connection.
		/// </summary>
		/// <exception cref="InvalidOperationException">No connection is open.</exception>
		public static ServerConnection Connection => _connection ?? throw new InvalidOperationException(Messages.ServerConnectionIsNotEstablishedError);

		/// <summary>
		/// Whether a connection is published and connected.
		/// </summary>
		public static bool IsConnected => _connection != null && _connection.IsConnected;

		/// <summary>
		/// The parameters the published connection was opened with.
		/// </summary>
		public static ConnectionParameters ConnectionParameters => Connection.ConnectionParameters;

		/// <summary>
		/// The mail of the published connection.
		/// </summary>
		public static MailService Mail => Connection.Mail;

		/// <summary>
		/// Raised when the published connection is restored after it was lost.
		/// </summary>
		public static event EventHandler ConnectionRestored;

		/// <summary>
		/// Closes the published connection (it is withdrawn as it closes).
		/// </summary>
		public static void Disconnect()
		{
			ServerConnection connection = _connection;
			if (connection == null)
				return;

			try
			{
				connection.Close();
			}
			finally
			{
				if (ReferenceEquals(_connection, connection))
					_serverConnection = null;
			}
		}

		private static void OnConnectionRestored(object sender, EventArgs e)
		{
			ConnectionRestored?.Invoke(sender, e);
		}
	}
}
