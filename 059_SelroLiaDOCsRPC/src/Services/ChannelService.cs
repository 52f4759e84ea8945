namespace SelroLia.DOCs.RPC.Services
{
    /// <summary>
    /// Empty base for service implementations that a server host holds as channel instances.
    /// </summary>
    public abstract class ChannelService
    {
        protected ChannelService()
        {
        }

        /// <summary>
        /// Ends the calls the service holds open for its clients' notifications, as its host
        /// stops (a host's shutdown waits for every open call).
        /// </summary>
        protected internal virtual void OnHostStopping()
        {
        }
    }
}
