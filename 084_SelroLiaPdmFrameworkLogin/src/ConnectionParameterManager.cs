/*
 * Keeps the list of remembered servers and their users, plus three login flags, persisted under
 * the current user's registry key ending in Connections. Load fills the list from the registry, or
 * from setup defaults when that key does not exist yet. Save(ConnectionParameters) moves the
 * server and user just used to the front, renumbers Rank values and rewrites the whole key.
 * GetConnectionParameters turns the front server and its front user back into parameters for an
 * automatic login, so list order doubles as most-recently-used order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Encryption;

namespace SelroLia.PdmFramework.Login
{
	internal class ConnectionParameterManager
	{
		/// <summary>
		/// Ordered by Rank, index 0 being the most recently used server.
		/// </summary>
		public List<ServerConnectionParameters> Servers = new List<ServerConnectionParameters>();
		/// <summary>
		/// RememberMe and RememberAll are filled from ConnectionParameters.RememberLogin and
		/// RememberPassword respectively.
		/// </summary>
		public bool RememberMe = true;
		public bool RememberAll;
		public bool AutoConnect;

		public void Load()
		{
			Servers.Clear();

            using ( var key = Registry.CurrentUser.OpenSubKey( RootKey ) )
            {
                // No saved key yet: build a single entry from setup defaults, with the server name
                // defaulting to this machine and authentication to Windows.
                if ( key == null )
                {
					RememberMe  = ProductConfiguration.GetSetupDefaultValue( "RememberMe", RememberMe );
					RememberAll = ProductConfiguration.GetSetupDefaultValue( "RememberAll", RememberAll );
					AutoConnect = ProductConfiguration.GetSetupDefaultValue( "AutoConnect", AutoConnect );

					var serverName = ProductConfiguration.GetSetupDefaultValue( "ServerName", Environment.MachineName );

					if ( !string.IsNullOrWhiteSpace( serverName ) )
					{
						var serverParameters = new ServerConnectionParameters
						{
							ServerName = serverName
						};

						var user = new UserConnectionParameters
						{
							Authentication = ProductConfiguration.GetSetupDefaultValue( "Authentication", AuthenticationType.Windows )
						};

						if ( user.Authentication == AuthenticationType.Server )
						{
							user.Name  = ProductConfiguration.GetSetupDefaultValue( "Login", string.Empty );
							// A server login starts with the empty-password hash rather than with
							// no password.
							user.Password = MD5HashString.EmptyStringHash;
						}

						serverParameters.Users.Add( user );
						Servers.Add( serverParameters );
					}

					return;
                }

                using ( key )
                {
                    // Flags are stored as DWORD 0 or 1; a value of another registry type makes the
                    // int cast throw, and a missing value keeps the current field value.
                    RememberMe  = ((int)key.GetValue( "RememberMe",  RememberMe  ? 1 : 0 ) != 0);
                    RememberAll = ((int)key.GetValue( "RememberAll", RememberAll ? 1 : 0 ) != 0);
					AutoConnect = ((int)key.GetValue( "AutoConnect", AutoConnect ? 1 : 0 ) != 0);

                    // Each subkey holds one server, which reads its own values and users.
                    foreach ( var name in key.GetSubKeyNames() )
                    {
                        var serverParameters = new ServerConnectionParameters();
                        serverParameters.Load( key, name );
                        Servers.Add( serverParameters );
                    }

					// Ascending Rank puts the most recently used server first.
					Servers.Sort( (x, y) => x.Rank - y.Rank );
                }
            }
		}

		public void Save( string serverAddress = null )
		{
            // The whole Connections tree is deleted and rebuilt, so servers no longer in the list,
            // and a LastServerAddress not passed this time, disappear from the registry.
            var connectionsKey = Registry.CurrentUser.OpenSubKey( RootKey );

            if ( connectionsKey != null )
            {
                connectionsKey.Close();
                Registry.CurrentUser.DeleteSubKeyTree( RootKey );
            }

            using ( connectionsKey = Registry.CurrentUser.CreateSubKey( RootKey ) )
            {
                connectionsKey.SetValue( "RememberMe",  RememberMe  ? 1 : 0 );
                connectionsKey.SetValue( "RememberAll", RememberAll ? 1 : 0 );
                connectionsKey.SetValue( "AutoConnect", AutoConnect ? 1 : 0 );

				if ( !string.IsNullOrEmpty( serverAddress ))
				{
					connectionsKey.SetValue("LastServerAddress", serverAddress);
				}

				// Each server writes its own subkey under the freshly created key.
				Servers.ForEach( s => s.Save( connectionsKey ) );
            }
		}

		/// <summary>
		/// Returns null when there is no server, no user, or a server-login user with no saved
		/// password, so no automatic login can be built.
		/// </summary>
		public ConnectionParameters GetConnectionParameters()
		{
			var serverParameters = Servers.FirstOrDefault();
			
			if ( serverParameters is null )
			{
				return null;
			}

			var connectionParameters = new ConnectionParameters
			{
				ServerName            = serverParameters.ServerName,
				ProxyAddress          = serverParameters.ProxyAddress,
				ProxyPort             = serverParameters.ProxyPort,
				Communication         = serverParameters.Communication,
				CompressionAlgorithm  = serverParameters.CompressionAlgorithm,
				DataSerializerAlgorithm = serverParameters.DataSerializerAlgorithm,
			};
			
			var user = serverParameters.Users.FirstOrDefault();
			
			if ( user is null )
			{
				return null;
			}

			connectionParameters.ConfigurationKey = user.ConfigurationKey;

			if ( user.Authentication == AuthenticationType.Server )
			{
				if ( string.IsNullOrEmpty( user.Password ) )
				{
					return null;
				}

				// The stored password is already the hash, so it is handed on with
				// PasswordEncrypted set and Save will not hash it again.
				connectionParameters.UserName          = user.Name;
				connectionParameters.Password          = user.Password;
				connectionParameters.PasswordEncrypted = true;
			}

			return connectionParameters;
		}

		/// <summary>
		/// Records the connection just used: the server moves to the front of Servers and the user
		/// to the front of its Users, then everything is written to the registry.
		/// </summary>
		public void Save( ConnectionParameters connectionParams, string serverAddress = null )
		{
			RememberMe  = connectionParams.RememberLogin;
			RememberAll = connectionParams.RememberPassword;
			AutoConnect = connectionParams.AutoConnect;

			// Servers are matched by name ignoring case; an existing entry is taken out so it can
			// be reinserted at index 0.
			var serverParameters = Servers.FirstOrDefault( s => string.Compare( s.ServerName, connectionParams.ServerName, ignoreCase: true ) == 0 );

			if ( serverParameters is null )
			{
				serverParameters = new ServerConnectionParameters();
			}
			else
			{
				Servers.Remove( serverParameters );
			}

			serverParameters.ServerName           = connectionParams.ServerName;
			serverParameters.ProxyAddress         = connectionParams.ProxyAddress;
			serverParameters.ProxyPort            = connectionParams.ProxyPort;
			serverParameters.Communication        = connectionParams.Communication;
			serverParameters.CompressionAlgorithm = connectionParams.CompressionAlgorithm;
			serverParameters.DataSerializerAlgorithm = connectionParams.DataSerializerAlgorithm;

			// An empty user name means Windows authentication.
			var user = new UserConnectionParameters
			{
				ConfigurationKey  = connectionParams.ConfigurationKey,
				ConfigurationName = connectionParams.ConfigurationName,
				Authentication    = string.IsNullOrEmpty( connectionParams.UserName ) ? AuthenticationType.Windows : AuthenticationType.Server
			};

			if ( user.Authentication == AuthenticationType.Server )
            {
	            user.Name = connectionParams.UserName;
            }

			if ( user.Authentication == AuthenticationType.Server && connectionParams.RememberPassword )
			{
				user.RememberPassword = true;
				// Plain passwords are hashed before storage; already hashed ones, as returned by
				// GetConnectionParameters, are kept as they are.
				user.Password         = connectionParams.PasswordEncrypted ? connectionParams.Password : MD5HashString.Encrypt( connectionParams.Password ?? string.Empty );
			}

			// Drop the previous entry for this identity: any Windows user is replaced, while
			// server users are matched by name ignoring case.
			if ( user.Authentication == AuthenticationType.Windows )
			{
				serverParameters.Users.RemoveAll( u => u.Authentication == AuthenticationType.Windows );
			}
			else
			{
				serverParameters.Users.RemoveAll( u => u.Authentication == AuthenticationType.Server && string.Compare( u.Name, connectionParams.UserName, ignoreCase: true ) == 0 );
			}

			Servers.Insert( 0, serverParameters );

			int rank = 0;
			// Ranks are renumbered from 0 in list order, e.g. servers A(0), B(1) saved for B
			// become B(0), A(1).
			Servers.ForEach( s => s.Rank = rank++ );

			// With RememberLogin off, a server login's old entry was removed above and nothing
			// replaces it, so that login is forgotten; a Windows user is always re-added.
			if ( connectionParams.RememberLogin || user.Authentication == AuthenticationType.Windows )
			{
				serverParameters.Users.Insert( 0, user );
			}

			rank = 0;
			serverParameters.Users.ForEach( u => u.Rank = rank++ );

			Save( serverAddress );
		}

		/// <summary>
		/// Opened relative to HKEY_CURRENT_USER.
		/// </summary>
		private static string RootKey => ProductConfiguration.RegistryKey + "\\Connections";
    }
}
