/*
 * Implements the callback that a file server client uses to ask about a server connection and its
 * files. The static Create and CreateAsync factories turn the server address into host and port
 * parts and fetch the connection's caching file server. They then pass both to the constructors.
 * The async pair does the same work with awaited lookups. The resulting instance reads folders,
 * the view id and web-server status through the shared connection. It answers per-file questions,
 * such as check-out state, by looking up file ids under the optional file reference given at
 * creation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.FileServerClient;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.FileServers;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.References.CachingFileServer;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.Connection
{
	internal class FileServerCallback : IFileServerCallback
	{
		private readonly FileServerReference _fileServers;
		private readonly FileReference _fileReference;

		/// <summary>
		/// Chains to the other constructor first so Server and the caching fields are set, then
		/// requires a non-null file reference; only instances built this way can answer the
		/// per-file queries below.
		/// </summary>
		protected FileServerCallback( string[] parts, FileServerReference fileServers, CachingFileServerObject cachingFileServer, FileReference fileReference ) :
			this( parts, fileServers, cachingFileServer )
		{
			_fileReference = fileReference ?? throw new ArgumentNullException( "fileReference" );
		}

		protected FileServerCallback( string[] parts, FileServerReference fileServers, CachingFileServerObject cachingFileServer )
		{
			_fileServers = fileServers ?? throw new ArgumentNullException( "fileServers" );
			// Server joins the normalized parts back with colons, e.g. ["alpha", "21322"] gives
			// "alpha:21322", or just "alpha" when a proxy left one part.
			Server = string.Join( ":", parts );

			CachingFileServer = cachingFileServer;

			// Without a caching file server, CachingFileServerAddress stays null.
			if ( CachingFileServer is not null )
			{
				CachingFileServerAddress = CachingFileServer.ServerAddress;
			}
		}

		public static FileServerCallback Create( string serverAddress, FileServerReference fileServers, FileReference fileReference )
		{
			var parts = GetServerAddressParts( serverAddress, fileServers );
			var cachingFileServer = fileServers.Connection.CachingFileServer;

			return new FileServerCallback( parts, fileServers, cachingFileServer, fileReference );
		}

		public static async ValueTask<FileServerCallback> CreateAsync( string serverAddress, FileServerReference fileServers, FileReference fileReference, CancellationToken token )
		{
			var parts = await GetServerAddressPartsAsync( serverAddress, fileServers, token ).ConfigureAwait( continueOnCapturedContext: false );
			var cachingFileServer = await fileServers.Connection.GetCachingFileServerAsync( token ).ConfigureAwait( continueOnCapturedContext: false );

			return new FileServerCallback( parts, fileServers, cachingFileServer, fileReference );
		}

		public static FileServerCallback Create( string serverAddress, FileServerReference fileServers )
		{
			var parts = GetServerAddressParts( serverAddress, fileServers );
			var cachingFileServer = fileServers.Connection.CachingFileServer;

			return new FileServerCallback( parts, fileServers, cachingFileServer );
		}

		public static async ValueTask<FileServerCallback> CreateAsync( string serverAddress, FileServerReference fileServers, CancellationToken token )
		{
			var parts = await GetServerAddressPartsAsync( serverAddress, fileServers, token ).ConfigureAwait( continueOnCapturedContext: false );
			var cachingFileServer = await fileServers.Connection.GetCachingFileServerAsync( token ).ConfigureAwait( continueOnCapturedContext: false );

			return new FileServerCallback( parts, fileServers, cachingFileServer );
		}

		public ServerConnection Connection => _fileServers.Connection;
		public CachingFileServerObject CachingFileServer { get; }

		protected static string[] GetServerAddressParts( string serverAddress, FileServerReference fileServers )
		{
			if ( serverAddress == null )
			{
				throw new ArgumentNullException( "serverAddress" );
			}

			if ( fileServers == null )
			{
				throw new ArgumentNullException( "fileServers" );
			}

			var connection = fileServers.Connection;

			// Splitting on ':' gives one part for a bare host and two for host:port.
			var parts = serverAddress.Split( ':' );

			// Without a proxy, a bare host gets 21322 appended as its port, so "alpha" becomes
			// ["alpha", "21322"]; with a proxy, any port is dropped, so "alpha:80" becomes
			// ["alpha"].
			if ( connection.ConnectionParameters.Proxy == null )
			{
				if ( parts.Length == 1 )
				{
					parts = new[] { serverAddress, 21322.ToString() };
				}
			}
			else
			{
				if ( parts.Length > 1 )
				{
					parts = new[] { parts[ 0 ] };
				}
			}

			// When the address names the same host as the connection's server, the host part is
			// replaced by the host from the connection parameters' own server address, and any
			// port part is kept.
			if ( connection.Server.IsSameHost( parts[ 0 ], null ) )
			{
				parts[ 0 ] = connection.ConnectionParameters.GetServerAddress().Split( ':' )[ 0 ];
			}

			return parts;
		}

		/// <summary>
		/// Mirrors GetServerAddressParts step for step, but checks the host with IsSameHostAsync
		/// and passes the cancellation token; a change to one should be made to both.
		/// </summary>
		protected static async ValueTask<string[]> GetServerAddressPartsAsync( string serverAddress, FileServerReference fileServers, CancellationToken token )
		{
			if ( serverAddress == null )
			{
				throw new ArgumentNullException( "serverAddress" );
			}

			if ( fileServers == null )
			{
				throw new ArgumentNullException( "fileServers" );
			}

			var connection = fileServers.Connection;

			var parts = serverAddress.Split( ':' );

			if ( connection.ConnectionParameters.Proxy == null )
			{
				if ( parts.Length == 1 )
				{
					parts = new[] { serverAddress, 21322.ToString() };
				}
			}
			else
			{
				if ( parts.Length > 1 )
				{
					parts = new[] { parts[ 0 ] };
				}
			}

			if ( await connection.Server.IsSameHostAsync( parts[ 0 ], token ).ConfigureAwait( continueOnCapturedContext: false ) )
			{
				parts[ 0 ] = connection.ConnectionParameters.GetServerAddress().Split( ':' )[ 0 ];
			}

			return parts;
		}

		/// <summary>
		/// The active design context is passed only when a file reference exists and its parameter
		/// group supports design contexts; otherwise the working folder is requested with null.
		/// </summary>
		public string WorkingFolder => Connection.GetWorkingFolder( _fileReference?.ParameterGroup.SupportsDesignContexts == true ? _fileReference.ConfigurationSettings?.ActiveDesignContext : null );

		public string ActualFolder => Connection.ActualFolder;

		public string Server { get; }

		public string CachingFileServerAddress { get; }

		public int ClientViewId => Connection.ClientView.Id;

		public virtual bool IsCheckedOut( int fileId )
		{
			// Both a missing file reference and an id that Find cannot resolve raise
			// InvalidOperationException rather than returning false.
			var fileReference = _fileReference?.Find( fileId );

			if ( fileReference is null )
			{
				throw new InvalidOperationException( string.Format( Messages.FileNotFoundByIdError, fileId ) );
			}

			return fileReference.IsCheckedOutByCurrentUser;
		}

		public virtual bool IsCheckedOut( int fileId, out bool forDelete )
		{
			var fileReference = _fileReference?.Find( fileId );

			if ( fileReference is null )
			{
				throw new InvalidOperationException( string.Format( Messages.FileNotFoundByIdError, fileId ) );
			}

			// forDelete is true only when the current user's check-out has the CheckedOutForDelete
			// lock state.
			if ( fileReference.IsCheckedOutByCurrentUser )
			{
				forDelete = fileReference.LockState == ReferenceObjectLockState.CheckedOutForDelete;

				return true;
			}
			else
			{
				return forDelete = false;
			}
		}

		/// <summary>
		/// Defers to the static ServerConnection.Callback and allows the overwrite when no callback
		/// is set.
		/// </summary>
		public bool CanOverwriteFile( string filePath ) => ServerConnection.Callback?.CanOverwriteFile( filePath ) ?? true;

		public bool IsWebServer => ServerConnection.IsWebServer;

		/// <summary>
		/// Returns true for any id that resolves under the file reference; otherwise it throws the
		/// same way IsCheckedOut does.
		/// </summary>
		public virtual bool AllowDuplicateFile( int fileId )
		{
			if ( ( _fileReference?.Find( fileId ) ) is null )
			{
				throw new InvalidOperationException( string.Format( Messages.FileNotFoundByIdError, fileId ) );
			}

			return true;
		}
	}
}
