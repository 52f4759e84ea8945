/*
 * Declares the client side of the caching file service as an abstract base over ServiceClient.
 * Each operation has two forms. One is an abstract async method returning a ValueTask, which a
 * concrete client must supply. The other is a virtual synchronous method that hands that async
 * method and its arguments to TaskSyncCall.Execute and returns its result. Both forms of an
 * operation carry the same AttachedTo name, so they belong to one logical call, and every call
 * takes an optional ClientCallContext that defaults to null.
 */
using System.Threading.Tasks;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.FileServer.Contract;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.FileServer.Contract
{
	public abstract class CachingFileClient : ServiceClient
	{
		/// <summary>
		/// Service description shared by all instances: the contract namespace, the service name
		/// CachingFile and per-call instance mode.
		/// </summary>
		public static ServiceInfo Info { get; } = new ServiceInfo("SelroLia.DOCs.FileServer.Contract", "CachingFile", InstanceMode.PerCall);

		/// <summary>
		/// Settings go straight to ServiceClient; this class adds no state of its own.
		/// </summary>
		protected CachingFileClient(ClientSettings settings) : base(settings) { }


		[AttachedTo(nameof(CheckVersion))]
		public abstract ValueTask<RequestResult> CheckVersionAsync(int version, ClientCallContext context = null);
		
		[AttachedTo(nameof(GetFileProperties))]
		public abstract ValueTask<FilePropertiesRequestResult> GetFilePropertiesAsync(CachingFilePropertiesRequest request, ClientCallContext context = null);

		/// <summary>
		/// Takes the same request type as GetFilePropertiesAsync; the result's FileProperties value
		/// can hold the FileContainerProperties subtype registered as a known type.
		/// </summary>
		[AttachedTo(nameof(GetFileContainerProperties))]
		public abstract ValueTask<FilePropertiesRequestResult> GetFileContainerPropertiesAsync(CachingFilePropertiesRequest request, ClientCallContext context = null);

		[AttachedTo(nameof(DownloadFile))]
		public abstract ValueTask<Message<DownloadFileResult>> DownloadFileAsync(DownloadCachingFile message, ClientCallContext context = null);

		[AttachedTo(nameof(DownloadFiles))]
		public abstract ValueTask<Message<DownloadFilesResult>> DownloadFilesAsync(DownloadCachingFiles message, ClientCallContext context = null);

		[AttachedTo(nameof(GetFileServerAuthInfo))]
		public abstract ValueTask<AuthInfoRequestResult> GetFileServerAuthInfoAsync(string fileServer, ClientCallContext context = null);


		/// <summary>
		/// Overriding a synchronous method is optional, because by default all six reuse their
		/// async versions, so an implementer only has to supply the async side.
		/// </summary>
		[AttachedTo(nameof(CheckVersion))]
		public virtual RequestResult CheckVersion(int version, ClientCallContext context = null) =>
			TaskSyncCall.Execute<int, ClientCallContext, RequestResult>(CheckVersionAsync, version, context);

		[AttachedTo(nameof(GetFileProperties))]
		public virtual FilePropertiesRequestResult GetFileProperties(
			CachingFilePropertiesRequest request, ClientCallContext context = null) =>
			TaskSyncCall.Execute<CachingFilePropertiesRequest, ClientCallContext, FilePropertiesRequestResult>(GetFilePropertiesAsync, request, context);

		[AttachedTo(nameof(GetFileContainerProperties))]
		public virtual FilePropertiesRequestResult GetFileContainerProperties(
			CachingFilePropertiesRequest request, ClientCallContext context = null) =>
			TaskSyncCall.Execute<CachingFilePropertiesRequest, ClientCallContext, FilePropertiesRequestResult>(GetFileContainerPropertiesAsync, request, context);

		[AttachedTo(nameof(DownloadFile))]
		public virtual Message<DownloadFileResult> DownloadFile(DownloadCachingFile message, ClientCallContext context = null) =>
			TaskSyncCall.Execute<DownloadCachingFile, ClientCallContext, Message<DownloadFileResult>>(DownloadFileAsync, message, context);

		[AttachedTo(nameof(DownloadFiles))]
		public virtual Message<DownloadFilesResult> DownloadFiles(DownloadCachingFiles message, ClientCallContext context = null) =>
			TaskSyncCall.Execute<DownloadCachingFiles, ClientCallContext, Message<DownloadFilesResult>>(DownloadFilesAsync, message, context);

		[AttachedTo(nameof(GetFileServerAuthInfo))]
		public virtual AuthInfoRequestResult GetFileServerAuthInfo(string fileServer, ClientCallContext context = null) =>
			TaskSyncCall.Execute<string, ClientCallContext, AuthInfoRequestResult>(GetFileServerAuthInfoAsync, fileServer, context);
	}
}
