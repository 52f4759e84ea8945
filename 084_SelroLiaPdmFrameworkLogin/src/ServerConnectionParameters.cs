using System;
using System.Collections.Generic;
using Microsoft.Win32;
using SelroLia.DOCs.Common;

namespace SelroLia.PdmFramework.Login
{
	/// <summary>
	/// How a saved user signs in: with the Windows account or with a name and password of the server.
	/// </summary>
	internal enum AuthenticationType
	{
		Windows = 0,
		Server = 1
	}

	/// <summary>
	/// A server of the saved connections list: its name, the proxy and transport chosen for it and
	/// the users that signed in to it, kept as a subkey (named by the server) of the connections key.
	/// </summary>
	internal class ServerConnectionParameters
	{
		private const string UsersKeyName = "Users";

		public string ServerName;
		public string ProxyAddress;
		public int ProxyPort;
		public CommunicationMode? Communication;
		public CompressionAlgorithm? CompressionAlgorithm;
		public DataSerializerAlgorithm? DataSerializerAlgorithm;

		/// <summary>
		/// Place in the most-recently-used order, 0 being the last used.
		/// </summary>
		public int Rank;

		public List<UserConnectionParameters> Users = new List<UserConnectionParameters>();

		public void Load( RegistryKey connectionsKey, string name )
		{
			using ( var key = connectionsKey.OpenSubKey( name ) )
			{
				ServerName   = key.GetValue( "ServerName" ) as string ?? name;
				ProxyAddress = key.GetValue( "ProxyAddress" ) as string;
				ProxyPort    = (int)key.GetValue( "ProxyPort", 0 );
				Rank         = (int)key.GetValue( "Rank", 0 );

				Communication           = ReadEnum<CommunicationMode>( key, "Communication" );
				CompressionAlgorithm    = ReadEnum<CompressionAlgorithm>( key, "CompressionAlgorithm" );
				DataSerializerAlgorithm = ReadEnum<DataSerializerAlgorithm>( key, "DataSerializerAlgorithm" );

				Users.Clear();

				using ( var usersKey = key.OpenSubKey( UsersKeyName ) )
				{
					if ( usersKey != null )
					{
						foreach ( var userKeyName in usersKey.GetSubKeyNames() )
						{
							using ( var userKey = usersKey.OpenSubKey( userKeyName ) )
							{
								Users.Add( UserConnectionParameters.Load( userKey ) );
							}
						}
					}
				}

				Users.Sort( ( x, y ) => x.Rank - y.Rank );
			}
		}

		public void Save( RegistryKey connectionsKey )
		{
			using ( var key = connectionsKey.CreateSubKey( ServerName ) )
			{
				// The name is kept as typed too: the key name matches it ignoring case only.
				key.SetValue( "ServerName", ServerName );

				if ( !string.IsNullOrEmpty( ProxyAddress ) )
				{
					key.SetValue( "ProxyAddress", ProxyAddress );
				}

				key.SetValue( "ProxyPort", ProxyPort );
				key.SetValue( "Rank", Rank );

				// A transport left to the default is not written, so it reads back as null.
				if ( Communication.HasValue )
				{
					key.SetValue( "Communication", (int)Communication.Value );
				}

				if ( CompressionAlgorithm.HasValue )
				{
					key.SetValue( "CompressionAlgorithm", (int)CompressionAlgorithm.Value );
				}

				if ( DataSerializerAlgorithm.HasValue )
				{
					key.SetValue( "DataSerializerAlgorithm", (int)DataSerializerAlgorithm.Value );
				}

				using ( var usersKey = key.CreateSubKey( UsersKeyName ) )
				{
					for ( int i = 0; i < Users.Count; i++ )
					{
						using ( var userKey = usersKey.CreateSubKey( i.ToString() ) )
						{
							Users[i].Save( userKey );
						}
					}
				}
			}
		}

		private static T? ReadEnum<T>( RegistryKey key, string name ) where T : struct
		{
			var value = key.GetValue( name );
			return value is int number ? (T)Enum.ToObject( typeof( T ), number ) : (T?)null;
		}
	}

	/// <summary>
	/// A user of a saved server: the authentication, the name and (when remembered) the password
	/// hash, and the client configuration last chosen.
	/// </summary>
	internal class UserConnectionParameters
	{
		public AuthenticationType Authentication;
		public string Name;

		/// <summary>
		/// MD5 hash of the password, kept only when <see cref="RememberPassword"/> is set.
		/// </summary>
		public string Password;
		public bool RememberPassword;

		public Guid ConfigurationKey;
		public string ConfigurationName;

		public int Rank;

		public static UserConnectionParameters Load( RegistryKey key )
		{
			var user = new UserConnectionParameters
			{
				Authentication    = (AuthenticationType)(int)key.GetValue( "Authentication", (int)AuthenticationType.Windows ),
				Name              = key.GetValue( "Name" ) as string,
				Password          = key.GetValue( "Password" ) as string,
				RememberPassword  = (int)key.GetValue( "RememberPassword", 0 ) != 0,
				ConfigurationName = key.GetValue( "ConfigurationName" ) as string,
				Rank              = (int)key.GetValue( "Rank", 0 )
			};

			Guid.TryParse( key.GetValue( "ConfigurationKey" ) as string, out user.ConfigurationKey );
			return user;
		}

		public void Save( RegistryKey key )
		{
			key.SetValue( "Authentication", (int)Authentication );
			key.SetValue( "Rank", Rank );
			key.SetValue( "RememberPassword", RememberPassword ? 1 : 0 );
			key.SetValue( "ConfigurationKey", ConfigurationKey.ToString() );

			if ( !string.IsNullOrEmpty( Name ) )
			{
				key.SetValue( "Name", Name );
			}

			if ( !string.IsNullOrEmpty( ConfigurationName ) )
			{
				key.SetValue( "ConfigurationName", ConfigurationName );
			}

			if ( RememberPassword && !string.IsNullOrEmpty( Password ) )
			{
				key.SetValue( "Password", Password );
			}
		}
	}
}
