/*
 * Gives each call its own service instance. A new session stores no instance, and every context
 * gets a fresh CreateChannel result, so no instance state carries from one call to the next. The
 * session still tracks the peer and its session id.
 */
namespace SelroLia.DOCs.GRPC.InstanceHolder
{
    using SelroLia.DOCs.GRPC.Communication;
    using SelroLia.DOCs.RPC.Server;
    using SelroLia.DOCs.RPC.Services;
    
    internal sealed class GrpcPerCallInstanceHolder<TChannel> : GrpcInstanceHolder<TChannel>
        where TChannel : ServiceServer
    {
        public GrpcPerCallInstanceHolder(SessionCache sessions, ServerBuildSettings settings) : base(sessions, settings)
        {
        }
        
        protected override TChannel GetChannelForNewSession()
        {
            return null; 
        }

        protected override TChannel GetChannelForNewContext(SessionChannel wrapper)
        {
            return CreateChannel(); 
        }

        public override TChannel GetChannel(GrpcChannelService<TChannel> server, GrpcServerCallContext context, bool canReplaceSession = false)
        {
            InitializeSession(server, context, canReplaceSession);
            // Returns the instance that InitializeSession put into the context, not one held by
            // the session.
            return context.GetChannel<TChannel>();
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
