/*
 * Typed WCF client for the configuration service over net.tcp only, whose public Channel property
 * exposes ClientBase's protected channel so callers can invoke the contract directly.
 */
using System.ServiceModel;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Exceptions;

namespace SelroLia.DOCs.Model.Internal.Connection
{
    internal class ConfigurationServiceClient : ClientBase<IConfigurationService>
    {
        public ConfigurationServiceClient(NetTcpBinding binding, EndpointAddress address)
            : base(binding, address)
        {
        }

        public IConfigurationService Channel
        {
            get
            { return base.Channel; }
        }
    }
}
