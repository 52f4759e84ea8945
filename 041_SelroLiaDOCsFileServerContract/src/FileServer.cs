/*
 * Declares the server side of the "File" service as abstract methods that an implementing class
 * overrides, one per operation. Each is tagged with the AttachedTo name that FileClient uses for
 * the same operation. Parameters match the client's async methods in type and order, except that
 * the last one is a required ServerCallContext instead of an optional ClientCallContext. There are
 * no synchronous forms; every operation returns a ValueTask.
 */
using SelroLia.DOCs.AuthenticationService.Contract;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.FileServer.Contract
{
	public abstract class FileServer : ServiceServer
	{
		/// <summary>
		/// Takes the same arguments as FileClient.Info, giving client and server the same namespace
		/// string, service name and transfer mode.
		/// </summary>
		public static ServiceInfo Info { get; } = new ServiceInfo("SelroLia.DOCs.FileServer.Contract", "File", default(InstanceMode), TransferMode.Streamed);

		[AttachedTo("CheckVersion")]
		public abstract System.Threading.Tasks.ValueTask<RequestResult> CheckVersion(int version, ServerCallContext context);

		/// <summary>
		/// Receives nothing but the call context.
		/// </summary>
		[AttachedTo("GetStorages")]
		public abstract System.Threading.Tasks.ValueTask<StoragesRequestResult> GetStorages(ServerCallContext context);

		[AttachedTo("GetFileByKeyProperties")]
		public abstract System.Threading.Tasks.ValueTask<FilePropertiesRequestResult> GetFileByKeyProperties(string fileKey, string storage, FileAuthToken authToken, ServerCallContext context);

		[AttachedTo("GetFileProperties")]
		public abstract System.Threading.Tasks.ValueTask<FilePropertiesRequestResult> GetFileProperties(int id, int version, string storage, FileAuthToken authToken, ServerCallContext context);

		[AttachedTo("GetFileContainerProperties")]
		public abstract System.Threading.Tasks.ValueTask<FilePropertiesRequestResult> GetFileContainerProperties(int id, int version, string storage, FileAuthToken authToken, ServerCallContext context);

		[AttachedTo("DownloadFile")]
		public abstract System.Threading.Tasks.ValueTask<Message<DownloadFileResult>> DownloadFile(DownloadFile message, ServerCallContext context);

		[AttachedTo("DownloadFiles")]
		public abstract System.Threading.Tasks.ValueTask<Message<DownloadFilesResult>> DownloadFiles(DownloadFiles message, ServerCallContext context);

		[AttachedTo("DownloadFilesByKeys")]
		public abstract System.Threading.Tasks.ValueTask<Message<DownloadFilesByKeysResult>> DownloadFilesByKeys(DownloadFilesByKeys message, ServerCallContext context);

		[AttachedTo("DownloadFileByKey")]
		public abstract System.Threading.Tasks.ValueTask<Message<DownloadFileResult>> DownloadFileByKey(DownloadFileByKey message, ServerCallContext context);

		/// <summary>
		/// Upload handlers receive the content as a System.IO.Stream separate from the metadata
		/// message, mirroring the client signature.
		/// </summary>
		[AttachedTo("UploadFile")]
		public abstract System.Threading.Tasks.ValueTask<UploadFileResult> UploadFile(UploadFile message, System.IO.Stream stream, ServerCallContext context);

		[AttachedTo("UploadFiles")]
		public abstract System.Threading.Tasks.ValueTask<UploadFileResult> UploadFiles(UploadFiles message, System.IO.Stream stream, ServerCallContext context);

		[AttachedTo("UploadFileByKey")]
		public abstract System.Threading.Tasks.ValueTask<UploadFileResult> UploadFileByKey(UploadFileByKey message, System.IO.Stream stream, ServerCallContext context);

		[AttachedTo("ClearFileHistory")]
		public abstract System.Threading.Tasks.ValueTask<BooleanRequestResult> ClearFileHistory(int id, string storage, FileAuthToken authToken, ServerCallContext context);

		[AttachedTo("DeleteFileVersion")]
		public abstract System.Threading.Tasks.ValueTask<BooleanRequestResult> DeleteFileVersion(int id, int version, string storage, FileAuthToken authToken, ServerCallContext context);

		/// <summary>
		/// Receives the whole collection in one call, and one storage name and one token cover
		/// every entry.
		/// </summary>
		[AttachedTo("DeleteFilesVersions")]
		public abstract System.Threading.Tasks.ValueTask<BooleanRequestResult> DeleteFilesVersions(System.Collections.Generic.IReadOnlyCollection<ObjectVersion> idsWithVersion, string storage, FileAuthToken authToken, ServerCallContext context);

		[AttachedTo("CopyFileVersion")]
		public abstract System.Threading.Tasks.ValueTask<CopyFileVersionResultMessage> CopyFileVersion(CopyFileVersionMessage message, ServerCallContext context);

		[AttachedTo("DeleteFileByKey")]
		public abstract System.Threading.Tasks.ValueTask<BooleanRequestResult> DeleteFileByKey(string fileKey, string storage, FileAuthToken authToken, ServerCallContext context);

		/// <summary>
		/// Protected and parameterless: unlike FileClient, this constructor passes no settings to
		/// its base class.
		/// </summary>
		protected FileServer()
		{
		}
	}
}
