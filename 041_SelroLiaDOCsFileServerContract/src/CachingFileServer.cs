/*
 * Declares the server-side operations of the "CachingFile" service as abstract methods, each
 * tagged with the AttachedTo name of the operation it answers. Property lookups and downloads take
 * one request object instead of the separate id, version, storage and token arguments used by
 * FileServer.
 */
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.FileServer.Contract
{
	public abstract class CachingFileServer : ServiceServer
	{
		/// <summary>
		/// Uses the same namespace string, default InstanceMode and streamed transfer as the File
		/// service; only the service name differs.
		/// </summary>
		public static ServiceInfo Info { get; } = new ServiceInfo("SelroLia.DOCs.FileServer.Contract", "CachingFile", default(InstanceMode), TransferMode.Streamed);

		[AttachedTo("CheckVersion")]
		public abstract System.Threading.Tasks.ValueTask<RequestResult> CheckVersion(int version, ServerCallContext context);
		
		[AttachedTo("GetFileProperties")]
		public abstract System.Threading.Tasks.ValueTask<FilePropertiesRequestResult> GetFileProperties(CachingFilePropertiesRequest request, ServerCallContext context);

		[AttachedTo("GetFileContainerProperties")]
		public abstract System.Threading.Tasks.ValueTask<FilePropertiesRequestResult> GetFileContainerProperties(CachingFilePropertiesRequest request, ServerCallContext context);
		
		[AttachedTo("DownloadFile")]
		public abstract System.Threading.Tasks.ValueTask<Message<DownloadFileResult>> DownloadFile(DownloadCachingFile message, ServerCallContext context);

		[AttachedTo("DownloadFiles")]
		public abstract System.Threading.Tasks.ValueTask<Message<DownloadFilesResult>> DownloadFiles(DownloadCachingFiles message, ServerCallContext context);

		/// <summary>
		/// Has no counterpart in FileServer or FileClient, and takes the file server as a plain
		/// string.
		/// </summary>
		[AttachedTo("GetFileServerAuthInfo")]
		public abstract System.Threading.Tasks.ValueTask<AuthInfoRequestResult> GetFileServerAuthInfo(string fileServer, ServerCallContext context);

		protected CachingFileServer()
		{
		}
	}
}
