/*
 * Maps each peer string to its Session. When checkExpired is set, it scans once a minute for
 * expired sessions. Expired ones are removed, announced through OnRemove and closed, and their
 * peer is recorded in _expiredSessions so later lookups can tell an expired session from one never
 * seen. Remove handles sessions whose last channel closed.
 */
namespace SelroLia.DOCs.GRPC.InstanceHolder
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Timers;

    using SelroLia.DOCs.Common;
    using SelroLia.DOCs.Common.Collections;
    using SelroLia.DOCs.GRPC.Communication;

    public sealed class SessionCache : IDisposable
    {
        private readonly TimeSpan _sessionLostTimeout;
        private readonly TimeSpan _sessionIdleTimeout;

        private readonly Timer _timer;

        private readonly ConcurrentDictionary<string, Session> _map = new ConcurrentDictionary<string, Session>();
        private readonly ConcurrentHashSet<string> _expiredSessions = new ConcurrentHashSet<string>();

        /// <summary>
        /// With checkExpired false no timer runs and both timeouts stay zero; sessions then leave
        /// only through Remove.
        /// </summary>
        internal SessionCache(TimeSpan sessionLostTimeout = default, TimeSpan sessionIdleTimeout = default, bool checkExpired = true)
        {
            if (checkExpired)
            {
                _sessionLostTimeout = sessionLostTimeout;
                _sessionIdleTimeout = sessionIdleTimeout;

                // The scan runs every 60000 ms, so a session can outlive its timeouts by up to a
                // minute.
                _timer = new Timer(TimeSpan.FromMinutes(1).TotalMilliseconds);
                _timer.Elapsed += Timer_Elapsed;
                _timer.Start();
            }
        }

        #region Events

        internal event EventHandler<string> OnRemove;

        #endregion

        internal Session GetOrAdd(GrpcServerCallContext context)
        {
            return _map.GetOrAdd(context.GrpcContext.Peer, peer => new Session(this, peer, _sessionLostTimeout, _sessionIdleTimeout));
        }

        internal bool TryGet(GrpcServerCallContext context, out Session session, out bool expired)
        {
            var result = _map.TryGetValue(context.GrpcContext.Peer, out session);
            // expired is reported only when no live session exists; a peer that starts a new
            // session after expiring stays in _expiredSessions.
            expired = !result && _expiredSessions.Contains(context.GrpcContext.Peer);

            return result;
        }

        internal bool Contains(string peer)
        {
            return _map.ContainsKey(peer);
        }

        internal void Remove(string peer)
        {
            // OnRemove fires only when this call removed the entry, so racing removals announce a
            // peer once.
            if (_map.TryRemove(peer, out _))
                OnRemove?.Invoke(null, peer);
        }

        #region Timer

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Keys are collected first and removed in a second pass, and the list is created only
            // when something expired.
            List<string> expired = null;

            foreach (var pair in _map)
            {
                var session = pair.Value;
                if (!session.IsExpired())
                    continue;

                if (expired == null)
                    expired = new List<string>();

                expired.Add(pair.Key);
            }

            if (expired == null)
                return;

            foreach (var key in expired)
            {
                if (!_map.TryRemove(key, out var session))
                    continue;

                // Waiting notify calls are released before Close; Close then closes each channel,
                // and the last channel's Session.Remove finds the peer already gone, so no second
                // event is raised.
                OnRemove?.Invoke(null, key);

                session.Close();
                _expiredSessions.Add(key);
            }
        }

        #endregion
        
        public override string ToString()
        {
            return $"Count = {_map.Count}";
        }

        #region IDisposable

        public void Dispose()
        {
            // The timer is null when checkExpired was false.
            _timer?.Dispose();
            _expiredSessions.Dispose();
            
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
