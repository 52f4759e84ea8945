/*
 * Carries out file operations against one file server. Each operation first asks the
 * application-server connection for a signed token, then sends the request through a file client
 * that is created on first use, and turns any error in the answer into an exception. The token
 * request covers bytes made from the call's file ids or keys, plus the file server's endpoint. The
 * client is built once, under a lock, from the connection's parameters and the callback's server,
 * and every later call shares it. A download's result is checked before its stream is read; the
 * message is disposed here when the check fails and by the caller otherwise. Batch calls send or
 * receive several files back to back in one stream and pair them with ids, keys and sizes by
 * position.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.AuthenticationService.Contract;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.FileServer.Contract;
using SelroLia.DOCs.FileServerClient;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.Model.Internal.Connection
{
	/// <summary>
	/// The client's connection to one file server (041's File service). Every call about a file
	/// carries a file token that the application server signs for this client, the file server's
	/// endpoint and the call's files.
	/// </summary>
	internal sealed class FileServerConnection : FileServerGateway
	{
		/// <summary>
		/// Serves two roles: it supplies the communication settings used to build the file client,
		/// and it requests every signed token.
		/// </summary>
		private readonly ServerConnection _connection;
		/// <summary>
		/// Guards only the one-time creation of _server.
		/// </summary>
		private readonly object _lock = new object();
		/// <summary>
		/// Stays null until Server is first read; from then on this one client serves every call on
		/// this object.
		/// </summary>
		private FileClient _server;

		public FileServerConnection( IFileServerCallback callback, ServerConnection connection )
			: base( callback )
		{
			_connection = connection ?? throw new ArgumentNullException( nameof( connection ) );
		}

		/// <summary>
		/// Every read takes the lock, so two threads reading at the same moment still create just
		/// one client; each later read returns the stored one.
		/// </summary>
		private FileClient Server
		{
			get
			{
				lock( _lock )
				{
					if( _server == null )
					{
						var parameters = _connection.ConnectionParameters;
						_server = ServiceManager.Create<FileClient>( new ClientSettings( Callback.Server,
							parameters.Communication, parameters.DataSerializer, parameters.Compression ) );
					}

					return _server;
				}
			}
		}

		#region Tokens

		/// <summary>
		/// The same machine name goes into both the token request and the token that is sent on, so
		/// the two always agree.
		/// </summary>
		private static string ClientName => Environment.MachineName;

		private FileAuthToken CreateToken( byte[] content )
		{
			// Server is read first because its channel's endpoint is part of the token request;
			// this read also creates the client if it does not exist yet.
			var server = Server;
			var data = _connection.RequestAuthenticationToken( new AuthInfo( ClientName, server.Channel.EndpointAddress ), content );
			return new FileAuthToken( ClientName, data );
		}

		private async ValueTask<FileAuthToken> CreateTokenAsync( byte[] content, CancellationToken token )
		{
			var server = Server;
			// Same steps as CreateToken, but the request is awaited and honours the cancellation
			// token.
			var data = await _connection.RequestAuthenticationTokenAsync( new AuthInfo( ClientName, server.Channel.EndpointAddress ), content, token ).ConfigureAwait( false );
			return new FileAuthToken( ClientName, data );
		}

		/// <summary>
		/// Gives the four bytes of the id in this machine's byte order, as BitConverter returns
		/// them.
		/// </summary>
		private static byte[] Content( int fileId ) => BitConverter.GetBytes( fileId );

		private static byte[] Content( string fileKey ) => Encoding.UTF8.GetBytes( fileKey );

		/// <summary>
		/// The keys are sorted by ordinal order first, so the bytes do not depend on the caller's
		/// order: ["b", "a"] and ["a", "b"] both give the UTF-8 bytes of "a" followed by those of
		/// "b".
		/// </summary>
		private static byte[] Content( IEnumerable<string> fileKeys ) =>
			fileKeys.OrderBy( k => k, StringComparer.Ordinal ).SelectMany( Encoding.UTF8.GetBytes ).ToArray();

		/// <summary>
		/// Throws the error a file server answered with.
		/// </summary>
		private static T Check<T>( T result ) where T : IRequestResult
		{
			// A result without a RequestResultError is returned unchanged, so the caller can read
			// Value or Objects in the same expression. An error becomes a FileServerErrorException
			// whose inner exception holds the server's message.
			if( result.Error is RequestResultError error )
				throw new FileServerErrorException( new InvalidOperationException( error.GetErrorMessage() ) );

			return result;
		}

		#endregion

		#region Settings

		/// <summary>
		/// Comes from the local load timeout rather than from the server; the async form wraps the
		/// same value without awaiting anything.
		/// </summary>
		public override TimeSpan GetTimeout() => ConnectionTimeouts.Load;

		public override ValueTask<TimeSpan> GetTimeoutAsync( CancellationToken token ) => new ValueTask<TimeSpan>( GetTimeout() );

		/// <summary>
		/// The storage names are taken from the checked result, so an error answer throws instead
		/// of returning an empty list.
		/// </summary>
		public override List<string> GetStorages() => Check( Server.GetStorages() ).Objects;

		public override async ValueTask<List<string>> GetStoragesAsync( CancellationToken token ) =>
			Check( await Server.GetStoragesAsync( new ClientCallContext( token ) ).ConfigureAwait( false ) ).Objects;

		#endregion

		#region Properties

		public override FileProperties GetServerFileProperties( string storage, int fileId, string fileName, int version, bool isContainer, bool isActual )
		{
			// The token covers the id only; isContainer decides whether the container call or the
			// plain file call is sent, and both take the same arguments.
			var authToken = CreateToken( Content( fileId ) );
			var result = isContainer
				? Server.GetFileContainerProperties( fileId, version, storage, authToken )
				: Server.GetFileProperties( fileId, version, storage, authToken );
			return Check( result ).Value;
		}

		public override async ValueTask<FileProperties> GetServerFilePropertiesAsync( string storage, int fileId, string fileName, int version, bool isContainer, bool isActual, CancellationToken token )
		{
			var authToken = await CreateTokenAsync( Content( fileId ), token ).ConfigureAwait( false );
			var context = new ClientCallContext( token );
			var result = isContainer
				? await Server.GetFileContainerPropertiesAsync( fileId, version, storage, authToken, context ).ConfigureAwait( false )
				: await Server.GetFilePropertiesAsync( fileId, version, storage, authToken, context ).ConfigureAwait( false );
			return Check( result ).Value;
		}

		/// <summary>
		/// Null when the server holds no file under the key.
		/// </summary>
		public override FileProperties GetServerFileByKeyProperties( string fileKey, string storage )
		{
			// The token is built inline from the key's UTF-8 bytes.
			var result = Server.GetFileByKeyProperties( fileKey, storage, CreateToken( Content( fileKey ) ) );
			// FileNotFound is tested before Check, so a missing key yields null instead of an
			// exception; any other error code still throws through Check.
			if( result.Error?.Code == RequestErrorCode.FileNotFound )
				return null;

			return Check( result ).Value;
		}

		#endregion

		#region Download

		private Message<DownloadFileResult> Download( string storage, int fileId, int version )
		{
			// The token is created before the request is sent. On success the message is returned
			// still open, and the caller must dispose it to release its stream.
			var message = Server.DownloadFile( new DownloadFile { Id = fileId, Version = version, Storage = storage, Token = CreateToken( Content( fileId ) ) } );
			return CheckMessage( message, message.GetData() );
		}

		private async ValueTask<Message<DownloadFileResult>> DownloadAsync( string storage, int fileId, int version, CancellationToken token )
		{
			var authToken = await CreateTokenAsync( Content( fileId ), token ).ConfigureAwait( false );
			var message = await Server.DownloadFileAsync( new DownloadFile { Id = fileId, Version = version, Storage = storage, Token = authToken }, new ClientCallContext( token ) ).ConfigureAwait( false );
			// The result data is read asynchronously before the check, because the check needs
			// that data.
			return CheckMessage( message, await message.GetDataAsync().ConfigureAwait( false ) );
		}

		/// <summary>
		/// Passes ownership of the message to the caller only when the data carries no error.
		/// </summary>
		private static Message<TData> CheckMessage<TData>( Message<TData> message, TData data ) where TData : IRequestResult
		{
			try
			{
				Check( data );
				return message;
			}
			catch
			{
				// On an error answer the message is disposed here, because the caller never
				// receives it and could not release its stream; the original exception is then
				// rethrown.
				message.Dispose();
				throw;
			}
		}

		public override bool DownloadFile( Stream stream, string storage, int fileId, string fileName, int version )
		{
			// The using releases the message once its stream has been copied. The method returns
			// true on every path that finishes; any failure surfaces as an exception.
			using( var message = Download( storage, fileId, version ) )
				message.Stream.CopyTo( stream );
			return true;
		}

		public override async ValueTask<bool> DownloadFileAsync( Stream stream, string storage, int fileId, string fileName, int version, CancellationToken token )
		{
			using( var message = await DownloadAsync( storage, fileId, version, token ).ConfigureAwait( false ) )
				await message.Stream.CopyToAsync( stream, StreamHelper.DefaultBufferSize, token ).ConfigureAwait( false );
			return true;
		}

		protected override bool DownloadFile( string path, string storage, int fileId, string fileName, int version, bool isActual )
		{
			// File.Create creates or truncates the target before the request is made; the file is
			// closed when the inner download returns or throws.
			using( var file = File.Create( path ) )
				return DownloadFile( file, storage, fileId, fileName, version );
		}

		protected override async ValueTask<bool> DownloadFileAsync( string path, string storage, int fileId, string fileName, int version, bool isActual, CancellationToken token )
		{
			using( var file = File.Create( path ) )
				return await DownloadFileAsync( file, storage, fileId, fileName, version, token ).ConfigureAwait( false );
		}

		protected override Stream DownloadFileAsStream( FileLoadParameters parameters )
		{
			// The content is copied into memory, so the returned stream stays readable after the
			// message is disposed at the end of the using.
			using( var message = Download( parameters.Storage, parameters.FileId, parameters.Version ) )
				return StreamHelper.ToMemoryStream( message.Stream );
		}

		protected override async ValueTask<Stream> DownloadFileAsStreamAsync( FileLoadParameters parameters, CancellationToken token )
		{
			using( var message = await DownloadAsync( parameters.Storage, parameters.FileId, parameters.Version, token ).ConfigureAwait( false ) )
				return await StreamHelper.ToMemoryStreamAsync( message.Stream, token: token ).ConfigureAwait( false );
		}

		/// <summary>
		/// Streams a version of a file from the server.
		/// </summary>
		public void DownloadStream( string storage, int fileId, string fileName, int version, out Stream stream )
		{
			// Reports the result through an out parameter, wrapping the single-file memory
			// download.
			stream = DownloadFileAsStream( new FileLoadParameters( storage, fileId, fileName, version ) );
		}

		/// <summary>
		/// Files keeps the order of parameters; the token is attached afterwards by the caller.
		/// </summary>
		private DownloadFiles CreateDownloadFiles( List<FileLoadParameters> parameters ) => new DownloadFiles
		{
			Files = parameters.Select( p => new DownloadFileInfo { Id = p.FileId, Version = p.Version, Storage = p.Storage } ).ToList(),
		};

		/// <summary>
		/// The server sends the files one after another in one stream, in the order of its Ids and
		/// Sizes.
		/// </summary>
		private static Dictionary<TKey, Stream> Split<TKey>( TKey[] keys, IReadOnlyList<Stream> streams )
		{
			var result = new Dictionary<TKey, Stream>( keys.Length );
			for( int i = 0; i < keys.Length; i++ )
			{
				// Each part is rewound so its reader starts at the first byte. Keys and streams
				// are matched by index, so there must be at least as many streams as keys, and a
				// key that appears twice in the answer makes Add throw.
				streams[ i ].Seek( 0, SeekOrigin.Begin );
				result.Add( keys[ i ], streams[ i ] );
			}

			return result;
		}

		protected override Dictionary<int, Stream> DownloadFilesAsStream( List<FileLoadParameters> parameters )
		{
			var message = CreateDownloadFiles( parameters );
			// The token covers the ids in request order, taken from the message that is about to
			// be sent.
			message.Token = CreateToken( BytesConverter.Get( message.Files.Select( f => f.Id ).ToArray() ) );
			using( var result = Server.DownloadFiles( message ) )
			{
				var data = CheckMessage( result, result.GetData() ).GetData();
				// Example: with Ids [7, 9] and Sizes [10, 20], the stream is read into one part
				// per size, and the result maps 7 to the first part and 9 to the second.
				return Split( data.Ids, result.Stream.ReadStreams( data.Sizes ) );
			}
		}

		protected override async ValueTask<Dictionary<int, Stream>> DownloadFilesAsStreamAsync( List<FileLoadParameters> parameters, CancellationToken token )
		{
			var message = CreateDownloadFiles( parameters );
			message.Token = await CreateTokenAsync( BytesConverter.Get( message.Files.Select( f => f.Id ).ToArray() ), token ).ConfigureAwait( false );
			using( var result = await Server.DownloadFilesAsync( message, new ClientCallContext( token ) ).ConfigureAwait( false ) )
			{
				var data = await result.GetDataAsync().ConfigureAwait( false );
				// The async path reads the data first and then checks it; on an error the message
				// is disposed before the exception leaves the using.
				CheckMessage( result, data );
				return Split( data.Ids, await result.Stream.ReadStreamsAsync( data.Sizes, token: token ).ConfigureAwait( false ) );
			}
		}

		private DownloadFilesByKeys CreateDownloadFilesByKeys( List<FileByKeyLoadParameters> parameters ) => new DownloadFilesByKeys
		{
			FilesByKeys = parameters.Select( p => new DownloadFileByKeyInfo { FileKey = p.FileKey, Storage = p.Storage } ).ToList(),
		};

		protected override Dictionary<string, Stream> DownloadFilesByKeysAsStream( List<FileByKeyLoadParameters> parameters )
		{
			var message = CreateDownloadFilesByKeys( parameters );
			// The token covers the sorted key bytes, while FilesByKeys keeps the request order;
			// the result is keyed by the keys the server returns.
			message.Token = CreateToken( Content( parameters.Select( p => p.FileKey ) ) );
			using( var result = Server.DownloadFilesByKeys( message ) )
			{
				var data = CheckMessage( result, result.GetData() ).GetData();
				return Split( data.Keys, result.Stream.ReadStreams( data.Sizes ) );
			}
		}

		protected override async ValueTask<Dictionary<string, Stream>> DownloadFilesByKeysAsStreamAsync( List<FileByKeyLoadParameters> parameters, CancellationToken token )
		{
			var message = CreateDownloadFilesByKeys( parameters );
			message.Token = await CreateTokenAsync( Content( parameters.Select( p => p.FileKey ) ), token ).ConfigureAwait( false );
			using( var result = await Server.DownloadFilesByKeysAsync( message, new ClientCallContext( token ) ).ConfigureAwait( false ) )
			{
				var data = await result.GetDataAsync().ConfigureAwait( false );
				CheckMessage( result, data );
				return Split( data.Keys, await result.Stream.ReadStreamsAsync( data.Sizes, token: token ).ConfigureAwait( false ) );
			}
		}

		public override bool DownloadFileByKey( string filePath, string storage, string fileKey, string fileName )
		{
			// The token is built inline while the request message is assembled.
			var message = Server.DownloadFileByKey( new DownloadFileByKey { FileKey = fileKey, Storage = storage, Token = CreateToken( Content( fileKey ) ) } );
			// The check comes before File.Create, so an error answer leaves no target file behind.
			// On success the outer using disposes the message after the copy.
			using( CheckMessage( message, message.GetData() ) )
			using( var file = File.Create( filePath ) )
				message.Stream.CopyTo( file );
			return true;
		}

		public override async ValueTask<bool> DownloadFileByKeyAsync( string path, string storage, string fileKey, string fileName, CancellationToken token )
		{
			// The token is awaited before the request, so cancellation can stop the call before
			// anything is sent.
			var authToken = await CreateTokenAsync( Content( fileKey ), token ).ConfigureAwait( false );
			var message = await Server.DownloadFileByKeyAsync( new DownloadFileByKey { FileKey = fileKey, Storage = storage, Token = authToken }, new ClientCallContext( token ) ).ConfigureAwait( false );
			using( CheckMessage( message, await message.GetDataAsync().ConfigureAwait( false ) ) )
			using( var file = File.Create( path ) )
				await message.Stream.CopyToAsync( file, StreamHelper.DefaultBufferSize, token ).ConfigureAwait( false );
			return true;
		}

		#endregion

		#region Upload

		private UploadFile CreateUploadFile( string storage, int fileId, int newVersion, FileProperties fileProperties ) =>
			new UploadFile { Id = fileId, Version = newVersion, Storage = storage, Properties = fileProperties };

		public override bool UploadFile( Stream stream, string storage, int fileId, string fileName, int newVersion, FileProperties fileProperties )
		{
			// The message is built first and the token attached to it; the stream is not read
			// until the upload call itself.
			var message = CreateUploadFile( storage, fileId, newVersion, fileProperties );
			message.Token = CreateToken( Content( fileId ) );
			// Check throws on an error answer, so reaching the return means the server accepted
			// the upload.
			Check( Server.UploadFile( message, stream ) );
			return true;
		}

		public override async ValueTask<bool> UploadFileAsync( Stream stream, string storage, int fileId, string fileName, int newVersion, FileProperties fileProperties, CancellationToken token )
		{
			var message = CreateUploadFile( storage, fileId, newVersion, fileProperties );
			message.Token = await CreateTokenAsync( Content( fileId ), token ).ConfigureAwait( false );
			Check( await Server.UploadFileAsync( message, stream, new ClientCallContext( token ) ).ConfigureAwait( false ) );
			return true;
		}

		protected override bool UploadFile( string path, string storage, int fileId, string fileName, int newVersion )
		{
			// The file properties are taken from the file on disk just before it is opened, and
			// are sent along with its content.
			var file = new FileInfo( path );
			using( var stream = file.OpenRead() )
				return UploadFile( stream, storage, fileId, fileName, newVersion, new FileProperties( file ) );
		}

		protected override async ValueTask<bool> UploadFileAsync( string path, string storage, int fileId, string fileName, int newVersion, CancellationToken token )
		{
			var file = new FileInfo( path );
			using( var stream = file.OpenRead() )
				return await UploadFileAsync( stream, storage, fileId, fileName, newVersion, new FileProperties( file ), token ).ConfigureAwait( false );
		}

		/// <summary>
		/// A container goes up as its packed file; its properties carry the checksum of the
		/// unpacked content.
		/// </summary>
		protected override bool UploadFileContainer( string path, string storage, int fileId, string fileName, int newVersion, uint contentChecksum )
		{
			var file = new FileInfo( path );
			using( var stream = file.OpenRead() )
				return UploadFile( stream, storage, fileId, fileName, newVersion, new FileContainerProperties( file ) { ContentChecksum = contentChecksum } );
		}

		protected override async ValueTask<bool> UploadFileContainerAsync( string path, string storage, int fileId, string fileName, int newVersion, uint contentChecksum, CancellationToken token )
		{
			var file = new FileInfo( path );
			using( var stream = file.OpenRead() )
				return await UploadFileAsync( stream, storage, fileId, fileName, newVersion, new FileContainerProperties( file ) { ContentChecksum = contentChecksum }, token ).ConfigureAwait( false );
		}

		/// <summary>
		/// The files go one after another in one stream; each file's size tells the server where it
		/// ends.
		/// </summary>
		private static (UploadFiles Message, Stream Stream) CreateUploadFiles( List<FileUploadParameters> parameters )
		{
			// Each Size comes from Stream.Length, so every stream must report a length; the sizes
			// are what let the server split the joined stream.
			var message = new UploadFiles
			{
				Files = parameters.Select( p => new UploadFileInfo { Id = p.FileId, Version = p.Version, Storage = p.Storage, Properties = p.Properties, Size = p.Stream.Length } ).ToList(),
			};

			// The joined stream takes the streams in the same order as Files, which keeps sizes
			// and content aligned by position.
			return (message, new ConcatenatedStream( parameters.Select( p => p.Stream ) ));
		}

		public override bool UploadFilesAsStream( List<FileUploadParameters> parameters )
		{
			var (message, stream) = CreateUploadFiles( parameters );
			// Like the batch download, the token covers the ids in the order the files are sent.
			message.Token = CreateToken( BytesConverter.Get( message.Files.Select( f => f.Id ).ToArray() ) );
			// The joined stream is disposed once the upload call returns or throws.
			using( stream )
				Check( Server.UploadFiles( message, stream ) );
			return true;
		}

		public override async ValueTask<bool> UploadFilesAsStreamAsync( List<FileUploadParameters> parameters, CancellationToken token )
		{
			var (message, stream) = CreateUploadFiles( parameters );
			message.Token = await CreateTokenAsync( BytesConverter.Get( message.Files.Select( f => f.Id ).ToArray() ), token ).ConfigureAwait( false );
			using( stream )
				Check( await Server.UploadFilesAsync( message, stream, new ClientCallContext( token ) ).ConfigureAwait( false ) );
			return true;
		}

		protected override bool UploadFileByKeyInternal( string uploadFilePath, string storage, string fileKey )
		{
			// The file stays open only for the duration of the upload call.
			using( var stream = File.OpenRead( uploadFilePath ) )
				Check( Server.UploadFileByKey( new UploadFileByKey { FileKey = fileKey, Storage = storage, Token = CreateToken( Content( fileKey ) ) }, stream ) );
			return true;
		}

		protected override async ValueTask<bool> UploadFileByKeyInternalAsync( string uploadFilePath, string storage, string fileKey, CancellationToken token )
		{
			// The token is obtained before the file is opened, so the file is not held open while
			// the token request is awaited.
			var authToken = await CreateTokenAsync( Content( fileKey ), token ).ConfigureAwait( false );
			using( var stream = File.OpenRead( uploadFilePath ) )
				Check( await Server.UploadFileByKeyAsync( new UploadFileByKey { FileKey = fileKey, Storage = storage, Token = authToken }, stream, new ClientCallContext( token ) ).ConfigureAwait( false ) );
			return true;
		}

		#endregion

		#region Versions

		/// <summary>
		/// Returns the server's own boolean answer once Check has passed.
		/// </summary>
		public override bool ClearFileHistory( string storage, int fileId, string fileName ) =>
			Check( Server.ClearFileHistory( fileId, storage, CreateToken( Content( fileId ) ) ) ).Value;

		public override async ValueTask<bool> ClearFileHistoryAsync( string storage, int fileId, string fileName, CancellationToken token )
		{
			var authToken = await CreateTokenAsync( Content( fileId ), token ).ConfigureAwait( false );
			return Check( await Server.ClearFileHistoryAsync( fileId, storage, authToken, new ClientCallContext( token ) ).ConfigureAwait( false ) ).Value;
		}

		/// <summary>
		/// Удаляет на сервере указанную версию файла.
		/// </summary>
		public bool DeleteFileVersion( string storage, int fileId, int version ) =>
			Check( Server.DeleteFileVersion( fileId, version, storage, CreateToken( Content( fileId ) ) ) ).Value;

		/// <summary>
		/// Same as DeleteFileVersion, with both the token and the request awaited under the
		/// cancellation token.
		/// </summary>
		public async ValueTask<bool> DeleteFileVersionAsync( string storage, int fileId, int version, CancellationToken token )
		{
			var authToken = await CreateTokenAsync( Content( fileId ), token ).ConfigureAwait( false );
			return Check( await Server.DeleteFileVersionAsync( fileId, version, storage, authToken, new ClientCallContext( token ) ).ConfigureAwait( false ) ).Value;
		}

		/// <summary>
		/// Удаляет на сервере файл, сохранённый по ключу.
		/// </summary>
		public bool DeleteFileByKey( string storage, string fileKey ) =>
			Check( Server.DeleteFileByKey( fileKey, storage, CreateToken( Content( fileKey ) ) ) ).Value;

		/// <summary>
		/// Копирует версию файла из одного хранилища файлового сервера в другое.
		/// </summary>
		public void CopyFileVersion( string sourceStorage, string destinationStorage, int fileId, int version, string fileName )
		{
			// The result is checked only for an error; its Value is discarded, so a failure shows
			// up only as an exception.
			Check( Server.CopyFileVersion( new CopyFileVersionMessage
			{
				Id = fileId,
				Version = version,
				SourceStorage = sourceStorage,
				DestinationeStorage = destinationStorage,
				Token = CreateToken( Content( fileId ) ),
			} ) );
		}

		#endregion
	}
}
