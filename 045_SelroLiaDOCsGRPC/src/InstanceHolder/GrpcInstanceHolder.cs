/*
 * Decides which service instance serves each gRPC call, and tracks sessions and waiting
 * notification calls. Create picks a subclass by instance mode. InitializeSession reads the
 * session header, finds or creates a Session in the shared SessionCache and a SessionChannel in
 * it, and puts the subclass's instance into the call context. Separately, a TaskCompletionSource
 * is kept per peer and method, and WaitUntilActual awaits it. It is completed when the call is
 * cancelled, when the cache removes the peer's session, or when CloseNotifyOperations runs.
 */
namespace SelroLia.DOCs.GRPC.InstanceHolder
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Collections.Concurrent;

    using Grpc.Core;

    using SelroLia.DOCs.Common;
    using SelroLia.DOCs.Common.Errors;
    using SelroLia.DOCs.Common.Extensions;
    using SelroLia.DOCs.GRPC.Communication;
    using SelroLia.DOCs.RPC.Errors;
    using SelroLia.DOCs.RPC.Server;
    using SelroLia.DOCs.RPC.Services;

    using ServerCallContext = global::Grpc.Core.ServerCallContext;

    internal abstract class GrpcInstanceHolder<TChannel> : IDisposable
        where TChannel : ServiceServer
    {
        private readonly Type _serverType;
        protected readonly bool _sessionKeepAlive;
        private readonly SessionCache _sessions;

        /// <summary>
        /// Peer, then method, to wait event; a newer call for the same peer and method replaces the
        /// older entry.
        /// </summary>
        private readonly ConcurrentDictionary<string, ConcurrentDictionary<string, TaskCompletionSource<bool>>> _registeredWaitEvents = new ConcurrentDictionary<string, ConcurrentDictionary<string, TaskCompletionSource<bool>>>();

        protected GrpcInstanceHolder(SessionCache sessions, ServerBuildSettings settings)
        {
            _sessionKeepAlive = settings.Settings.SessionKeepAlive;
            _serverType = settings.ServiceType;

            _sessions = sessions;
            // Ties wait events to session lifetime: when the cache drops a peer, that peer's
            // waiting calls are released.
            sessions.OnRemove += Sessions_OnRemove;
        }

        public static GrpcInstanceHolder<TChannel> Create(SessionCache sessions, ServerBuildSettings settings)
        {
            switch (settings.Info.InstanceMode)
            {
                case InstanceMode.PerSession:
                    return new GrpcPerSessionInstanceHolder<TChannel>(sessions, settings);

                case InstanceMode.PerCall:
                    return new GrpcPerCallInstanceHolder<TChannel>(sessions, settings);

                case InstanceMode.Single:
                    return new GrpcSingleInstanceHolder<TChannel>(sessions, settings);

                default:
                    // Any mode other than the three above throws, with the mode's text as the
                    // message.
                    throw new NotSupportedException(settings.Info.InstanceMode.EnumToString());
            }
        }

        internal TChannel CreateChannel()
        {
            // Runs the service type's public parameterless constructor; CreateUninitializedChannel
            // instead runs no constructor or field initialiser.
            return (TChannel)Activator.CreateInstance(_serverType);
        }

        protected TChannel CreateUninitializedChannel()
        {
            var uninitialized = FormatterServices.GetUninitializedObject(_serverType);
            return (TChannel)uninitialized;
        }

        #region Internal

        /// <summary>
        /// Four cases: no session header creates a new session; a header matching a channel of the
        /// peer's session refreshes its times; otherwise canReplaceSession creates a session and
        /// rewrites the header; otherwise it throws or, with throwOnError false, returns null.
        /// </summary>
        internal SessionChannel InitializeSession(GrpcChannelService<TChannel> server, GrpcServerCallContext context, bool canReplaceSession = false, bool throwOnError = true,
            bool? sessionKeepAlive = null)
        {
            var grpcContext = context.GrpcContext;
            var cancellationToken = grpcContext.CancellationToken;
            // Cancellation is checked before any session is looked up or created.
            cancellationToken.ThrowIfCancellationRequested();

            var encrypted = SessionManager.GetSession(grpcContext.RequestHeaders);

            var created = false;

            // PerSession and Single pass true; PerCall passes nothing, so the configured setting
            // applies.
            sessionKeepAlive = sessionKeepAlive ?? _sessionKeepAlive;
            SessionChannel wrapper;

            if (encrypted == null)
            {
                wrapper = CreateSession(context);
                created = true;
            }
            else
                // try get session
            if (_sessions.TryGet(context, out var session, out var isExpired) && session.TryGetChannel(encrypted, out wrapper))
            {
                // With keepAlive false only LastActivityTime moves, so the idle timeout keeps
                // running.
                session.UpdateLastCallTime(sessionKeepAlive.Value);
                // ok
            }
            else
            {
                if (canReplaceSession)
                {
                    wrapper = CreateSession(context);
                    created = true;

                    SessionManager.ReplaceSession(grpcContext.RequestHeaders, wrapper.SessionBytes);
                }
                else
                {
                    if (throwOnError)
                    {
                        if (isExpired)
                            throw GrpcUtils.CreateError(new ServiceError(new SessionErrorData(FaultType.SessionExpired.EnumToString(), sessionKeepAlive.Value)));

                        throw GrpcUtils.CreateError(new ServiceError(new SessionErrorData(SessionNotFoundException.Key, sessionKeepAlive.Value)));
                    }

                    return null;
                }
            }

            // The context gets the wrapper and the instance from GetChannelForNewContext: a fresh
            // one per call, the session's own, or null in single mode.
            context.Initialize(wrapper, GetChannelForNewContext(wrapper));
            if (created)
            {
                // SetupNotify runs only for a session created in this call, so each new session is
                // set up once.
                var channel = GetExistingChannel(context);
                server.SetupNotify(channel);
            }

            return wrapper;
        }

        protected abstract TChannel GetChannelForNewSession();

        protected abstract TChannel GetChannelForNewContext(SessionChannel wrapper);

        public abstract TChannel GetChannel(GrpcChannelService<TChannel> server, GrpcServerCallContext context, bool canReplaceSession = false);

        public void UpdateSessionLastCallTime(GrpcServerCallContext context)
        {
            // Without a session there is nothing to refresh; the default keepAlive refreshes both
            // timestamps.
            if (_sessions.TryGet(context, out var session, out _))
                session.UpdateLastCallTime();
        }

        public abstract TChannel GetExistingChannel(GrpcServerCallContext context);

        private SessionChannel CreateSession(GrpcServerCallContext context)
        {
            // One Session per peer: a new session for a known peer adds another channel to its
            // existing Session.
            var session = _sessions.GetOrAdd(context);
            return session.AppendChannel(GetChannelForNewSession());
        }

        #endregion

        public async Task WaitUntilActual(GrpcServerCallContext context)
        {
            var peer = context.GrpcContext.Peer;
            var method = context.GrpcContext.Method;
            var cancellationToken = context.GrpcContext.CancellationToken;

            // Registered before the checks below so that cancellation or RemoveWaitEvents running
            // in the meantime can find and complete it.
            var waitEvent = CreateWaitEvent(peer, method, cancellationToken);
            try
            {
                if (cancellationToken.IsCancellationRequested)
                    return;

                // With no live session for the peer, or with its entry already removed, the call
                // completes its notify metadata and returns at once instead of waiting.
                if (!_sessions.Contains(peer) || !_registeredWaitEvents.TryGetValue(peer, out var methodEvents) || !methodEvents.ContainsKey(method))
                {
                    GrpcUtils.CompleteNotifyMetadata(context);
                    return;
                }

                // Resumes once the event is set by cancellation, session removal or
                // CloseNotifyOperations.
                await waitEvent.Task.ConfigureAwait(false);
            }
            finally
            {
                // Drops this method's entry and, when it was the peer's last, the peer's
                // dictionary too.
                if (_registeredWaitEvents.TryGetValue(peer, out var methodEvents))
                {
                    methodEvents.TryRemove(method, out var _);

                    if (methodEvents.IsEmpty)
                        _registeredWaitEvents.TryRemove(peer, out var _);
                }
            }
        }

        private TaskCompletionSource<bool> CreateWaitEvent(string peer, string method, CancellationToken cancellationToken)
        {
            var waitEvent = new TaskCompletionSource<bool>();

            // SetResult throws if the event was already completed; the empty catch absorbs that
            // case.
            cancellationToken.Register(_ =>
            {
                try
                {
                   waitEvent.SetResult(true);
                }
                catch { }
            }, null);

            // AddOrUpdate replaces an earlier event for the same peer and method without
            // completing it.
            _registeredWaitEvents.GetOrAdd(peer, _ => new ConcurrentDictionary<string, TaskCompletionSource<bool>>())
                .AddOrUpdate(method, waitEvent, (_, __) => waitEvent);

            return waitEvent;
        }

        public void CloseNotifyOperations(ServerCallContext context)
        {
            RemoveWaitEvents(context.Peer);
        }

        /// <summary>
        /// Releases the notification calls of every peer (the host stops).
        /// </summary>
        public void CloseNotifyOperations()
        {
            // Each key is handled once; removing entries while enumerating a ConcurrentDictionary
            // does not throw.
            foreach (var peer in _registeredWaitEvents.Keys)
                RemoveWaitEvents(peer);
        }

        private void Sessions_OnRemove(object sender, string peer)
        {
            RemoveWaitEvents(peer);
        }

        private void RemoveWaitEvents(string peer)
        {
            // Removing first means only one caller completes a given peer's events.
            if (!_registeredWaitEvents.TryRemove(peer, out var methodEvents))
                return;

            foreach (var waitEvent in methodEvents.Values)
            {
                try
                {
                    waitEvent.SetResult(true);
                }
                catch { }
            }
        }

        #region IDisposable

        public void Dispose()
        {
            // Disposing the holder also disposes the SessionCache it was given, stopping its
            // expiry timer.
            _sessions.Dispose();
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
