/*
 * Checks that a file copied out of local storage reaches the file server through
 * FileServerFileProvider. The test reserves a free loopback port and first confirms that the
 * provider reports the server as not alive while nothing listens there. It then writes a random
 * file into a local store and starts an RPC host serving FileServerStandIn on that port. While the
 * host runs, the file is copied to the provider. FileServerStandIn records the upload in static
 * fields, and after the host is disposed these are compared with the source bytes, the target id,
 * version and storage, and the Adler-32 checksum of the local file.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

using SelroLia.DOCs.AuthenticationService.Contract;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.FileServer.Contract;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Services;

using Xunit;

namespace SelroLia.DOCs.Tests.Part022
{
	/// <summary>
	/// Stands in for the file server program (040, whose service does not compile yet): answers
	/// the version check and keeps what one upload brought.
	/// </summary>
	public sealed class FileServerStandIn : SelroLia.DOCs.FileServer.Contract.FileServer
	{
		/// <summary>
		/// These fields are static because the host is given only the type, so the test reads the
		/// upload here; each upload overwrites them, and they are shared by every user of the
		/// class.
		/// </summary>
		public static UploadFile Message;
		public static byte[] Content;

		/// <summary>
		/// Accepts any version and replies with a default RequestResult.
		/// </summary>
		public override ValueTask<RequestResult> CheckVersion(int version, ServerCallContext context)
			=> new ValueTask<RequestResult>(new RequestResult());

		/// <summary>
		/// Reads the whole stream into memory before storing anything; the message is stored only
		/// after the copy, so a failed read leaves the previous values in place.
		/// </summary>
		public override async ValueTask<UploadFileResult> UploadFile(UploadFile message, Stream stream, ServerCallContext context)
		{
			var content = new MemoryStream();
			await stream.CopyToAsync(content);
			Message = message;
			Content = content.ToArray();
			return new UploadFileResult();
		}

		/// <summary>
		/// The remaining operations all throw NotSupportedException; only the version check and a
		/// single-file upload are served.
		/// </summary>
		public override ValueTask<StoragesRequestResult> GetStorages(ServerCallContext context)
			=> throw new NotSupportedException();
		public override ValueTask<FilePropertiesRequestResult> GetFileByKeyProperties(string fileKey, string storage, FileAuthToken authToken, ServerCallContext context)
			=> throw new NotSupportedException();
		public override ValueTask<FilePropertiesRequestResult> GetFileProperties(int id, int version, string storage, FileAuthToken authToken, ServerCallContext context)
			=> throw new NotSupportedException();
		public override ValueTask<FilePropertiesRequestResult> GetFileContainerProperties(int id, int version, string storage, FileAuthToken authToken, ServerCallContext context)
			=> throw new NotSupportedException();
		public override ValueTask<Message<DownloadFileResult>> DownloadFile(DownloadFile message, ServerCallContext context)
			=> throw new NotSupportedException();
		public override ValueTask<Message<DownloadFilesResult>> DownloadFiles(DownloadFiles message, ServerCallContext context)
			=> throw new NotSupportedException();
		public override ValueTask<Message<DownloadFilesByKeysResult>> DownloadFilesByKeys(DownloadFilesByKeys message, ServerCallContext context)
			=> throw new NotSupportedException();
		public override ValueTask<Message<DownloadFileResult>> DownloadFileByKey(DownloadFileByKey message, ServerCallContext context)
			=> throw new NotSupportedException();
		public override ValueTask<UploadFileResult> UploadFiles(UploadFiles message, System.IO.Stream stream, ServerCallContext context)
			=> throw new NotSupportedException();
		public override ValueTask<UploadFileResult> UploadFileByKey(UploadFileByKey message, System.IO.Stream stream, ServerCallContext context)
			=> throw new NotSupportedException();
		public override ValueTask<BooleanRequestResult> ClearFileHistory(int id, string storage, FileAuthToken authToken, ServerCallContext context)
			=> throw new NotSupportedException();
		public override ValueTask<BooleanRequestResult> DeleteFileVersion(int id, int version, string storage, FileAuthToken authToken, ServerCallContext context)
			=> throw new NotSupportedException();
		public override ValueTask<BooleanRequestResult> DeleteFilesVersions(System.Collections.Generic.IReadOnlyCollection<ObjectVersion> idsWithVersion, string storage, FileAuthToken authToken, ServerCallContext context)
			=> throw new NotSupportedException();
		public override ValueTask<CopyFileVersionResultMessage> CopyFileVersion(CopyFileVersionMessage message, ServerCallContext context)
			=> throw new NotSupportedException();
		public override ValueTask<BooleanRequestResult> DeleteFileByKey(string fileKey, string storage, FileAuthToken authToken, ServerCallContext context)
			=> throw new NotSupportedException();
	}

	/// <summary>
	/// The copy an import makes (ImportContext.CopyFile) into the file-server storage that
	/// DestinationFileProvidersHolder (068) picks when the server answers: through the file
	/// server's own client (041 FileClient over 059) on 127.0.0.1.
	/// </summary>
	public class FileServerFileProviderTests
	{
		[Fact]
		public void ImportedFile_IsUploadedToTheStorage_OnceTheFileServerAnswers()
		{
			// Port 0 lets the system choose a free port; the listener is stopped at once so the
			// RPC host can bind that port later.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();

			// The transport the server program is configured with (gRPC: Mono's WCF cannot build
			// the bindings), read the product's way; the previous one is put back afterwards.
			CommunicationMode previous = DataFormatterSettings.DefaultCommunicationMode;
			DataFormatterSettings.InitializeClientAppSettings(typeof(SelroLia.DOCs.Server.SessionManager).Assembly);
			string folder = Path.Combine(Path.GetTempPath(), "fsp-" + Guid.NewGuid().ToString("N"));
			try
			{
				// Created before any server runs, and IsAlive turns from false to true once the
				// host starts, so the provider checks the server on each call rather than once at
				// construction.
				var provider = new FileServerFileProvider("127.0.0.1:" + port, "Main");
				Assert.False(provider.IsAlive());

				var source = new LocalStorageFileProvider(folder);
				// The source file sits at folder/7/1, which is where the provider reads GuidKey(7)
				// version 1, as the content assert shows.
				Directory.CreateDirectory(Path.Combine(folder, "7"));
				// The fixed seed 1 gives the same 150000 bytes on every run.
				var bytes = new byte[150000];
				new Random(1).NextBytes(bytes);
				File.WriteAllBytes(Path.Combine(folder, "7", "1"), bytes);

				// CopyFile returns while the host is still running; the recorded static fields are
				// read only after it is disposed.
				using (new ServerSettings(typeof(FileServerStandIn), port).Run())
				{
					Assert.True(provider.IsAlive());

					// Copies source id 7 version 1 to target id 9 version 3 under the name a.txt;
					// the asserts below expect 9, 3 and the provider's storage "Main" in the
					// uploaded message.
					source.CopyFile(new GuidKey(7), 1, new GuidKey(9), 3, "a.txt", provider);
				}

				Assert.Equal(bytes, FileServerStandIn.Content);
				Assert.Equal(9, FileServerStandIn.Message.Id);
				Assert.Equal(3, FileServerStandIn.Message.Version);
				Assert.Equal("Main", FileServerStandIn.Message.Storage);
				// The checksum sent with the upload must equal Adler32 computed over the same
				// local file.
				Assert.Equal(Adler32.CalculateChecksum(new FileInfo(Path.Combine(folder, "7", "1"))), FileServerStandIn.Message.Properties.Checksum);
			}
			finally
			{
				// The mode read from the server program's settings is replaced with the earlier
				// value through the property's setter, so later tests do not run with it.
				typeof(DataFormatterSettings).GetProperty(nameof(DataFormatterSettings.DefaultCommunicationMode)).SetValue(null, previous);
				// Removes the temporary folder together with the source file written into it.
				Directory.Delete(folder, true);
			}
		}
	}
}
