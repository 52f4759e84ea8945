/*
 * Base for a two-way streaming call that pairs a request writer with a response reader, both
 * required non-null. The call's context is the one held by the request writer.
 */
using System;

using JetBrains.Annotations;

namespace SelroLia.DOCs.RPC.Client
{
	[PublicAPI]
	public abstract class DuplexStreamingCall<TRequest, TResponse> : IDisposable
	{
		protected DuplexStreamingCall(RequestWriter<TRequest> request, ResponseReader<TResponse> response)
		{
			Request = request ?? throw new ArgumentNullException(nameof(request));
			Response = response ?? throw new ArgumentNullException(nameof(response));
		}

		public ClientCallContext Context => Request.Context;
		public RequestWriter<TRequest> Request { get; }
		public ResponseReader<TResponse> Response { get; }

		public void Dispose()
		{
			// Only the response reader is disposed here; the request writer is left as it is.
			Response.Dispose();
			GC.SuppressFinalize(this);
		}
	}
}
