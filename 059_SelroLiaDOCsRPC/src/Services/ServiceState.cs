namespace SelroLia.DOCs.RPC.Services
{
    /// <summary>
    /// State of a client channel. The order matters: every state up to Watchdog counts as an
    /// existing service, and Closing through Broken as not available (ClientChannelExtensions).
    /// </summary>
    public enum ServiceState
    {
        Initialization,
        Opening,
        Opened,
        WaitRun,
        Run,
        Watchdog,
        Closing,
        Closed,
        Faulted,
        Broken,
        Unknown,
    }
}
