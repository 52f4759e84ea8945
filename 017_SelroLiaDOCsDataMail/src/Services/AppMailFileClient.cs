/*
 * Client side of the AppMailFile service, registered per session with streamed transfer:
 * subclasses supply the async download and upload calls, and the synchronous DownloadFile and
 * UploadFile hand those async methods and their arguments to TaskSyncCall.Execute to return the
 * result directly.
 */
using System.IO;
using System.Security.Cryptography.X509Certificates;

using System.Threading.Tasks;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.Data.Mail.Services
{
	public abstract class AppMailFileClient : ServiceClient
	{
		protected AppMailFileClient(ClientSettings settings) : base(settings)
		{
		}

		/// <summary>
		/// Holds the same service name, instance mode and transfer mode as AppMailFileServer.Info,
		/// since both describe one service.
		/// </summary>
		public static ServiceInfo Info { get; } = new ServiceInfo("SelroLia.DOCs.Data.Mail.Services", "AppMailFile", InstanceMode.PerSession, TransferMode.Streamed);

		public abstract ValueTask<Message<DownloadFileResult>> DownloadFileAsync(DownloadFile message, ClientCallContext context = null);

		[AttachedTo("UploadFile")]
		public abstract ValueTask<UploadFileResult> UploadFileAsync(FileUpload message, Stream stream, ClientCallContext context = null);

		[AttachedTo("DownloadFile")]
		public virtual Message<DownloadFileResult> DownloadFile(DownloadFile message, ClientCallContext context = null)
		{
			// The async method is passed as a delegate together with the message and context.
			return TaskSyncCall.Execute<DownloadFile, ClientCallContext, Message<DownloadFileResult>>(DownloadFileAsync, message, context);
		}

		[AttachedTo("UploadFile")]
		public virtual UploadFileResult UploadFile(FileUpload message, Stream stream, ClientCallContext context = null)
		{
			return TaskSyncCall.Execute<FileUpload, Stream, ClientCallContext, UploadFileResult>(UploadFileAsync, message, stream, context);
		}
	}
}
