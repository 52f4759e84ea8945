/*
 * Writes requests into a duplex gRPC call that already exists when the writer is constructed, so
 * it neither opens the channel nor creates the call. Requests are wrapped in ParametersWrapper
 * while responses use the plain response type. RpcException from writing or completing is rethrown
 * as the fault produced by GrpcUtils.TranslateFault.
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
    /// Объект информации о серверном вызове services с клиентской потоковой передачей запросов
    /// </summary>
    /// <typeparam name="TRequest">Тип параметров запроса сервиса</typeparam>
    /// <typeparam name="TResponse">Тип ответа сервиса</typeparam>
    public sealed class GrpcDuplexStreamingRequestWriter<TRequest, TResponse> : RequestWriter<TRequest>
    {
        private readonly AsyncDuplexStreamingCall<ParametersWrapper<TRequest>, TResponse> _call;

        private readonly GrpcClientEnvelope _envelope;

        /// <summary>
        /// The call must be started by the caller; this writer only uses its request stream.
        /// </summary>
        public GrpcDuplexStreamingRequestWriter(ClientCallContext context, GrpcClientEnvelope envelope, AsyncDuplexStreamingCall<ParametersWrapper<TRequest>, TResponse> call) : base(context)
        {
            _envelope = envelope;
            _call = call;
        }

        /// <inheritdoc />
        protected override async ValueTask WriteCoreAsync(TRequest data)
        {
            try
            {
                await _call.RequestStream.WriteAsync(new ParametersWrapper<TRequest>(data)).ConfigureAwait(false);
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
                // Signals end of requests; the call's responses can still be read afterwards.
                await _call.RequestStream.CompleteAsync().ConfigureAwait(false);
            }
            catch (RpcException ex)
            {
                throw GrpcUtils.TranslateFault(Context, ex, false);
            }
        }
    }
}
