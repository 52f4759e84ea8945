/*
 * Declares the client side of the Configuration RPC service, a per-session buffered service with
 * two operations that each return a list of Guid and string pairs for given connection parameters.
 * Subclasses implement the async forms, and the synchronous forms wrap them.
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
    using SelroLia.DOCs.RPC.Services;

    #region Client ConfigurationClient

    public abstract class ConfigurationClient : ServiceClient
    {
        /// <summary>
        /// Matches ConfigurationServer.Info in every argument.
        /// </summary>
        public static ServiceInfo Info { get; } = new ServiceInfo("SelroLia.DOCs.Data.Services", "Configuration", InstanceMode.PerSession, TransferMode.Buffered);

        protected ConfigurationClient(ClientSettings settings)
            : base(settings)
        {
        }

        /// <summary>
        /// The synchronous and async methods both carry AttachedTo with the operation name
        /// GetConfigurations.
        /// </summary>
        [AttachedTo("GetConfigurations")]
        public virtual List<KeyValuePair<Guid, String>> GetConfigurations(ConnectionParameters parameters, ClientCallContext context = null)
        {
            // Hands GetConfigurationsAsync with its arguments to TaskSyncCall.Execute and returns
            // the list it yields.
            return TaskSyncCall.Execute<ConnectionParameters, ClientCallContext, List<KeyValuePair<Guid, String>>>(GetConfigurationsAsync, parameters, context);
        }

        [AttachedTo("GetConfigurations")]
        public abstract ValueTask<List<KeyValuePair<Guid, String>>> GetConfigurationsAsync(ConnectionParameters parameters, ClientCallContext context = null);

        [AttachedTo("GetWebConfigurations")]
        public virtual List<KeyValuePair<Guid, String>> GetWebConfigurations(ConnectionParameters parameters, ClientCallContext context = null)
        {
            // Same wrapping as GetConfigurations, but for the GetWebConfigurations operation.
            return TaskSyncCall.Execute<ConnectionParameters, ClientCallContext, List<KeyValuePair<Guid, String>>>(GetWebConfigurationsAsync, parameters, context);
        }

        [AttachedTo("GetWebConfigurations")]
        public abstract ValueTask<List<KeyValuePair<Guid, String>>> GetWebConfigurationsAsync(ConnectionParameters parameters, ClientCallContext context = null);
    }
    #endregion Declare ConfigurationClient

}
