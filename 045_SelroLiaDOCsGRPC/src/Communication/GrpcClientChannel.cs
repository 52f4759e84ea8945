/*
 * Adapts a GrpcClient<T> to the ClientChannel contract. Connection state, endpoint address,
 * liveness checks and open/close requests all pass through to the native client and the session
 * envelope it exposes. The constructor subscribes to the native client's state-change and restore
 * callbacks, so a Closed or Faulted transition inside the gRPC layer surfaces as the base class's
 * closed or faulted event. The channel owns the native client and disposes it with itself.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Grpc.Core;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.GRPC.Communication
{
    /// <summary>
    /// Channel служебного сервиса без работ в мастере
    /// </summary>
    public sealed class GrpcClientChannel<T> : ClientChannel where T : ClientBase<T>
    {
        #region Fields
        private readonly ServiceClient _client;
        private readonly GrpcClient<T>  _nativeClient;
        #endregion

        #region Constructors
        /// <summary>
        /// Both dependencies are required. Assigning the two callbacks here means any state the
        /// native client reports after construction is routed through OnStateChanging and
        /// RaiseRestore.
        /// </summary>
        public GrpcClientChannel(ServiceClient client, ServiceInfo info, GrpcClient<T> nativeClient) : base(info)
        {
            _client          = client ?? throw new ArgumentNullException("client");
            _nativeClient    = nativeClient ?? throw new ArgumentNullException("nativeClient");
            _nativeClient.OnStateChanging = OnStateChanging;
            _nativeClient.OnRestore = RaiseRestore;
        }
        #endregion

        #region Methods
        public sealed override string EndpointAddress => _nativeClient.EndpointAddress;

        public sealed override ServiceState State
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => _nativeClient.State;
        }

        public sealed override bool IsConnected
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => _nativeClient.IsConnected;
        }

        /// <inheritdoc />
        public override bool SupportRestore => true;

        /// <summary>
        /// Runs the same liveness call as IsAliveAsync, completed synchronously through the Execute
        /// extension.
        /// </summary>
        public sealed override bool IsAlive() => _nativeClient.S_IsAlive(_client).Execute();

        public sealed override ValueTask<bool> IsAliveAsync() => _nativeClient.S_IsAlive(_client);

        /// <summary>
        /// Opens only when the envelope reports NeedOpen (Unknown, Closing or Closed); in Opening,
        /// Opened or Faulted this does nothing.
        /// </summary>
        public sealed override void Open()
        {
            if (_nativeClient.S_GetEnvelope().NeedOpen)
                _nativeClient.S_OpenChannel(_client);
        }

        /// <summary>
        /// Returns an already completed default ValueTask when no open is needed, so callers avoid
        /// any asynchronous work.
        /// </summary>
        public sealed override ValueTask OpenAsync() => _nativeClient.S_GetEnvelope().NeedOpen ? _nativeClient.S_OpenChannelAsync(_client) : default(ValueTask);

        public sealed override void Close() => _nativeClient.S_CloseChannel();

        public sealed override ValueTask CloseAsync() => _nativeClient.S_CloseChannelAsync();
        #endregion

        /// <summary>
        /// Only Closed and Faulted are translated into events; Opening, Opened, Closing and Unknown
        /// pass silently.
        /// </summary>
        private void OnStateChanging(ServiceState state)
        {
            if (state == ServiceState.Closed)
            {
                RaiseClosed();
                return;
            }

            if (state == ServiceState.Faulted)
                RaiseFaulted();
        }

        /// <summary>
        /// Disposing the channel disposes the native client it was given.
        /// </summary>
        protected sealed override void OnDispose() => _nativeClient.Dispose();
    }
}
