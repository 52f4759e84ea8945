/*
 * Per-call retry policy: RequestHandler holds the attempt count and delay. GetSettings builds a
 * fresh RequestHandlerSettings for each call, but only when the context carries a handler, and
 * that object counts down retries and waits between them.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace SelroLia.DOCs.RPC.Client
{
	public sealed class RequestHandler
	{
		public RequestHandler(int maxAttemps = 3, int waitTime = 50)
		{
			// Values below the floors are raised, so maxAttemps 0 becomes 1 and waitTime 0 becomes
			// 5 ms.
			this.MaxAttemps = Math.Max(maxAttemps, 1);
			this.WaitTime = Math.Max(waitTime, 5);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal static RequestHandlerSettings GetSettings(RetryCallHandler callHandler, ClientCallContext context)
		{
			if (context.RequestHandler != null)
				return new RequestHandlerSettings(callHandler, context.RequestHandler);
			else
				return null;
		}

		public int MaxAttemps  { get; }
		public int WaitTime { get; }
	}

	internal sealed class RequestHandlerSettings
	{
		public RequestHandlerSettings(RetryCallHandler callHandler, RequestHandler handler)
		{
			this._callHandler = callHandler;
			this._handler = handler;
			this._attemps = handler.MaxAttemps;
		}

		public bool CanRetry
		{
			get => this._attemps > 0;
		}

		public bool Handle(Exception exception)
		{
			// A non-retryable exception returns false without using up an attempt.
			if (!this._callHandler.Provider.CanRetryOnError(exception))
				return false;
			// With MaxAttemps 3 the counter goes 2, 1, 0 and returns true three times; the fourth
			// retryable failure takes it to -1 and returns false.
			this._attemps--;
			if (this._attemps < 0)
				return false;
			Thread.Sleep(this._handler.WaitTime);
			return true;
		}

		public async ValueTask<bool> HandleAsync(Exception exception)
		{
			if (!this._callHandler.Provider.CanRetryOnError(exception))
				return false;
			this._attemps--;
			if (this._attemps < 0)
				return false;
			// This is the non-blocking counterpart of Handle's Thread.Sleep, with the same
			// counting rules.
			await Task.Delay(this._handler.WaitTime).ConfigureAwait(false);
			return true;
		}

		private readonly RetryCallHandler _callHandler;
		private readonly RequestHandler _handler;
		private int _attemps;
	}
}
