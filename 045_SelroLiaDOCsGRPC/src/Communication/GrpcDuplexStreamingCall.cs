/*
 * Pairs a request writer and a response reader into one duplex streaming call. The static Create
 * builds the writer first and hands that same writer to the reader, so the reader is linked to the
 * object that lazily creates and holds the underlying gRPC call. The constructor is private, so
 * Create is the only way to obtain an instance.
 */
using System;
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
    public sealed class GrpcDuplexStreamingCall<TRequest, TResponse> : DuplexStreamingCall<TRequest, TResponse>
    {
        private GrpcDuplexStreamingCall(RequestWriter<TRequest> request, ResponseReader<TResponse> response): base(request, response)
        {
        }

        public static GrpcDuplexStreamingCall<TRequest, TResponse> Create(ClientCallContext context, GrpcClientEnvelope envelope, Func<AsyncDuplexStreamingCall<ParametersWrapper<TRequest>, ParametersWrapper<TResponse>>> createCall)
        {
            var requestSender = new GrpcDuplexStreamingRequestWrapperWriter<TRequest, TResponse>(context, envelope, createCall);
            var responseSender = new GrpcDuplexStreamingResponseWrapperReader<TRequest, TResponse>(context, envelope, requestSender);
            return new GrpcDuplexStreamingCall<TRequest, TResponse>(requestSender, responseSender);
        }
    }
}
