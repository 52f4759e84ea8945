namespace SelroLia.DOCs.RPC.Services
{
    /// <summary>
    /// Whether a hosted service is announced on the network. Only Standard services are
    /// published by the server's discovery publisher.
    /// </summary>
    public enum NetworkDiscoveryMode
    {
        None,
        Standard,
    }
}
