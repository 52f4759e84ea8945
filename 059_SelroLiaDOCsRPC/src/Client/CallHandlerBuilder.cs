/*
 * Chooses the call handler for a provider: the shared default when there is none, a logging
 * handler when the provider supplies a logger, otherwise a retry handler.
 */
using JetBrains.Annotations;

namespace SelroLia.DOCs.RPC.Client
{
	[PublicAPI]
	public static class CallHandlerBuilder
	{
		public static CallHandler Build(CallHandlerProvider provider = null)
		{
			if (provider == null)
			{
				return CallHandler.Default;
			}

			if (provider.Logger != null)
			{
				return new LoggingCallHandler(provider);
			}

			return new RetryCallHandler(provider);
		}
	}
}
