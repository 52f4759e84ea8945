/*
 * Replaces a formatter whose construction failed: every Create call throws
 * InvalidOperationException carrying the original exception as its inner exception.
 */
using System;

using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.GRPC.Formatters
{
	internal sealed class ErrorClientFormatter<T> : ClientFormatter<T> where T : ServiceClient
	{
		public ErrorClientFormatter(Exception exception) => Exception = exception;

		public Exception Exception { get; }

		public override T Create(ClientSettings settings)
		{
			throw new InvalidOperationException("GrpcServiceManager", Exception);
		}
	}
}
