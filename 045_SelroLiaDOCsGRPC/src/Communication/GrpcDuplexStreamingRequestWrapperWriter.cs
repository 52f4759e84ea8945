/*
 * Request side of a duplex call whose requests and responses are both wrapped in
 * ParametersWrapper. It defers creating the gRPC call until the first write or completion, opening
 * the channel first, and stores it in Call, where the paired response reader can reach it. Each
 * request is wrapped before writing, and RpcException is converted through
 * GrpcUtils.TranslateFault.
 */
using System;
using System.Threading.Tasks;

using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Data;
using SelroLia.DOCs.RPC.Services;

using Grpc.Core;

namespace SelroLia.DOCs.GRPC.Communication
{
    /// <summary>
    /// Объект информации о серверном вызове сервиса с двунаправленной потоковой передачей данных
    /// </summary>
    /// <typeparam name="TRequest">Тип параметров запроса сервиса</typeparam>
    /// <typeparam name="TResponse">Тип ответа сервиса</typeparam>
    public sealed class GrpcDuplexStreamingRequestWrapperWriter<TRequest, TResponse> : RequestWriter<TRequest>
    {
        private readonly Func<AsyncDuplexStreamingCall<ParametersWrapper<TRequest>, ParametersWrapper<TResponse>>> _createCall;
        private readonly GrpcClientEnvelope _envelope;

        /// <summary>
        /// Объект вызова серверного метода
        /// </summary>
        public AsyncDuplexStreamingCall<ParametersWrapper<TRequest>, ParametersWrapper<TResponse>> Call { get; private set; }

        public GrpcDuplexStreamingRequestWrapperWriter(ClientCallContext context, GrpcClientEnvelope envelope, Func<AsyncDuplexStreamingCall<ParametersWrapper<TRequest>, ParametersWrapper<TResponse>>> createCall) : base(context)
        {
            _envelope = envelope;
            _createCall = createCall;
        }

        /// <inheritdoc />
        protected override async ValueTask WriteCoreAsync(TRequest data)
        {
            try
            {
                // First use creates the call; later writes reuse the same Call.
                if (Call == null)
                {
                    var notOpened = Context.Client.Channel.OpenAsync();
                    // The await is skipped when the open has already succeeded synchronously.
                    if (!notOpened.IsCompletedSuccessfully)
                        await notOpened.ConfigureAwait(false);

                    Call = _createCall();
                }

                // Items go out in the order WriteCoreAsync is awaited; the request stream accepts
                // one pending write at a time.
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
                // Completing before any write still creates the call, so the reader gets a call
                // with an empty request stream.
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
