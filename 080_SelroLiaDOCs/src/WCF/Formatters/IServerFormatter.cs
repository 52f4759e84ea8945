/*
 * Declares one operation that builds a WcfServerDefinition from a ServiceConfiguration.
 */
using SelroLia.DOCs.RPC.Server;

namespace SelroLia.DOCs.WCF.Formatters
{
    public interface IServerFormatter
    {
        WcfServerDefinition CreateServerDefinition(ServiceConfiguration service);
    }
}
