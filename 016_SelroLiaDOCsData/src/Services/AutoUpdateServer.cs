/*
 * Declares the server side of the AutoUpdate RPC service; a subclass implements DownloadUpdate,
 * which takes a request and a server call context and returns the download result asynchronously.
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
    using SelroLia.DOCs.RPC.Server;
    using SelroLia.DOCs.RPC.Services;

    #region Server AutoUpdateServer

    public abstract class AutoUpdateServer : ServiceServer
    {
        /// <summary>
        /// Uses the same service name and modes as AutoUpdateClient.Info, so both sides describe
        /// one service.
        /// </summary>
        public static ServiceInfo Info { get; } = new ServiceInfo("SelroLia.DOCs.Data.Services", "AutoUpdate", InstanceMode.PerSession, TransferMode.StreamedRequestStreamedResponse);

        protected AutoUpdateServer()
        {
        }

        [AttachedTo("DownloadUpdate")]
        public abstract ValueTask<Message<UpdateDownloadResult>> DownloadUpdate(UpdateDownloadRequest request, ServerCallContext context);
    }
    #endregion Declare AutoUpdateServer

}
