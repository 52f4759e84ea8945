using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.RPC.Server
{
    /// <summary>
    /// Keeps the channel services a server creates, so they live as long as the server.
    /// </summary>
    public interface IChannelsHolder
    {
        void RegisterChannelInstance(ChannelService channel);
    }
}
