/*
 * Connects a client to a server and keeps the opened ServerConnection as the one piece of shared
 * state. ConnectAsync sets that connection. ChangePassword, GetServerAddress and
 * SuccesfullyConnect read it, and DisconnectAsync closes and clears it. Known connection failures
 * come back as result objects rather than exceptions; a failure after the connection opens
 * disposes it and rethrows. Server lookup is synchronous for one server, or event-driven for a
 * whole list, where two handlers fill the list and then detach and dispose the searcher.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Connection;
using SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Diagnostics;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.RPC.Discovery;
using SelroLia.DOCs.RPC.Services;
using ServerDescription = SelroLia.DOCs.Common.Connection.ServerDescription;

namespace SelroLia.DOCs.Model
{
	internal sealed class ConnectCallback : IConnectCallback
	{
		/// <summary>
		/// May be null, in which case SuccesfullyConnect completes at once without doing any
		/// loading.
		/// </summary>
		private readonly LoadingCallback _loadingCallback;

		public ConnectCallback( ServerConnection connection, LoadingCallback loadingCallback = null )
		{
			Connection = connection;
			_loadingCallback = loadingCallback;
		}

		public ServerConnection Connection { get; private set; }

		public async Task<ConnectionResultInternal> ConnectAsync( string userName, string password, string server, Guid? configuration, bool passwordEncrypted, IWebProxy proxy, CommunicationMode communication, DataSerializerAlgorithm dataSerializer, CompressionAlgorithm compression, CancellationToken token )
		{
			// Each instance holds at most one connection, so DisconnectAsync must run before
			// connecting again; otherwise this throws instead of replacing an open connection.
			if ( Connection != null )
				throw new InvalidOperationException( Messages.ConnectionAlreadyExists );

			// A null password stays null; the flag passed is the inverse of passwordEncrypted, so
			// plain and already encrypted input are told apart.
			var md5password = password == null ? null : new MD5HashString( password, !passwordEncrypted );

			try
			{
				// Connection is assigned only if OpenAsync completes, so after any failure below
				// it stays null and a retry is allowed.
				Connection = await ServerConnection.OpenAsync( userName, md5password, server, configuration, communication, dataSerializer, compression, proxy, token ).ConfigureAwait( false );
			}
			catch ( ServerNotFoundException e )
			{
				return new ConnectionResultInternal
				{
					Result = ConnectionResultInternalType.ServerNotFound,
					Message = e.Message,
					Information = string.Empty,
				};
			}
			catch ( AuthorizationErrorException e )
			{
				return new ConnectionResultInternal
				{
					Result = ConnectionResultInternalType.AuthorizationError,
					Message = e.Message,
					Information = e.ErrorDetails,
				};
			}
			catch ( LicenseException e )
			{
				return new ConnectionResultInternal
				{
					Result = ConnectionResultInternalType.LicenseError,
					Message = e.Message,
					Information = e.ErrorDetails,
				};
			}
			catch ( ConcurrencyException e )
			{
				// Only concurrency errors copy the update version and update-request flag into the
				// result; exception types not caught here propagate to the caller.
				return new ConnectionResultInternal
				{
					Result = ConnectionResultInternalType.ConcurrencyError,
					Message = e.Message,
					Information = e.ErrorDetails,
					UpdateVersion = e.UpdateVersion,
					UpdateRequestRequired = e.UpdateRequestRequired
				};
			}
			catch ( ServerErrorException e )
			{
				return new ConnectionResultInternal
				{
					Result = ConnectionResultInternalType.ServerError,
					Message = e.Message,
					Information = e.ErrorDetails,
				};
			}

			// Stays false under Windows authentication, because expiry is checked only for
			// password logins.
			var passwordExpired = false;

			try
			{
				// A failure in the subscription or in the user lookup below sends control to the
				// catch, which drops the new connection.
				await Connection.SubscribeAccessChangesAsync( token ).ConfigureAwait( false );
				if ( !Connection.ConnectionParameters.WindowsAuthentication )
				{
					var currentUser = await Connection.ClientView.GetUserAsync( token ).ConfigureAwait( false );
					if ( currentUser != null )
						await currentUser.ParameterValues.LoadParametersAsync( new[] { User.Fields.PasswordExpirationDate }, token ).ConfigureAwait( false );

					// The comparison is strict: a date of yesterday marks the password expired, a
					// date of today does not, and a missing user or null date gives false.
					passwordExpired = currentUser != null && !currentUser.PasswordExpirationDate.IsNull && (DateTime)currentUser.PasswordExpirationDate < DateTime.Today;
				}
			} catch
			{
				// The opened connection is released; an error while closing it must not hide the
				// first error or leave the connection set.
				var connection = Connection;
				// Cleared before Dispose so that Connection is null even if Dispose throws.
				Connection = null;
				try
				{
					connection.Dispose();
				}
				catch
				{
				}
				// Rethrows the original exception, not any error from disposal.
				throw;
			}

			// The hashed password object is returned so the caller holds the same value that was
			// sent to the server.
			return new ConnectionResultInternal
			{
				Result = ConnectionResultInternalType.Success,

				Message = string.Empty,
				Information = string.Empty,

				MD5PasswordString = md5password,
				IsDemo = Connection.IsDemo,
				EvaluationTime = Connection.EvaluationTime,
				UpdateVersion = Connection.UpdateVersion,
				UpdateRequestRequired = Connection.UpdateRequestRequired,
				PasswordExpired = passwordExpired
			};
		}

		public bool ChangePassword( string oldPassword, string newPassword )
		{
			if ( Connection == null )
				return false;

			if ( Connection.ClientView.GetUser().ChangePassword( oldPassword, newPassword, false ) )
			{
				// The stored connection parameters take the new password only when the change
				// succeeded.
				Connection.ConnectionParameters.Password = newPassword;
				return true;
			}

			return false;
		}

		public async Task DisconnectAsync()
		{
			if ( Connection == null )
				return;

			// If CloseAsync throws, Dispose is skipped and Connection stays set.
			await Connection.CloseAsync().ConfigureAwait( false );
			Connection.Dispose();
			Connection = null;
		}

		public ServerDescription GetServerDescription( string server )
		{
			Diagnostics.ServerDescription description = null;

			try
			{
				// Any failure in finding or describing the server is treated the same as not found
				// and yields null.
				description = ServerDiscovery.GetServerDescription( ServerDiscovery.Find( server ) );
			}
			catch
			{
			}

			if ( description == null )
				return null;

			return new ServerDescription( description.ServerName, description.Communication, description.CompressionAlgorithms, description.DataSerializerAlgorithms );
		}

		public void GetServers( IServerList servers )
		{
			// Each call creates a new searcher; OnFindServersCompleted detaches both handlers and
			// disposes it.
			var discovery = ServiceManager.Discovery( SelroLia.DOCs.Data.Services.AppServer.Info.Name );
			discovery.Timeout = servers.LoadTimeout;
			discovery.ServerFound += OnServerFound;
			discovery.ServerSearchCompleted += OnFindServersCompleted;
			// The list is passed as user state, which is how both handlers get it back from their
			// event arguments.
			discovery.AsyncFind( servers );
		}

		private sealed class ConfigurationInfo : IConfiguration
		{
			public ConfigurationInfo( Guid key, string name )
			{
				Key = key;
				Name = name;
			}

			public Guid Key { get; }

			public string Name { get; }

			/// <summary>
			/// Returning the name means anything that formats a configuration as text shows its
			/// name.
			/// </summary>
			public override string ToString()
			{
				return Name;
			}
		}

		private sealed class ProgressAdapter : IProgress
		{
			private readonly ILoginProgress _loginView;

			public ProgressAdapter( ILoginProgress loginView )
			{
				_loginView = loginView;
			}

			public void Report( string description )
			{
				_loginView.Report( description );
			}
		}

		public async Task<System.Collections.Generic.IEnumerable<IConfiguration>> GetConfigurationsAsync( string server, string login, MD5HashString password, CancellationToken token )
		{
			// Uses the default communication mode when discovery returns null; the serializer and
			// compression are always the defaults.
			CommunicationMode communication = GetServerDescription( server )?.Communication ?? DataFormatterSettings.DefaultCommunicationMode;
			DataSerializerAlgorithm dataSerializer = DataFormatterSettings.DefaultDataSerializerAlgorithm;
			CompressionAlgorithm compression = DataFormatterSettings.DefaultCompressionAlgorithm;

			var result = await ServerConnection.GetConfigurationsAsync( login, password, server, communication, dataSerializer, compression, ConfigurationType.Client, token ).ConfigureAwait( false );
			// A null result is passed on as null, not as an empty sequence.
			return result?.Select( c => new ConfigurationInfo( c.Key, c.Value ) ).ToArray();
		}

		public string GetServerAddress( string server )
		{
			// With no server given and a connection open, returns the current connection's
			// address; otherwise discovery runs with endpoints disabled.
			if ( server == null && Connection != null )
				return Connection.ConnectionParameters.GetServerAddress();

			return ServerDiscovery.Find( server, useEndpoints: false ).Address;
		}

		public System.Threading.Tasks.Task SuccesfullyConnect( ILoginProgress loginView, CancellationToken cancellationToken )
		{
			if ( _loadingCallback == null )
				return System.Threading.Tasks.Task.CompletedTask;

			// Passes the current Connection, which is null unless ConnectAsync has succeeded.
			return _loadingCallback( Connection, new ProgressAdapter( loginView ), cancellationToken );
		}

		private void OnServerFound( object sender, RPC.Discovery.ServerFoundEventArgs e )
		{
			var discovery = (NetworkDiscoverySearcher)sender;
			var loginForm = (IServerList)e.UserState;

			// AddServer returning false stops the search for this list.
			if ( !loginForm.AddServer( e.Server.ToString() ) )
				discovery.Cancel( loginForm );
		}

		private void OnFindServersCompleted( object sender, ServerSearchCompletedEventArgs e )
		{
			// The handlers are detached before OnLoaded runs, and the searcher is disposed
			// afterwards.
			using ( var discovery = (NetworkDiscoverySearcher)sender )
			{
				discovery.ServerFound -= OnServerFound;
				discovery.ServerSearchCompleted -= OnFindServersCompleted;

				( (IServerList)e.UserState ).OnLoaded( e.Cancelled, e.Error );
			}
		}
	}
}
