/*
 * Tracks the client side of a gRPC session: a channel state plus the session id and key bytes that
 * are sent on outgoing calls and checked against the trailers of finished calls. The GetContext
 * methods build CallOptions that carry the stored key, and the Complete methods read trailers
 * through FillResponse, which adopts the first session it sees and faults the envelope when a
 * later one is missing or different. State and session changes are made under _sync. Restore and
 * Fault replace the notify cancellation source, so notify calls started earlier are cancelled.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using Grpc.Core;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Services;
using Metadata = Grpc.Core.Metadata;

namespace SelroLia.DOCs.GRPC.Communication
{
    public sealed class GrpcClientEnvelope : IDisposable
    {
        /// <summary>
        /// Guards the state, the session fields and the swap of the notify source.
        /// </summary>
        private readonly object _sync = new object();
        private CancellationTokenSource _notifyCTS = new CancellationTokenSource();

        public object ConnectSync { get; } = new object();

        private ServiceState _state;
        /// <summary>
        ///     Sid-ключ сессии
        /// </summary>
        private byte[] _sessionBytes;

        public string SessionId
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get;
            private set;
        }

        /// <summary>
        /// The setter raises OnStateChanging only when the value really changes; Opening, Opened,
        /// Restore and Close write _state directly and raise nothing.
        /// </summary>
        public ServiceState State
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => _state;
            private set
            {
                if (_state == value)
                    return;
                _state = value;
                OnStateChanging?.Invoke(value);
            }
        }

        /// <summary>
        /// Opening, Opened and Faulted all read as false, so only an unknown, closing or closed
        /// channel asks to be opened.
        /// </summary>
        public bool NeedOpen
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => _state == ServiceState.Unknown || _state == ServiceState.Closing || _state == ServiceState.Closed;
        }
        #region Callbacks

        /// <summary>
        /// Уведомление о смене состояния канала связи с сервисом
        /// </summary>
        internal Action<ServiceState> OnStateChanging { get; set; }

        /// <summary>
        /// Уведомление о необходимости открытия канала из другого потока
        /// </summary>
        internal Action OnRestore { get; set; }
        #endregion
        /// <summary>
        /// Reads the current source each time; a token taken before a cancel-and-swap stays
        /// cancelled, while later reads get the new source's token.
        /// </summary>
        internal CancellationToken NotifyCancellationToken => _notifyCTS.Token;

        #region Methods
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void Opening()
        {
            lock (_sync)
                _state = ServiceState.Opening;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void Opened()
        {
            lock (_sync)
                _state = ServiceState.Opened;
        }

        /// <summary>
        /// Returns at once if the channel already needs opening, so only an opening, opened or
        /// faulted envelope is reset. The reset runs under the lock, and OnRestore is invoked after
        /// the lock is released.
        /// </summary>
        internal void Restore()
        {
            if (NeedOpen)
                return;

            lock (_sync)
            {
                _state = ServiceState.Closed;

                SessionId = null;
                _sessionBytes = null;

                CancelNotifyOperations();
            }

            OnRestore();
        }

        /// <summary>
        /// Unlike Closing, the session is kept; only the state is set, with notification, and
        /// running notify calls are cancelled.
        /// </summary>
        internal void Fault()
        {
            lock (_sync)
            {
                State = ServiceState.Faulted;
                CancelNotifyOperations();
            }
        }

        /// <summary>
        /// Clearing the session makes the next FillResponse adopt whatever session the server
        /// returns.
        /// </summary>
        internal void Closing()
        {
            lock (_sync)
            {
                State = ServiceState.Closing;

                SessionId = null;
                _sessionBytes = null;
            }
        }

        /// <summary>
        /// Sets the field without the lock and without OnStateChanging.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void Close() => _state = ServiceState.Closed;


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void CancelNotifyOperations()
        {
            // The old source cancels the running notify calls and is disposed; the new source
            // serves later notify contexts.
            _notifyCTS.Cancel();
            _notifyCTS.Dispose();
            _notifyCTS = new CancellationTokenSource();
        }


        /// <summary>
        /// Заполнение сессии и обработки ошибочных кодов
        /// </summary>
        private void FillResponse(Metadata responseHeaders, bool mayBeErrors = false, bool setOpenedState = true)
        {
            // Receives the current id and key along with the headers and returns an id and key
            // pair; a null id means no session was found.
            var (sessionId, sessionKey) = SessionManager.GetSession(responseHeaders, SessionId, _sessionBytes);

            // When errors are expected, a missing session is ignored; otherwise the envelope is
            // faulted, the session is cleared and the call fails.
            if (sessionId == null)
            {
                if (mayBeErrors)
                    return;

                lock (_sync)
                {
                    State = ServiceState.Faulted;

                    SessionId = null;
                    _sessionBytes = null;
                }
                throw new InvalidOperationException("Session not transferred");
            }

            // First session after opening or a reset: store it, and mark the state Opened unless
            // setOpenedState is false.
            if (SessionId == null)
            {
                lock (_sync)
                {
                    SessionId = sessionId;
                    _sessionBytes = sessionKey;

                    if (setOpenedState)
                        State = ServiceState.Opened;
                }
                return;
            }

            // With a session already held, the returned key must match the stored bytes byte for
            // byte; on a match the returned id is not stored.
            if (!StreamHelper.EqualBytesLongUnrolled(sessionKey, _sessionBytes))
            {
                lock (_sync)
                {
                    State = ServiceState.Faulted;

                    SessionId = null;
                    _sessionBytes = null;
                }
                throw new InvalidOperationException("Session corrupted");
            }
        }

        /// <summary>
        /// Replaces both session fields together under the lock and leaves the state unchanged.
        /// </summary>
        internal void SetSession(string sessionId, byte[] sessionBytes)
        {
            lock (_sync)
            {
                SessionId = sessionId;
                _sessionBytes = sessionBytes;
            }
        }

        public override string ToString() => $"{State} Id:{SessionId}";
        #endregion

        /// <summary>
        /// Disposes only the current notify source, since earlier ones were disposed when they were
        /// swapped.
        /// </summary>
        public void Dispose()
        {
            _notifyCTS?.Dispose();
            GC.SuppressFinalize(this);
        }


        #region GetContext

        /// <summary>
        /// Each system call gets a deadline one minute after its options are built.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static DateTime? GetSystemTimeout() => DateTime.UtcNow.AddMinutes(1);

        internal CallOptions GetSystemContext()
        {
            var metadata = new Metadata();
            SessionManager.AppendSession(metadata, _sessionBytes);

            return new CallOptions
            (
                headers: metadata,
                deadline: GetSystemTimeout()
            );
        }

        /// <summary>
        /// Same options as the instance overload, but built from a key the caller passes in, so no
        /// envelope is needed.
        /// </summary>
        internal static CallOptions GetSystemContext(byte[] sessionKey)
        {
            var metadata = new Metadata();
            SessionManager.AppendSession(metadata, sessionKey);

            return new CallOptions
            (
                headers: metadata,
                deadline: GetSystemTimeout()
            );
        }

        /// <summary>
        /// Has no deadline, so the call ends only when the server ends it or the given token is
        /// cancelled.
        /// </summary>
        internal CallOptions GetNotifyContext(CancellationToken cancellationToken)
        {
            var metadata = new Metadata();
            SessionManager.AppendSession(metadata, _sessionBytes);

            return new CallOptions
            (
                headers: metadata,
                cancellationToken: cancellationToken
            );
        }


        internal CallOptions GetContext(ClientCallContext context)
        {
            Metadata headers = new Metadata();
            SessionManager.AppendSession(headers, _sessionBytes);

            TimeSpan timeout = context.GetTimeout();

            // A zero or negative timeout means no deadline. For example, a 30-second timeout gives
            // a deadline of UtcNow plus 30 seconds.
            var deadline = timeout.Ticks <= 0
                ? (DateTime?) null
                : DateTime.UtcNow.Add(timeout);

            return new CallOptions
            (
                headers: headers,
                deadline: deadline,
                cancellationToken: context.CancellationToken
            );
        }

        #endregion

        #region Complete

        /// <summary>
        /// Unary calls always have their trailers checked, and a missing session throws. With
        /// setOpenedState false, a first session is stored but the state is left as it is.
        /// </summary>
        internal void Complete<TResponse>(AsyncUnaryCall<TResponse> call, bool setOpenedState = true)
        {
            FillResponse(responseHeaders: call.GetTrailers(), setOpenedState: setOpenedState);
            call.Dispose();
        }

        internal void Complete<TRequest, TResponse>(AsyncClientStreamingCall<TRequest, TResponse> call, bool mayBeErrors = false)
        {
            // Trailers are checked only if the response headers arrived. A call that failed or was
            // cancelled before its headers came is disposed without a session check.
            if (call.ResponseHeadersAsync.Status == TaskStatus.RanToCompletion)
                FillResponse(responseHeaders: call.GetTrailers(), mayBeErrors: mayBeErrors);

            call.Dispose();
        }

        /// <summary>
        /// Does not dispose the call and has no mayBeErrors option, so a missing session always
        /// throws.
        /// </summary>
        internal void FillResponse<TRequest, TResponse>(AsyncClientStreamingCall<TRequest, TResponse> call) => FillResponse(responseHeaders: call.GetTrailers());


        internal void Complete<TResponse>(AsyncServerStreamingCall<TResponse> call, bool mayBeErrors = false)
        {
            // Same rule as the client-streaming overload: no headers means no session check.
            if (call.ResponseHeadersAsync.Status == TaskStatus.RanToCompletion)
                FillResponse(responseHeaders: call.GetTrailers(), mayBeErrors: mayBeErrors);

            call.Dispose();
        }

        internal void Complete<TRequest, TResponse>(AsyncDuplexStreamingCall<TRequest, TResponse> call, bool mayBeErrors = false)
        {
            // Same rule for duplex calls: trailers are read only after headers arrived.
            if (call.ResponseHeadersAsync.Status == TaskStatus.RanToCompletion)
                FillResponse(responseHeaders: call.GetTrailers(), mayBeErrors: mayBeErrors);

            call.Dispose();
        }

        #endregion
    }
}
