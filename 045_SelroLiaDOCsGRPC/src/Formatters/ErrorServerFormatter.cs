using Grpc.Core;
using System;
using SelroLia.DOCs.GRPC.Communication;
using SelroLia.DOCs.GRPC.InstanceHolder;
using SelroLia.DOCs.RPC.Server;

namespace SelroLia.DOCs.GRPC.Formatters
{
    /// <summary>
    /// Формаер для обработки <see cref="GrpcChannelService{TService}"/>
    /// на стороне сервера ошибки.
    /// </summary>
    /// <typeparam name="T">Тип сервиса.</typeparam>
    internal sealed class ErrorServerFormatter<T> : ServerFormatter<T>
    {
        /// <summary>
        /// Возвращает формаер для обработки <see cref="GrpcChannelService{TService}"/>
        /// на стороне сервера ошибки.
        /// </summary>
        /// <param name="exception">Исключение.</param>
        public ErrorServerFormatter(Exception exception)
        {
            // The exception is kept so that every later build or bind attempt reports the original
            // cause.
            Exception = exception;
        }

        /// <summary>
        /// Возвращает исключение.
        /// </summary>
        public Exception Exception { get; }

        /// <inheritdoc/>
        public override ServerServiceDefinition CreateServerDefinition(
            SessionCache sessions, ServerBuildSettings settings, IChannelsHolder channelsHolder)
        {
            // This formatter can never produce a definition. Any attempt to serve it fails with
            // the stored exception as the inner exception.
            throw new InvalidOperationException("GrpcServiceManager", Exception);
        }

        /// <inheritdoc/>
        public override void Bind(
            SessionCache sessions, ServerBuildSettings settings,
            ServiceBinderBase binder, IChannelsHolder channelsHolder)
        {
            // Binding fails the same way as CreateServerDefinition, so a service that failed to
            // build is never exposed through either path.
            throw new InvalidOperationException("GrpcServiceManager", Exception);
        }
    }
}
