/*
 * Client-side streams over gRPC server-streaming calls. One stream carries only bytes, and the
 * other also carries a typed value that arrives in the first server message. Each stream starts
 * its call through a factory the first time data is needed, pulls server messages one at a time
 * into the MessageStream buffer with ReadData, and answers reads with ReadCore. An RpcException
 * from a pull is turned into a fault by GrpcUtils.TranslateFault. On dispose, a fully read call is
 * handed to the envelope's Complete, and a partly read one is disposed.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Grpc.Core;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Data;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.GRPC.Communication
{
    /// <summary>
    /// Response stream of a response-message call without a typed value: the server-streaming
    /// call is started on the first read and its byte parts are read in order (the server-side
    /// counterpart of DuplexCallByteResponseStream).
    /// </summary>
    internal sealed class ServerCallByteResponseStream : MessageStream
    {
        /// <summary>
        /// Receives the call through Complete once the response has been read to its end.
        /// </summary>
        private readonly GrpcClientEnvelope _envelope;
        private readonly ClientCallContext _context;
        /// <summary>
        /// The factory runs at most once, on the first read. A stream disposed before any read
        /// starts no call and has nothing to dispose.
        /// </summary>
        private readonly Func<AsyncServerStreamingCall<ParametersWrapper<ArraySegment<byte>>>> _createCall;
        private AsyncServerStreamingCall<ParametersWrapper<ArraySegment<byte>>> _call;
        /// <summary>
        /// Set when the server has no more messages. Later reads stop pulling and only drain what
        /// is already buffered.
        /// </summary>
        private bool _responseStreamComplete;

        public ServerCallByteResponseStream(GrpcClientEnvelope envelope, ClientCallContext context,
            Func<AsyncServerStreamingCall<ParametersWrapper<ArraySegment<byte>>>> createCall)
            : base(context.CancellationToken)
        {
            _envelope = envelope;
            _context = context;
            _createCall = createCall ?? throw new ArgumentNullException(nameof(createCall));
        }

        public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            // Messages are pulled while the base reports that this read needs more data, so a
            // single read may consume several server messages.
            while (CanReadData(offset, count))
            {
                if (_responseStreamComplete)
                    break;

                try
                {
                    var call = _call ?? (_call = _createCall());
                    // Item1 of the wrapper holds this message's part of the bytes.
                    if (await call.ResponseStream.MoveNext(cancellationToken).ConfigureAwait(false))
                        ReadData(call.ResponseStream.Current.Item1, cancellationToken);
                    else
                        _responseStreamComplete = true;
                }
                catch (RpcException e)
                {
                    // Only RpcException is translated; other exceptions pass through unchanged.
                    throw GrpcUtils.TranslateFault(_context, e, false);
                }
            }

            // Returns whatever the buffer holds for this read, which can be fewer than count bytes
            // once the response has ended.
            return ReadCore(buffer, offset, count);
        }

        protected override void Dispose(bool disposing)
        {
            // The base stream is disposed first, and then the call is dealt with.
            base.Dispose(disposing);

            if (disposing && _call != null)
            {
                // A fully read response completes the call; a partly read one is cancelled.
                if (_responseStreamComplete)
                    _envelope.Complete(_call, false);
                else
                    _call.Dispose();
            }
        }
    }

    /// <summary>
    /// Response of a response-message call with a typed value: the value comes in the first
    /// server message together with the first bytes of the stream.
    /// </summary>
    internal sealed class ServerCallResponseMessage<TResponse> : Message<TResponse>
    {
        private readonly ServerCallResponseStream<TResponse> _stream;
        private bool _disposed;

        public ServerCallResponseMessage(GrpcClientEnvelope envelope, ClientCallContext context,
            Func<AsyncServerStreamingCall<GrpcMessage<TResponse>>> createCall)
        {
            _stream = new ServerCallResponseStream<TResponse>(envelope, context, createCall);
        }

        public override Stream Stream => _stream;

        /// <summary>
        /// A blocking wrapper over GetDataAsync, run through TaskSyncCall.
        /// </summary>
        public override TResponse GetData()
        {
            return TaskSyncCall.Execute<TResponse>(GetDataAsync);
        }

        public override ValueTask<TResponse> GetDataAsync()
        {
            return _stream.GetDataAsync();
        }

        /// <summary>
        /// The flag makes repeated Dispose calls dispose the stream only once.
        /// </summary>
        public override void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                _stream.Dispose();
            }
        }
    }

    /// <summary>
    /// The stream behind ServerCallResponseMessage. It works like the byte stream, but each message
    /// is a GrpcMessage whose Data is the typed value.
    /// </summary>
    internal sealed class ServerCallResponseStream<TResponse> : MessageStream
    {
        private readonly GrpcClientEnvelope _envelope;
        private readonly ClientCallContext _context;
        private readonly Func<AsyncServerStreamingCall<GrpcMessage<TResponse>>> _createCall;
        private AsyncServerStreamingCall<GrpcMessage<TResponse>> _call;
        private TResponse _data;
        private bool _dataLoadComplete;
        private bool _responseStreamComplete;

        public ServerCallResponseStream(GrpcClientEnvelope envelope, ClientCallContext context,
            Func<AsyncServerStreamingCall<GrpcMessage<TResponse>>> createCall)
            : base(context.CancellationToken)
        {
            _envelope = envelope;
            _context = context;
            _createCall = createCall ?? throw new ArgumentNullException(nameof(createCall));
        }

        /// <summary>
        /// Both GetDataAsync and ReadAsync go through this property, so whichever runs first starts
        /// the call, and both share that single call.
        /// </summary>
        private AsyncServerStreamingCall<GrpcMessage<TResponse>> Call => _call ?? (_call = _createCall());

        /// <summary>
        /// The value is read from the first server message and cached.
        /// </summary>
        public async ValueTask<TResponse> GetDataAsync()
        {
            // Once loaded, the value is returned from the cache, even after the stream has been
            // read to its end.
            if (_dataLoadComplete)
                return _data;

            try
            {
                var responseStream = Call.ResponseStream;
                // Uses the token captured at construction, not a per-read token.
                if (await responseStream.MoveNext(CancellationToken).ConfigureAwait(false))
                {
                    _data = responseStream.Current.Data;
                    ReadData(responseStream.Current.Stream, CancellationToken);
                }
                else
                {
                    // With no server messages at all, the value stays default(TResponse), and
                    // later reads do not pull again.
                    _responseStreamComplete = true;
                }

                _dataLoadComplete = true;
                return _data;
            }
            catch (RpcException e)
            {
                throw GrpcUtils.TranslateFault(_context, e, false);
            }
        }

        public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            while (CanReadData(offset, count))
            {
                if (_responseStreamComplete)
                    break;

                try
                {
                    var responseStream = Call.ResponseStream;
                    if (await responseStream.MoveNext(cancellationToken).ConfigureAwait(false))
                    {
                        ReadData(responseStream.Current.Stream, cancellationToken);
                        // Reading before GetDataAsync takes the value from the first message so it
                        // is not lost.
                        if (!_dataLoadComplete)
                        {
                            // Only the first message's value is kept. Values in later messages are
                            // ignored.
                            _data = responseStream.Current.Data;
                            _dataLoadComplete = true;
                        }
                    }
                    else
                    {
                        // If the stream ends before any message arrived, GetDataAsync later
                        // returns default(TResponse) without pulling.
                        _dataLoadComplete = true;
                        _responseStreamComplete = true;
                    }
                }
                catch (RpcException e)
                {
                    throw GrpcUtils.TranslateFault(_context, e, false);
                }
            }

            return ReadCore(buffer, offset, count);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // As in the byte stream, only a call that was actually started is either completed or
            // disposed.
            if (disposing && _call != null)
            {
                if (_responseStreamComplete)
                    _envelope.Complete(_call, false);
                else
                    _call.Dispose();
            }
        }
    }
}
