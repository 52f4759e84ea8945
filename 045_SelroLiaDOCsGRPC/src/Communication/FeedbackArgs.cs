/*
 * Lets a client answer requests the server pushes over a gRPC duplex stream. Each TRequest read
 * from the response stream goes to a callback, and the TResponse it returns is written back on the
 * request stream, so the stream's type arguments are the reverse of the class's.
 */
using Grpc.Core;
using System;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.RPC.Data;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.GRPC.Communication
{
    internal sealed class FeedbackArgs<TRequest, TResponse> : NotifyBaseArgs<AsyncDuplexStreamingCall<ParametersWrapper<TResponse>, ParametersWrapper<TRequest>>>
    {
        /// <summary>
        /// Callback that turns each incoming request into the reply sent back to the server.
        /// </summary>
        private readonly Func<TRequest, ValueTask<TResponse>> _raiseAction;

        public FeedbackArgs(string name, ServiceClient client, GrpcClientEnvelope envelope, Func<TRequest, ValueTask<TResponse>> raiseAction, Func<(AsyncDuplexStreamingCall<ParametersWrapper<TResponse>, ParametersWrapper<TRequest>>, CancellationToken)> createCall) 
            : base(name, client, envelope, createCall)
        {
            _raiseAction = raiseAction;
        }

        protected override Task<bool> MoveNext(AsyncDuplexStreamingCall<ParametersWrapper<TResponse>, ParametersWrapper<TRequest>> call, CancellationToken cancellationToken)
            => call.ResponseStream.MoveNext(cancellationToken);

        protected override async ValueTask RaiseAction(AsyncDuplexStreamingCall<ParametersWrapper<TResponse>, ParametersWrapper<TRequest>> call)
        {
            // Reads Current, so this assumes MoveNext has just returned true. The write waits
            // until the callback's ValueTask completes.
            var response = await _raiseAction.Invoke(call.ResponseStream.Current.Item1).ConfigureAwait(false);
            await call.RequestStream.WriteAsync(new ParametersWrapper<TResponse>(response)).ConfigureAwait(false);
        }

        protected override Task<Metadata> ReadResponseHeaders(AsyncDuplexStreamingCall<ParametersWrapper<TResponse>, ParametersWrapper<TRequest>> call)
            => call.ResponseHeadersAsync;

        protected override async Task<Metadata> ReadMetadata(AsyncDuplexStreamingCall<ParametersWrapper<TResponse>, ParametersWrapper<TRequest>> call)
        {
            await call.ResponseHeadersAsync.ConfigureAwait(false);
            return call.GetTrailers();
        }
    }
}
