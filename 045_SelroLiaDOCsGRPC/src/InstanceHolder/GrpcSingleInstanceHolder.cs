/*
 * Shares one service instance, built in the constructor, across all calls and sessions. Sessions
 * are still created and checked on each call, but they carry no instance, and contexts receive
 * null.
 */
namespace SelroLia.DOCs.GRPC.InstanceHolder
{
    using SelroLia.DOCs.GRPC.Communication;
    using SelroLia.DOCs.RPC.Server;
    using SelroLia.DOCs.RPC.Services;
    
    internal sealed class GrpcSingleInstanceHolder<TChannel> : GrpcInstanceHolder<TChannel>
        where TChannel : ServiceServer
    {
        public GrpcSingleInstanceHolder(SessionCache sessions, ServerBuildSettings settings) : base(sessions, settings)
        {
            Channel = CreateChannel();
        }

        public TChannel Channel { get; }

        protected override TChannel GetChannelForNewSession()
        {
            return null;
        }

        protected override TChannel GetChannelForNewContext(SessionChannel wrapper)
        {
            return null;
        }

        public override TChannel GetChannel(GrpcChannelService<TChannel> server, GrpcServerCallContext context, bool canReplaceSession = false)
        {
            // Session checks still run and may throw before the shared instance is returned.
            InitializeSession(server, context, canReplaceSession, sessionKeepAlive: true);
            return Channel;
        }

        public override TChannel GetExistingChannel(GrpcServerCallContext context)
        {
            return Channel;
        }
    }
}
