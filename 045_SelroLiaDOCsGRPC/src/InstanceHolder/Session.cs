/*
 * Holds the channels of one peer and decides when its session has expired. Each SessionChannel is
 * indexed twice, by string id and by encrypted bytes, so both header bytes and a context's session
 * id can find it. LastActivityTime is checked against the lost timeout and LastCallTime against
 * the idle timeout. Removing the last channel removes the session from its owning SessionCache.
 */
namespace SelroLia.DOCs.GRPC.InstanceHolder
{
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Runtime.CompilerServices;

    using SelroLia.DOCs.Common.Helpers;
    using SelroLia.DOCs.GRPC.Communication;
    using SelroLia.DOCs.RPC.Services;

    internal sealed class Session
    {
        private readonly TimeSpan _lostTimeout;
        private readonly TimeSpan _idleTimeout;
        private readonly SessionCache _owner;

        public readonly string Peer;
        /// <summary>
        /// Guards the two timestamps so they are updated and compared together.
        /// </summary>
        private readonly object _sync = new object();

        private readonly ConcurrentDictionary<string, SessionChannel> _idChannels =
            new ConcurrentDictionary<string, SessionChannel>(StringComparer.Ordinal);

        /// <summary>
        /// Byte array keys are compared by content; arrays otherwise compare by reference, and
        /// bytes decoded from a new request would never match.
        /// </summary>
        private readonly ConcurrentDictionary<byte[], SessionChannel> _keyChannels = 
            new ConcurrentDictionary<byte[], SessionChannel>(ByteArrayComparer.Instance);
        
        /// <summary>
        /// Set at construction, so a new session starts with a full timeout window.
        /// </summary>
        public DateTime LastCallTime = DateTime.UtcNow;
        public DateTime LastActivityTime = DateTime.UtcNow;

        public Session(SessionCache owner, string peer, TimeSpan lostTimeout, TimeSpan idleTimeout)
        {
            _owner = owner;
            
            Peer = peer;
            _lostTimeout = lostTimeout;
            _idleTimeout = idleTimeout;
        }

        #region Internal

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void UpdateLastCallTime(bool keepAlive = true)
        {
            lock (_sync)
            {
                if (keepAlive)
                    LastCallTime = DateTime.UtcNow;
                LastActivityTime = DateTime.UtcNow;
            }
        }

        #endregion

        #region Private

        public bool IsClosed()
        {
            // All over an empty collection is true, so a session without channels counts as closed
            // and therefore expired.
            return _idChannels.Values.All(c => c.Closed);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsExpired()
        {
            if (IsClosed())
                return true;

            lock (_sync)
            {
                var now = DateTime.UtcNow;

                // Example: with a lost timeout of 5 minutes and last activity 6 minutes ago, the
                // session expires even if its idle timeout is longer; with zero timeouts any
                // elapsed time expires it.
                var lostTimeout = now.Subtract(LastActivityTime) > _lostTimeout;
                var idleTimeout = now.Subtract(LastCallTime) > _idleTimeout;

                return lostTimeout || idleTimeout;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public SessionChannel AppendChannel(ServiceServer channel)
        {
            var sessionId = GrpcUtils.GenerateSessionId();
            var wrapper = new SessionChannel(this, sessionId, channel);

            // Both indexes get the same wrapper; TryAdd leaves an existing entry in place and
            // returns false.
            _idChannels.TryAdd(sessionId, wrapper);
            _keyChannels.TryAdd(wrapper.SessionBytes, wrapper);

            return wrapper;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool TryGetChannel(byte[] sessionBytes, out SessionChannel wrapper)
        {
            return _keyChannels.TryGetValue(sessionBytes, out wrapper);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TChannel GetChannel<TChannel>(string sessionId)
            where TChannel : ServiceServer
        {
            if (!_idChannels.TryGetValue(sessionId, out var wrapper))
                return null;

            return (TChannel)wrapper.Channel;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TChannel GetChannel<TChannel>(GrpcServerCallContext context)
            where TChannel : ServiceServer
        {
            if (!_idChannels.TryGetValue(context.SessionId, out var wrapper))
                return null;

            return (TChannel)wrapper.Channel;
        }

        /// <summary>
        /// Once the last channel is gone, the owner's Remove drops the peer and raises OnRemove.
        /// </summary>
        public void Remove(SessionChannel wrapper)
        {
            _idChannels.TryRemove(wrapper.SessionId, out var _);
            _keyChannels.TryRemove(wrapper.SessionBytes, out var _);

            if (_idChannels.IsEmpty)
            {
                _owner.Remove(Peer);
            }
        }

        public void Close()
        {
            // A snapshot is needed because each wrapper.Close calls Remove, which changes
            // _idChannels during the loop.
            foreach (var wrapper in _idChannels.Values.ToArray())
            {
                GrpcUtils.Clear(wrapper.Channel);
                wrapper.Close();
            }
        }

        #endregion
    }
}
