/*
 * Binds one session id, its encrypted byte form and a service instance to a Session. Close
 * disposes its authentication context and removes it from that session once.
 */
namespace SelroLia.DOCs.GRPC.InstanceHolder
{
    using SelroLia.DOCs.GRPC.Communication;
    using SelroLia.DOCs.GRPC.Communication.DomainAuthentication;
    using SelroLia.DOCs.RPC.Services;
    
    internal sealed class SessionChannel
    {
        public SessionChannel(Session session, string sessionId, ServiceServer channel)
        {
            Session = session;
            
            SessionId = sessionId;
            // Encrypted once here; Session indexes the wrapper by these bytes.
            SessionBytes = SessionManager.Encrypt(sessionId);
            Channel = channel;
        }

        #region Internal

        public Session Session { get; }

        public string SessionId { get; }
        public byte[] SessionBytes { get; }

        public ServiceServer Channel { get; }
        public IAuthServerContext AuthServerContext { get; set; }

        #endregion

        #region Close

        private volatile bool _closed;
        public bool Closed => _closed;

        public void Close()
        {
            // Later calls return here, so disposal and removal happen on the first close.
            if (_closed)
                return;

            _closed = true;

            AuthServerContext?.Dispose();
            AuthServerContext = null;

            // Removing the last channel also removes the whole session from the cache.
            Session.Remove(this);
        }

        #endregion
    }
}
