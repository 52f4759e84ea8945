/*
 * Overridable hooks for building a call handler: no logger by default, every exception allowed to
 * retry, and errors rethrown from OnError.
 */
using System;
using System.Runtime.ExceptionServices;

using JetBrains.Annotations;

namespace SelroLia.DOCs.RPC.Client
{
	[PublicAPI]
	public class CallHandlerProvider
	{
		public virtual CallHandlerLogger Logger => null;

		public virtual bool CanRetryOnError(Exception exception)
		{
			return true;
		}

		public virtual void OnError(Exception exception, ClientCallContext context)
		{
			// Capture followed by Throw rethrows the same exception with its original stack trace
			// kept, so by default the error propagates unchanged out of OnError.
			ExceptionDispatchInfo.Capture(exception).Throw();
		}
	}
}
