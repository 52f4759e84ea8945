/*
 * Client-streaming call whose response is the value the WcfRequestWriter stored on completion.
 * GetResponseAsync sends nothing itself and throws until Complete or CompleteAsync has succeeded.
 */
using System;
using System.Threading.Tasks;

using SelroLia.DOCs.RPC.Client;

namespace SelroLia.DOCs.WCF.Communication
{
	public sealed class WcfStreamingCall<TRequest, TResponse> : StreamingCall<TRequest, TResponse>
	{
		public WcfStreamingCall(WcfRequestWriter<TRequest, TResponse> request)
			: base(request)
		{ }

		public override ValueTask<TResponse> GetResponseAsync()
		{
			var request = (WcfRequestWriter<TRequest, TResponse>)Request;
			if (!request.IsCompleted)
			{
				throw new InvalidOperationException("Not completed");
			}

			return new ValueTask<TResponse>(request.ResponseData);
		}
	}
}
