/*
 * Streams request items from the client to a service call that returns a single response. The gRPC
 * call is not created up front: the first WriteCoreAsync or CompleteAsync makes sure the channel
 * is open, then builds the call through the supplied factory and keeps it in Call. Each item is
 * wrapped in ParametersWrapper before being written. gRPC errors are rethrown as the fault
 * produced by GrpcUtils.TranslateFault.
 */
using System;
using System.Threading.Tasks;

using Grpc.Core;

using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Data;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.GRPC.Communication
{
    /// <summary>
    /// Объект информации о серверном вызове services c клиентской потоковой передачей запросов
    /// </summary>
    /// <typeparam name="TRequest">Тип параметров запроса сервиса</typeparam>
    /// <typeparam name="TResponse">Тип ответа сервиса</typeparam>
    public sealed class GrpcClientStreamingRequestWriter<TRequest, TResponse> : RequestWriter<TRequest>
    {
        private readonly GrpcClientEnvelope _envelope;
        private readonly Func<AsyncClientStreamingCall<ParametersWrapper<TRequest>, TResponse>> _createCall;

        public GrpcClientStreamingRequestWriter(ClientCallContext context, GrpcClientEnvelope envelope, Func<AsyncClientStreamingCall<ParametersWrapper<TRequest>, TResponse>> createCall): base(context)
        {
            _envelope = envelope;
            _createCall = createCall;
        }

        /// <summary>
        /// Объект вызова серверного метода
        /// </summary>
        public AsyncClientStreamingCall<ParametersWrapper<TRequest>, TResponse> Call { get; private set; }

        /// <inheritdoc />
        protected override async ValueTask WriteCoreAsync(TRequest data)
        {
            try
            {
                // Lazy creation: the call exists only once something is written or the stream is
                // completed.
                if (Call == null)
                {
                    var notOpened = Context.Client.Channel.OpenAsync();
                    // Awaits only when the open did not already complete successfully; a faulted
                    // or pending open is awaited so its exception propagates.
                    if (!notOpened.IsCompletedSuccessfully)
                        await notOpened.ConfigureAwait(false);

                    // The factory runs after the channel is open, so the call carries the session
                    // headers set up by that open.
                    Call = _createCall();
                }

                await Call.RequestStream.WriteAsync(new ParametersWrapper<TRequest>(data)).ConfigureAwait(false);
            }
            catch (RpcException ex)
            {
                throw GrpcUtils.TranslateFault(Context, ex, false);
            }
        }

        /// <inheritdoc />
        public override async ValueTask CompleteAsync()
        {
            try
            {
                // Completing with no prior writes still creates the call, so the server receives a
                // call with an empty request stream.
                if (Call == null)
                {
                    var notOpened = Context.Client.Channel.OpenAsync();
                    if (!notOpened.IsCompletedSuccessfully)
                        await notOpened.ConfigureAwait(false);

                    Call = _createCall();
                }

                await Call.RequestStream.CompleteAsync().ConfigureAwait(false);
            }
            catch (RpcException ex)
            {
                throw GrpcUtils.TranslateFault(Context, ex, false);
            }
        }
    }
}
