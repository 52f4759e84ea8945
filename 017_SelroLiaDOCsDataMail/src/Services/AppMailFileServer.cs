/*
 * Server-side contract of the AppMailFile service, with the client's service name and per-session,
 * streamed settings; an implementation returns downloads wrapped in a Message and receives upload
 * content as a Stream beside the FileUpload message.
 */
using System.IO;
using System.Security.Cryptography.X509Certificates;

using System.Threading.Tasks;

using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.Data.Mail.Services
{
	public abstract class AppMailFileServer : ServiceServer
	{
		protected AppMailFileServer()
		{
		}

		public static ServiceInfo Info { get; } = new ServiceInfo("SelroLia.DOCs.Data.Mail.Services", "AppMailFile", InstanceMode.PerSession, TransferMode.Streamed);

		[AttachedTo("DownloadFile")]
		public abstract ValueTask<Message<DownloadFileResult>> DownloadFile(DownloadFile message, ServerCallContext context);

		[AttachedTo("UploadFile")]
		public abstract ValueTask<UploadFileResult> UploadFile(FileUpload message, Stream stream, ServerCallContext context);
	}
}
