/*
 * Turns a server-side exception into the RpcException sent to a gRPC client. Exceptions the code
 * does not recognise are mapped through the channel's OnError, and the result is packed into error
 * trailers by CreateError.
 */
using System;

using Grpc.Core;

using SelroLia.DOCs.RPC.Errors;
using SelroLia.DOCs.RPC.Exceptions;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.GRPC.Communication
{
    public static partial class GrpcUtils
    {
		public static RpcException BuildFault<TChannel>(TChannel channel, GrpcServerCallContext context, Exception exception)
			where TChannel : ServiceServer
		{
			if (exception is RpcException rpcException)
			{
				channel.LogError(exception);
				return rpcException;
			}

			var supported = exception as ServiceDetailException ?? channel.OnError(exception, context.OperationName);
			if (supported != null)
			{
				channel.LogError(exception);
			}

			if (supported?.ServiceErrorLegacy != null)
			{
				return CreateError(supported.ServiceErrorLegacy);
			}
			// An exception that nothing maps is not logged, and it reaches the client as a bare
			// error carrying only the operation name.
			return CreateError(supported?.ServiceError ?? new ServiceError(context.OperationName));
		}
	}
}
