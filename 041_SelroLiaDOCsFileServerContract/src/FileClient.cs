/*
 * Declares the client side of the "File" service. Each operation has an abstract
 * ValueTask-returning Async method for a concrete subclass to implement, plus a virtual
 * synchronous method that passes the async method and its arguments to TaskSyncCall.Execute and
 * returns that result. Both methods in a pair carry the same AttachedTo string. Each such string
 * also names a method on FileServer, so client and server match operation by operation. The call
 * context is optional on every method and defaults to null. Instances are built from
 * ClientSettings, which go straight to the ServiceClient base.
 */
using SelroLia.DOCs.AuthenticationService.Contract;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Services;

// ReSharper disable once CheckNamespace
namespace SelroLia.DOCs.FileServer.Contract
{
	public abstract class FileClient : ServiceClient
	{
		/// <summary>
		/// Built from the same arguments as FileServer.Info: the same namespace string, the name
		/// "File", the default InstanceMode and streamed transfer.
		/// </summary>
		public static ServiceInfo Info { get; } = new ServiceInfo("SelroLia.DOCs.FileServer.Contract", "File", default(InstanceMode), TransferMode.Streamed);

		[AttachedTo("CheckVersion")]
		public abstract System.Threading.Tasks.ValueTask<RequestResult> CheckVersionAsync(int version, ClientCallContext context = null);
		/// <summary>
		/// This synchronous form is overridable. The same pattern repeats for every operation
		/// below, changing only the delegate and the arguments, which are forwarded in the order
		/// the async signature declares them.
		/// </summary>
		[AttachedTo("CheckVersion")]
		public virtual RequestResult CheckVersion(int version, ClientCallContext context = null)
		{
			// The method group is turned into a delegate with virtual dispatch, so a subclass's
			// override of CheckVersionAsync is what runs here.
			return TaskSyncCall.Execute(CheckVersionAsync, version, context);
		}

		/// <summary>
		/// Takes nothing besides the optional context, unlike every other operation, which names a
		/// storage or carries a request message.
		/// </summary>
		[AttachedTo("GetStorages")]
		public abstract System.Threading.Tasks.ValueTask<StoragesRequestResult> GetStoragesAsync(ClientCallContext context = null);
		[AttachedTo("GetStorages")]
		public virtual StoragesRequestResult GetStorages(ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(GetStoragesAsync, context);
		}

		/// <summary>
		/// Identifies the file by a string key instead of the integer id and version used by
		/// GetFileProperties.
		/// </summary>
		[AttachedTo("GetFileByKeyProperties")]
		public abstract System.Threading.Tasks.ValueTask<FilePropertiesRequestResult> GetFileByKeyPropertiesAsync(string fileKey, string storage, FileAuthToken authToken, ClientCallContext context = null);
		[AttachedTo("GetFileByKeyProperties")]
		public virtual FilePropertiesRequestResult GetFileByKeyProperties(string fileKey, string storage, FileAuthToken authToken, ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(GetFileByKeyPropertiesAsync, fileKey, storage, authToken, context);
		}

		/// <summary>
		/// Addresses a file by integer id plus version, with a storage name and a FileAuthToken.
		/// The container variant below takes exactly the same arguments.
		/// </summary>
		[AttachedTo("GetFileProperties")]
		public abstract System.Threading.Tasks.ValueTask<FilePropertiesRequestResult> GetFilePropertiesAsync(int id, int version, string storage, FileAuthToken authToken, ClientCallContext context = null);
		[AttachedTo("GetFileProperties")]
		public virtual FilePropertiesRequestResult GetFileProperties(int id, int version, string storage, FileAuthToken authToken, ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(GetFilePropertiesAsync, id, version, storage, authToken, context);
		}

		[AttachedTo("GetFileContainerProperties")]
		public abstract System.Threading.Tasks.ValueTask<FilePropertiesRequestResult> GetFileContainerPropertiesAsync(int id, int version, string storage, FileAuthToken authToken, ClientCallContext context = null);
		[AttachedTo("GetFileContainerProperties")]
		public virtual FilePropertiesRequestResult GetFileContainerProperties(int id, int version, string storage, FileAuthToken authToken, ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(GetFileContainerPropertiesAsync, id, version, storage, authToken, context);
		}

		/// <summary>
		/// Downloads take one request message and return the result wrapped in Message&lt;T&gt;.
		/// The single and by-key forms share DownloadFileResult, while the batch forms have their
		/// own result types.
		/// </summary>
		[AttachedTo("DownloadFile")]
		public abstract System.Threading.Tasks.ValueTask<Message<DownloadFileResult>> DownloadFileAsync(DownloadFile message, ClientCallContext context = null);
		[AttachedTo("DownloadFile")]
		public virtual Message<DownloadFileResult> DownloadFile(DownloadFile message, ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(DownloadFileAsync, message, context);
		}

		[AttachedTo("DownloadFiles")]
		public abstract System.Threading.Tasks.ValueTask<Message<DownloadFilesResult>> DownloadFilesAsync(DownloadFiles message, ClientCallContext context = null);
		[AttachedTo("DownloadFiles")]
		public virtual Message<DownloadFilesResult> DownloadFiles(DownloadFiles message, ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(DownloadFilesAsync, message, context);
		}

		[AttachedTo("DownloadFilesByKeys")]
		public abstract System.Threading.Tasks.ValueTask<Message<DownloadFilesByKeysResult>> DownloadFilesByKeysAsync(DownloadFilesByKeys message, ClientCallContext context = null);
		[AttachedTo("DownloadFilesByKeys")]
		public virtual Message<DownloadFilesByKeysResult> DownloadFilesByKeys(DownloadFilesByKeys message, ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(DownloadFilesByKeysAsync, message, context);
		}

		[AttachedTo("DownloadFileByKey")]
		public abstract System.Threading.Tasks.ValueTask<Message<DownloadFileResult>> DownloadFileByKeyAsync(DownloadFileByKey message, ClientCallContext context = null);
		[AttachedTo("DownloadFileByKey")]
		public virtual Message<DownloadFileResult> DownloadFileByKey(DownloadFileByKey message, ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(DownloadFileByKeyAsync, message, context);
		}

		/// <summary>
		/// The file content travels as a separate System.IO.Stream next to the message, which for
		/// UploadFile carries id, version, storage, properties and token. The synchronous wrapper
		/// forwards the stream unchanged.
		/// </summary>
		[AttachedTo("UploadFile")]
		public abstract System.Threading.Tasks.ValueTask<UploadFileResult> UploadFileAsync(UploadFile message, System.IO.Stream stream, ClientCallContext context = null);
		[AttachedTo("UploadFile")]
		public virtual UploadFileResult UploadFile(UploadFile message, System.IO.Stream stream, ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(UploadFileAsync, message, stream, context);
		}

		/// <summary>
		/// The batch upload still takes a single stream and returns a single UploadFileResult, the
		/// same type as the one-file upload.
		/// </summary>
		[AttachedTo("UploadFiles")]
		public abstract System.Threading.Tasks.ValueTask<UploadFileResult> UploadFilesAsync(UploadFiles message, System.IO.Stream stream, ClientCallContext context = null);
		[AttachedTo("UploadFiles")]
		public virtual UploadFileResult UploadFiles(UploadFiles message, System.IO.Stream stream, ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(UploadFilesAsync, message, stream, context);
		}

		[AttachedTo("UploadFileByKey")]
		public abstract System.Threading.Tasks.ValueTask<UploadFileResult> UploadFileByKeyAsync(UploadFileByKey message, System.IO.Stream stream, ClientCallContext context = null);
		[AttachedTo("UploadFileByKey")]
		public virtual UploadFileResult UploadFileByKey(UploadFileByKey message, System.IO.Stream stream, ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(UploadFileByKeyAsync, message, stream, context);
		}

		/// <summary>
		/// Takes an id but no version, unlike DeleteFileVersion below. Like every delete operation
		/// here, it reports through a BooleanRequestResult.
		/// </summary>
		[AttachedTo("ClearFileHistory")]
		public abstract System.Threading.Tasks.ValueTask<BooleanRequestResult> ClearFileHistoryAsync(int id, string storage, FileAuthToken authToken, ClientCallContext context = null);
		[AttachedTo("ClearFileHistory")]
		public virtual BooleanRequestResult ClearFileHistory(int id, string storage, FileAuthToken authToken, ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(ClearFileHistoryAsync, id, storage, authToken, context);
		}

		[AttachedTo("DeleteFileVersion")]
		public abstract System.Threading.Tasks.ValueTask<BooleanRequestResult> DeleteFileVersionAsync(int id, int version, string storage, FileAuthToken authToken, ClientCallContext context = null);
		[AttachedTo("DeleteFileVersion")]
		public virtual BooleanRequestResult DeleteFileVersion(int id, int version, string storage, FileAuthToken authToken, ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(DeleteFileVersionAsync, id, version, storage, authToken, context);
		}

		/// <summary>
		/// Batch form of DeleteFileVersion: the whole collection shares one storage name and one
		/// token.
		/// </summary>
		[AttachedTo("DeleteFilesVersions")]
		public abstract System.Threading.Tasks.ValueTask<BooleanRequestResult> DeleteFilesVersionsAsync(System.Collections.Generic.IReadOnlyCollection<ObjectVersion> idsWithVersion, string storage, FileAuthToken authToken, ClientCallContext context = null);
		[AttachedTo("DeleteFilesVersions")]
		public virtual BooleanRequestResult DeleteFilesVersions(System.Collections.Generic.IReadOnlyCollection<ObjectVersion> idsWithVersion, string storage, FileAuthToken authToken, ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(DeleteFilesVersionsAsync, idsWithVersion, storage, authToken, context);
		}

		/// <summary>
		/// Unlike the other write operations, copying takes and returns dedicated message types
		/// instead of separate arguments and a BooleanRequestResult.
		/// </summary>
		[AttachedTo("CopyFileVersion")]
		public abstract System.Threading.Tasks.ValueTask<CopyFileVersionResultMessage> CopyFileVersionAsync(CopyFileVersionMessage message, ClientCallContext context = null);
		[AttachedTo("CopyFileVersion")]
		public virtual CopyFileVersionResultMessage CopyFileVersion(CopyFileVersionMessage message, ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(CopyFileVersionAsync, message, context);
		}

		[AttachedTo("DeleteFileByKey")]
		public abstract System.Threading.Tasks.ValueTask<BooleanRequestResult> DeleteFileByKeyAsync(string fileKey, string storage, FileAuthToken authToken, ClientCallContext context = null);
		[AttachedTo("DeleteFileByKey")]
		public virtual BooleanRequestResult DeleteFileByKey(string fileKey, string storage, FileAuthToken authToken, ClientCallContext context = null)
		{
			return TaskSyncCall.Execute(DeleteFileByKeyAsync, fileKey, storage, authToken, context);
		}

		/// <summary>
		/// Protected, so only subclasses that implement the async methods can be created. The
		/// settings go unchanged to ServiceClient.
		/// </summary>
		protected FileClient(ClientSettings settings) : base(settings)
		{
		}
	}
}
