using System;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Discovery;
using SelroLia.DOCs.RPC.Server;

namespace SelroLia.DOCs.RPC.Services
{
    /// <summary>
    /// A transport library (WCF or gRPC) as ServiceManager loads it: it builds servers and clients
    /// and searches for servers on the network.
    /// </summary>
    public interface IServiceManager
    {
        ServerContainment Create(ServerSettings settings);

        TClient Create<TClient>(ClientSettings settings) where TClient : ServiceClient;

        NetworkDiscoverySearcher Discovery(String serviceName);

        DiscoveryService Discovery(String serverName, String instanceName, String serviceName, TimeSpan searchTime);

        Task<DiscoveryService> DiscoveryAsync(String serverName, String instanceName, String serviceName, TimeSpan searchTime, CancellationToken cancellationToken);

        DiscoveryService Discovery(String serverName, Int32 port, String serviceName, TimeSpan searchTime);

        Task<DiscoveryService> DiscoveryAsync(String serverName, Int32 port, String serviceName, TimeSpan searchTime, CancellationToken cancellationToken);
    }
}
