namespace SelroLia.DOCs.RPC.Services
{
    /// <summary>
    /// State of a client channel. Unknown is the default (a channel never opened; gRPC opens a
    /// channel that is Unknown, Closing or Closed). The order matters: every state up to Watchdog
    /// counts as an existing service, and Closing through Broken as not available
    /// (ClientChannelExtensions).
    /// </summary>
    public enum ServiceState
    {
        Unknown,
        Initialization,
        Opening,
        Opened,
        WaitRun,
        Run,
        /// <summary>
        /// The channel is being restored after a fault.
        /// </summary>
        Recovering,
        Watchdog,
        Closing,
        Closed,
        Faulted,
        Broken,
    }
}
