namespace SelroLia.DOCs.RPC.Server
{
    /// <summary>
    /// A server that publishes its services for network discovery.
    /// </summary>
    public interface IDiscoveryServerContainment
    {
        void AddDiscoveryService(ServiceConfiguration service);
    }
}
