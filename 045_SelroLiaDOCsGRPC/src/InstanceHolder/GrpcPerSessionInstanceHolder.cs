/*
 * Keeps one service instance per session. It is created with the session, stored in its
 * SessionChannel, and handed to every call context whose header matches that session.
 */
namespace SelroLia.DOCs.GRPC.InstanceHolder
{
    using SelroLia.DOCs.GRPC.Communication;
    using SelroLia.DOCs.RPC.Server;
    using SelroLia.DOCs.RPC.Services;
    
    internal sealed class GrpcPerSessionInstanceHolder<TChannel> : GrpcInstanceHolder<TChannel>
        where TChannel : ServiceServer
    {
        public GrpcPerSessionInstanceHolder(SessionCache sessions, ServerBuildSettings settings) : base(sessions, settings)
        {
        }
        
        protected override TChannel GetChannelForNewSession()
        {
            return CreateChannel();
        }

        protected override TChannel GetChannelForNewContext(SessionChannel wrapper)
        {
            return (TChannel)wrapper.Channel;
        }

        public override TChannel GetChannel(GrpcChannelService<TChannel> server, GrpcServerCallContext context, bool canReplaceSession = false)
        {
            // sessionKeepAlive true makes every call refresh LastCallTime whatever the setting is.
            return (TChannel)InitializeSession(server, context, canReplaceSession, sessionKeepAlive: true).Channel;
        }

        public override TChannel GetExistingChannel(GrpcServerCallContext context)
        {
            var channel = context.GetChannel<TChannel>();
            // Without an instance in the context, an object of the service type is created with no
            // constructor run.
            if (channel == null)
                channel = CreateUninitializedChannel();

            return channel;
        }
    }
}
