using System;
using System.Threading.Tasks;

using JetBrains.Annotations;

namespace SelroLia.DOCs.RPC.Client
{
	/// <summary>
	/// Client-streaming call: the caller writes items through Request and, after completing the
	/// writer, reads the single response.
	/// </summary>
	[PublicAPI]
	public abstract class StreamingCall<TRequest, TResponse> : IDisposable
	{
		protected StreamingCall(RequestWriter<TRequest> request)
		{
			Request = request ?? throw new ArgumentNullException(nameof(request));
		}

		public ClientCallContext Context => Request.Context;
		public RequestWriter<TRequest> Request { get; }

		public abstract ValueTask<TResponse> GetResponseAsync();

		/// <summary>
		/// Blocking form of GetResponseAsync.
		/// </summary>
		public TResponse GetResponse()
		{
			var response = GetResponseAsync();
			return response.IsCompleted ? response.Result : response.AsTask().GetAwaiter().GetResult();
		}

		public virtual void Dispose()
		{
			GC.SuppressFinalize(this);
		}
	}
}
