namespace SelroLia.DOCs.GRPC.Formatters
{
    using System.Runtime.CompilerServices;

    using SelroLia.DOCs.GRPC.Communication;
    using SelroLia.DOCs.GRPC.InstanceHolder;
    using SelroLia.DOCs.RPC.Services;

    /// <summary>
    /// A generated server whose service has notify or feedback operations (ServerBuilder).
    /// </summary>
    public interface ISessionWriters
    {
        /// <summary>
        /// Sets the notify and feedback writers of one channel up on another.
        /// </summary>
        void CopyWriters(ServiceServer from, ServiceServer to);
    }

    /// <summary>
    /// The notify and feedback writers of a session, shared by every channel that serves it: a
    /// per-call service gets a new channel for each call, while the client's notification and
    /// feedback calls and the server's calls through the writers (a plug-in asking the client
    /// while it connects, notifications to a session) must meet on the same writers. The first
    /// channel a session's calls get is set up with new writers; later channels get those.
    /// </summary>
    public static class SessionWriters
    {
        private static readonly ConditionalWeakTable<object, ConditionalWeakTable<object, ServiceServer>> _servers = new();

        public static void Share<TChannel>(GrpcChannelService<TChannel> server, GrpcServerCallContext context, TChannel channel)
            where TChannel : ServiceServer
        {
            SessionChannel? session = context.SessionChannel;
            if (session == null || channel == null)
                return;

            var sessions = _servers.GetValue(server, _ => new ConditionalWeakTable<object, ServiceServer>());
            lock (sessions)
            {
                if (!sessions.TryGetValue(session, out var first))
                {
                    sessions.Add(session, channel);
                    server.SetupNotify(channel);
                }
                else if (!ReferenceEquals(first, channel))
                {
                    ((ISessionWriters)server).CopyWriters(first, channel);
                }
            }
        }
    }
}
