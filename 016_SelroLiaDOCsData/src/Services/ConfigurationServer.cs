/*
 * Declares the server side of the Configuration RPC service; a subclass implements
 * GetConfigurations and GetWebConfigurations, each mapping connection parameters and a server call
 * context to a list of Guid and string pairs.
 */
namespace SelroLia.DOCs.Data.Services
{
    using System;
    using System.Collections.Generic;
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

    #region Server ConfigurationServer

    public abstract class ConfigurationServer : ServiceServer
    {
        /// <summary>
        /// Shares namespace, name, per-session mode and buffered transfer with
        /// ConfigurationClient.Info, so client and server refer to one service.
        /// </summary>
        public static ServiceInfo Info { get; } = new ServiceInfo("SelroLia.DOCs.Data.Services", "Configuration", InstanceMode.PerSession, TransferMode.Buffered);

        protected ConfigurationServer()
        {
        }

        [AttachedTo("GetConfigurations")]
        public abstract ValueTask<List<KeyValuePair<Guid, String>>> GetConfigurations(ConnectionParameters parameters, ServerCallContext context);

        [AttachedTo("GetWebConfigurations")]
        public abstract ValueTask<List<KeyValuePair<Guid, String>>> GetWebConfigurations(ConnectionParameters parameters, ServerCallContext context);
    }
    #endregion Declare ConfigurationServer

}
