namespace SelroLia.DOCs.RPC.Services
{
    /// <summary>
    /// How a server creates instances of a service type.
    /// </summary>
    public enum InstanceMode
    {
        /// <summary>One instance per client session.</summary>
        PerSession,
        /// <summary>A new instance for every call.</summary>
        PerCall,
        /// <summary>One instance for all clients.</summary>
        Single,
        /// <summary>The WCF name of Single (InstanceContextMode.Single).</summary>
        Shared = Single,
    }
}
