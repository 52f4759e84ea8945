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
    }
}
