/*
 * Links a request writer and a response reader into one duplex call. The writer's completion
 * result is an int part count, which is passed to the reader so it knows how many response parts
 * to wait for.
 */
using SelroLia.DOCs.RPC.Client;

namespace SelroLia.DOCs.WCF.Communication
{
	public sealed class WcfDuplexStreamingCall<TRequest, TResponse>
		: DuplexStreamingCall<TRequest, TResponse>
	{
		internal WcfDuplexStreamingCall(
			WcfRequestWriter<TRequest, int> request, WcfResponseReader<TResponse> response)
			: base(request, response) =>
			request.OnCompleted = OnCompletedRequest;

		private void OnCompletedRequest(int partCount) =>
			((WcfResponseReader<TResponse>)Response).Complete(partCount);
	}
}
