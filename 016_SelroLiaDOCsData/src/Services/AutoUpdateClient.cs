/*
 * Declares the client side of the AutoUpdate RPC service, a per-session service with streamed
 * requests and responses. Subclasses supply DownloadUpdateAsync, and DownloadUpdate offers a
 * synchronous form of it.
 */
namespace SelroLia.DOCs.Data.Services
{
    using System.Xml.Serialization;
    using System.Threading.Tasks;
    using System.Security;
    using SelroLia.DOCs.Common.Extensions;
    using SelroLia.DOCs.Data;
    using SelroLia.DOCs.Data.Plugins;
    using SelroLia.DOCs.RPC;
    using SelroLia.DOCs.RPC.Client;
    using SelroLia.DOCs.RPC.Services;

    #region Client AutoUpdateClient

    public abstract class AutoUpdateClient : ServiceClient
    {
        /// <summary>
        /// Identifies the service by namespace, name, instance mode and transfer mode; the values
        /// match AutoUpdateServer.Info.
        /// </summary>
        public static ServiceInfo Info { get; } = new ServiceInfo("SelroLia.DOCs.Data.Services", "AutoUpdate", InstanceMode.PerSession, TransferMode.StreamedRequestStreamedResponse);

        protected AutoUpdateClient(ClientSettings settings)
            : base(settings)
        {
        }

        [AttachedTo("DownloadUpdate")]
        public virtual Message<UpdateDownloadResult> DownloadUpdate(UpdateDownloadRequest request, ClientCallContext context = null)
        {
            // Passes DownloadUpdateAsync, the request and the context to TaskSyncCall.Execute and
            // returns what it produces.
            return TaskSyncCall.Execute<UpdateDownloadRequest, ClientCallContext, Message<UpdateDownloadResult>>(DownloadUpdateAsync, request, context);
        }

        [AttachedTo("DownloadUpdate")]
        public abstract ValueTask<Message<UpdateDownloadResult>> DownloadUpdateAsync(UpdateDownloadRequest request, ClientCallContext context = null);
    }
    #endregion Declare AutoUpdateClient

}
