/*
 * Wraps client calls made through the base CallHandler in a retry loop, for delegates that take
 * five to nine arguments and return void, Task, ValueTask, Stream or ValueTask<Stream>. Each
 * override reads the RequestHandlerSettings for this handler and call context once, then invokes
 * the matching base overload. On success it leaves the loop or returns the base result. When the
 * base call throws, the settings decide what happens next: true from Handle or HandleAsync runs
 * the base call again with the same arguments, while false, or no settings at all, passes the
 * exception to Provider.OnError and ends the call without rethrowing. Stream overloads return null
 * in that last case.
 */
using System;
using System.IO;
using System.Threading.Tasks;


namespace SelroLia.DOCs.RPC.Client
{
	public partial class RetryCallHandler : CallHandler
	{
		/// <summary>
		/// Retries a five-argument ValueTask call whose delegate does not receive the context; the
		/// context still goes to the base handler and to the settings lookup.
		/// </summary>
		public override async ValueTask HandleAsync<T1, T2, T3, T4, T5>(Func<T1, T2, T3, T4, T5, ValueTask> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, ClientCallContext context)
		{
			// The settings are fetched once, before the first attempt, so every retry of this call
			// is judged by the same settings object even if a later lookup would return another.
			RequestHandlerSettings requestHandlerSettings = RequestHandler.GetSettings(this, context);
			// The loop has no counter of its own; it repeats for as long as the settings answer
			// true, so any limit on attempts or delay between them has to come from the settings.
			while (true)
			{
				try
				{
					// ConfigureAwait(false) lets the code after the await, including the catch
					// block and a retry, run without returning to the caller's synchronization
					// context.
					await base.HandleAsync(request, param1, param2, param3, param4, param5, context).ConfigureAwait(false);
					break;
				}
				catch (Exception ex)
				{
					Exception exception = ex;
					// A null settings object short-circuits the check, so the exception goes
					// straight to OnError with no retry. If HandleAsync itself throws, that
					// exception leaves this method uncaught.
					if (requestHandlerSettings != null && await requestHandlerSettings.HandleAsync(exception).ConfigureAwait(false))
						continue;
					// After OnError the exception is swallowed: the returned ValueTask completes
					// normally, so callers cannot tell a failure from success by awaiting it.
					Provider.OnError(exception, context);
					break;
				}
			}
		}

		/// <summary>
		/// Same retry flow as the overload above, except the delegate also receives the context,
		/// which the base handler is given to forward.
		/// </summary>
		public override async ValueTask HandleAsync<T1, T2, T3, T4, T5>(Func<T1, T2, T3, T4, T5, ClientCallContext, ValueTask> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, ClientCallContext context)
		{
			RequestHandlerSettings requestHandlerSettings = RequestHandler.GetSettings(this, context);
			while (true)
			{
				try
				{
					await base.HandleAsync(request, param1, param2, param3, param4, param5, context).ConfigureAwait(false);
					break;
				}
				catch (Exception ex)
				{
					Exception exception = ex;
					if (requestHandlerSettings != null && await requestHandlerSettings.HandleAsync(exception).ConfigureAwait(false))
						continue;
					Provider.OnError(exception, context);
					break;
				}
			}
		}

		/// <summary>
		/// Synchronous stream variant: it consults settings.Handle rather than HandleAsync, so no
		/// await happens between a failure and the retry decision.
		/// </summary>
		public override Stream HandleStream<T1, T2, T3, T4, T5>(Func<T1, T2, T3, T4, T5, ClientCallContext, Stream> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, ClientCallContext context)
		{
			RequestHandlerSettings settings = RequestHandler.GetSettings(this, context);
			while (true)
			{
				try
				{
					// The stream is returned from inside the try, so only exceptions raised while
					// obtaining it are retried; errors raised later while the caller reads the
					// stream are outside this loop.
					return base.HandleStream(request, param1, param2, param3, param4, param5, context);
				}
				catch (Exception ex)
				{
					Exception e = ex;
					// True restarts the loop and asks the base handler for a new stream using the
					// same five arguments.
					if (settings != null && settings.Handle(e))
						continue;
					Provider.OnError(e, context);
					break;
				}
			}
			// Reached only through the break after OnError, so a null result means the call failed
			// and the settings did not ask for another attempt.
			return null;
		}

		/// <summary>
		/// Asynchronous stream variant: the awaited base result is returned directly, and a failed
		/// attempt is judged by settings.HandleAsync.
		/// </summary>
		public override async ValueTask<Stream> HandleStreamAsync<T1, T2, T3, T4, T5>(Func<T1, T2, T3, T4, T5, ClientCallContext, ValueTask<Stream>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, ClientCallContext context)
		{
			RequestHandlerSettings settings = RequestHandler.GetSettings(this, context);
			while (true)
			{
				try
				{
					// Awaiting inside the try is what brings a faulted ValueTask<Stream> into the
					// catch block; returning the ValueTask without awaiting would let the failure
					// bypass the retry logic.
					return await base.HandleStreamAsync(request, param1, param2, param3, param4, param5, context).ConfigureAwait(false);
				}
				catch (Exception ex)
				{
					Exception e = ex;
					if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
						continue;
					Provider.OnError(e, context);
					break;
				}
			}
			// Null here means the last failure was reported to OnError and not retried; callers
			// need to check for it before using the stream.
			return null;
		}

		/// <summary>
		/// Six-argument synchronous call without the context parameter; each attempt runs to
		/// completion on the calling thread before the next one starts.
		/// </summary>
		public override void Handle<T1, T2, T3, T4, T5, T6>(Action<T1, T2, T3, T4, T5, T6> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, ClientCallContext context)
		{
			RequestHandlerSettings settings = RequestHandler.GetSettings(this, context);
			while (true)
			{
				try
				{
					// A normal return from the base handler counts as success and the following
					// break ends the loop; only a thrown exception leads to a retry.
					base.Handle(request, param1, param2, param3, param4, param5, param6, context);
					break;
				}
				catch (Exception ex)
				{
					Exception e = ex;
					// Arguments are passed again unchanged, so an argument object that the
					// delegate changed during a failed attempt reaches the retry in its changed
					// state.
					if (settings != null && settings.Handle(e))
						continue;
					Provider.OnError(e, context);
					break;
				}
			}
		}

		/// <summary>
		/// Identical to the previous overload apart from the delegate also taking the
		/// ClientCallContext as its last parameter.
		/// </summary>
		public override void Handle<T1, T2, T3, T4, T5, T6>(Action<T1, T2, T3, T4, T5, T6, ClientCallContext> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, ClientCallContext context)
		{
			RequestHandlerSettings settings = RequestHandler.GetSettings(this, context);
			while (true)
			{
				try
				{
					base.Handle(request, param1, param2, param3, param4, param5, param6, context);
					break;
				}
				catch (Exception ex)
				{
					Exception e = ex;
					if (settings != null && settings.Handle(e))
						continue;
					Provider.OnError(e, context);
					break;
				}
			}
		}

		/// <summary>
		/// Task-returning six-argument call; it is the Task counterpart of the ValueTask overload
		/// below and follows the same retry and error steps.
		/// </summary>
		public override async Task HandleAsync<T1, T2, T3, T4, T5, T6>(Func<T1, T2, T3, T4, T5, T6, Task> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, ClientCallContext context)
		{
			RequestHandlerSettings settings = RequestHandler.GetSettings(this, context);
			while (true)
			{
				try
				{
					await base.HandleAsync(request, param1, param2, param3, param4, param5, param6, context).ConfigureAwait(false);
					break;
				}
				catch (Exception ex)
				{
					Exception e = ex;
					// The retry decision is awaited, so settings can wait asynchronously before
					// answering true and the next attempt only starts once that wait completes.
					if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
						continue;
					Provider.OnError(e, context);
					break;
				}
			}
		}

		/// <summary>
		/// Six-argument ValueTask call whose delegate does not take the context; each retry calls
		/// the base handler again, which produces a fresh ValueTask, so no ValueTask is awaited
		/// twice.
		/// </summary>
		public override async ValueTask HandleAsync<T1, T2, T3, T4, T5, T6>(Func<T1, T2, T3, T4, T5, T6, ValueTask> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, ClientCallContext context)
		{
			RequestHandlerSettings settings = RequestHandler.GetSettings(this, context);
			while (true)
			{
				try
				{
					await base.HandleAsync(request, param1, param2, param3, param4, param5, param6, context).ConfigureAwait(false);
					break;
				}
				catch (Exception ex)
				{
					Exception e = ex;
					if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
						continue;
					Provider.OnError(e, context);
					break;
				}
			}
		}

		/// <summary>
		/// Six-argument ValueTask call where the delegate receives the context alongside its six
		/// arguments.
		/// </summary>
		public override async ValueTask HandleAsync<T1, T2, T3, T4, T5, T6>(Func<T1, T2, T3, T4, T5, T6, ClientCallContext, ValueTask> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, ClientCallContext context)
		{
			RequestHandlerSettings settings = RequestHandler.GetSettings(this, context);
			while (true)
			{
				try
				{
					await base.HandleAsync(request, param1, param2, param3, param4, param5, param6, context).ConfigureAwait(false);
					break;
				}
				catch (Exception ex)
				{
					Exception e = ex;
					if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
						continue;
					Provider.OnError(e, context);
					break;
				}
			}
		}

		/// <summary>
		/// Six-argument synchronous stream call; failures are judged with the synchronous
		/// settings.Handle.
		/// </summary>
		public override Stream HandleStream<T1, T2, T3, T4, T5, T6>(Func<T1, T2, T3, T4, T5, T6, ClientCallContext, Stream> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, ClientCallContext context)
		{
			RequestHandlerSettings settings = RequestHandler.GetSettings(this, context);
			while (true)
			{
				try
				{
					return base.HandleStream(request, param1, param2, param3, param4, param5, param6, context);
				}
				catch (Exception ex)
				{
					Exception e = ex;
					// With settings present, one answer decides each failure: true loops back,
					// false falls through to OnError.
					if (settings != null && settings.Handle(e))
						continue;
					Provider.OnError(e, context);
					break;
				}
			}
			// Null result after an error reported to OnError; a successful attempt always leaves
			// through the return inside the try.
			return null;
		}

		/// <summary>
		/// Six-argument asynchronous stream call, returning the stream from the first attempt that
		/// completes without throwing.
		/// </summary>
		public override async ValueTask<Stream> HandleStreamAsync<T1, T2, T3, T4, T5, T6>(Func<T1, T2, T3, T4, T5, T6, ClientCallContext, ValueTask<Stream>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, ClientCallContext context)
		{
			RequestHandlerSettings settings = RequestHandler.GetSettings(this, context);
			while (true)
			{
				try
				{
					return await base.HandleStreamAsync(request, param1, param2, param3, param4, param5, param6, context).ConfigureAwait(false);
				}
				catch (Exception ex)
				{
					Exception e = ex;
					if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
						continue;
					Provider.OnError(e, context);
					break;
				}
			}
			return null;
		}

		/// <summary>
		/// Seven-argument synchronous call without the context parameter.
		/// </summary>
		public override void Handle<T1, T2, T3, T4, T5, T6, T7>(Action<T1, T2, T3, T4, T5, T6, T7> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, ClientCallContext context)
		{
			RequestHandlerSettings settings = RequestHandler.GetSettings(this, context);
			while (true)
			{
				try
				{
					base.Handle(request, param1, param2, param3, param4, param5, param6, param7, context);
					break;
				}
				catch (Exception ex)
				{
					Exception e = ex;
					if (settings != null && settings.Handle(e))
						continue;
					// Provider.OnError receives both the exception and the context, so the error
					// handler can tell which call failed.
					Provider.OnError(e, context);
					break;
				}
			}
		}

		/// <summary>
		/// Seven-argument synchronous call whose delegate also receives the context.
		/// </summary>
		public override void Handle<T1, T2, T3, T4, T5, T6, T7>(Action<T1, T2, T3, T4, T5, T6, T7, ClientCallContext> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, ClientCallContext context)
		{
			RequestHandlerSettings settings = RequestHandler.GetSettings(this, context);
			while (true)
			{
				try
				{
					base.Handle(request, param1, param2, param3, param4, param5, param6, param7, context);
					break;
				}
				catch (Exception ex)
				{
					Exception e = ex;
					if (settings != null && settings.Handle(e))
						continue;
					Provider.OnError(e, context);
					break;
				}
			}
		}

		/// <summary>
		/// Seven-argument Task call; success completes the returned Task and a failure not retried
		/// completes it normally after OnError.
		/// </summary>
		public override async Task HandleAsync<T1, T2, T3, T4, T5, T6, T7>(Func<T1, T2, T3, T4, T5, T6, T7, Task> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, ClientCallContext context)
		{
			RequestHandlerSettings settings = RequestHandler.GetSettings(this, context);
			while (true)
			{
				try
				{
					await base.HandleAsync(request, param1, param2, param3, param4, param5, param6, param7, context).ConfigureAwait(false);
					break;
				}
				catch (Exception ex)
				{
					Exception e = ex;
					if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
						continue;
					Provider.OnError(e, context);
					break;
				}
			}
		}

		/// <summary>
		/// Seven-argument ValueTask call without the context parameter.
		/// </summary>
		public override async ValueTask HandleAsync<T1, T2, T3, T4, T5, T6, T7>(Func<T1, T2, T3, T4, T5, T6, T7, ValueTask> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, ClientCallContext context)
		{
			RequestHandlerSettings settings = RequestHandler.GetSettings(this, context);
			while (true)
			{
				try
				{
					await base.HandleAsync(request, param1, param2, param3, param4, param5, param6, param7, context).ConfigureAwait(false);
					break;
				}
				catch (Exception ex)
				{
					Exception e = ex;
					if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
						continue;
					Provider.OnError(e, context);
					break;
				}
			}
		}

		/// <summary>
		/// Seven-argument ValueTask call with the context handed to the delegate by the base
		/// handler.
		/// </summary>
		public override async ValueTask HandleAsync<T1, T2, T3, T4, T5, T6, T7>(Func<T1, T2, T3, T4, T5, T6, T7, ClientCallContext, ValueTask> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, ClientCallContext context)
		{
			RequestHandlerSettings settings = RequestHandler.GetSettings(this, context);
			while (true)
			{
				try
				{
					await base.HandleAsync(request, param1, param2, param3, param4, param5, param6, param7, context).ConfigureAwait(false);
					break;
				}
				catch (Exception ex)
				{
					Exception e = ex;
					if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
						continue;
					Provider.OnError(e, context);
					break;
				}
			}
		}

		/// <summary>
		/// Seven-argument synchronous stream call; the whole loop, retries included, blocks the
		/// caller until a stream is returned or the error is reported.
		/// </summary>
		public override Stream HandleStream<T1, T2, T3, T4, T5, T6, T7>(Func<T1, T2, T3, T4, T5, T6, T7, ClientCallContext, Stream> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, ClientCallContext context)
		{
			RequestHandlerSettings settings = RequestHandler.GetSettings(this, context);
			while (true)
			{
				try
				{
					return base.HandleStream(request, param1, param2, param3, param4, param5, param6, param7, context);
				}
				catch (Exception ex)
				{
					Exception e = ex;
					if (settings != null && settings.Handle(e))
						continue;
					Provider.OnError(e, context);
					break;
				}
			}
			// Null only when the settings declined to retry or were missing.
			return null;
		}

		/// <summary>
		/// Seven-argument asynchronous stream call; the decision on each failure is awaited through
		/// settings.HandleAsync.
		/// </summary>
		public override async ValueTask<Stream> HandleStreamAsync<T1, T2, T3, T4, T5, T6, T7>(Func<T1, T2, T3, T4, T5, T6, T7, ClientCallContext, ValueTask<Stream>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, ClientCallContext context)
		{
			RequestHandlerSettings settings = RequestHandler.GetSettings(this, context);
			while (true)
			{
				try
				{
					return await base.HandleStreamAsync(request, param1, param2, param3, param4, param5, param6, param7, context).ConfigureAwait(false);
				}
				catch (Exception ex)
				{
					Exception e = ex;
					if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
						continue;
					Provider.OnError(e, context);
					break;
				}
			}
			return null;
		}

		/// <summary>
		/// Eight-argument synchronous call without the context parameter, following the same
		/// attempt, decide and report steps.
		/// </summary>
		public override void Handle<T1, T2, T3, T4, T5, T6, T7, T8>(Action<T1, T2, T3, T4, T5, T6, T7, T8> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, ClientCallContext context)
		{
			RequestHandlerSettings settings = RequestHandler.GetSettings(this, context);
			while (true)
			{
				try
				{
					base.Handle(request, param1, param2, param3, param4, param5, param6, param7, param8, context);
					break;
				}
				catch (Exception ex)
				{
					Exception e = ex;
					if (settings != null && settings.Handle(e))
						continue;
					Provider.OnError(e, context);
					break;
				}
			}
		}

		/// <summary>
		/// Eight-argument synchronous call whose delegate takes the context as its ninth parameter.
		/// </summary>
		public override void Handle<T1, T2, T3, T4, T5, T6, T7, T8>(Action<T1, T2, T3, T4, T5, T6, T7, T8, ClientCallContext> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, ClientCallContext context)
		{
			RequestHandlerSettings settings = RequestHandler.GetSettings(this, context);
			while (true)
			{
				try
				{
					base.Handle(request, param1, param2, param3, param4, param5, param6, param7, param8, context);
					break;
				}
				catch (Exception ex)
				{
					Exception e = ex;
					if (settings != null && settings.Handle(e))
						continue;
					Provider.OnError(e, context);
					break;
				}
			}
		}

		/// <summary>
		/// Eight-argument Task call; exceptions from the awaited base Task are caught here and may
		/// trigger another attempt.
		/// </summary>
		public override async Task HandleAsync<T1, T2, T3, T4, T5, T6, T7, T8>(Func<T1, T2, T3, T4, T5, T6, T7, T8, Task> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, ClientCallContext context)
		{
			RequestHandlerSettings settings = RequestHandler.GetSettings(this, context);
			while (true)
			{
				try
				{
					await base.HandleAsync(request, param1, param2, param3, param4, param5, param6, param7, param8, context).ConfigureAwait(false);
					break;
				}
				catch (Exception ex)
				{
					Exception e = ex;
					if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
						continue;
					Provider.OnError(e, context);
					break;
				}
			}
		}

		/// <summary>
		/// Eight-argument ValueTask call without the context parameter.
		/// </summary>
		public override async ValueTask HandleAsync<T1, T2, T3, T4, T5, T6, T7, T8>(Func<T1, T2, T3, T4, T5, T6, T7, T8, ValueTask> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, ClientCallContext context)
		{
			RequestHandlerSettings settings = RequestHandler.GetSettings(this, context);
			while (true)
			{
				try
				{
					await base.HandleAsync(request, param1, param2, param3, param4, param5, param6, param7, param8, context).ConfigureAwait(false);
					break;
				}
				catch (Exception ex)
				{
					Exception e = ex;
					if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
						continue;
					Provider.OnError(e, context);
					break;
				}
			}
		}

		/// <summary>
		/// Eight-argument ValueTask call with the context passed through to the delegate.
		/// </summary>
		public override async ValueTask HandleAsync<T1, T2, T3, T4, T5, T6, T7, T8>(Func<T1, T2, T3, T4, T5, T6, T7, T8, ClientCallContext, ValueTask> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, ClientCallContext context)
		{
			RequestHandlerSettings settings = RequestHandler.GetSettings(this, context);
			while (true)
			{
				try
				{
					await base.HandleAsync(request, param1, param2, param3, param4, param5, param6, param7, param8, context).ConfigureAwait(false);
					break;
				}
				catch (Exception ex)
				{
					Exception e = ex;
					if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
						continue;
					Provider.OnError(e, context);
					break;
				}
			}
		}

		/// <summary>
		/// Eight-argument synchronous stream call; only failures while creating the stream are
		/// retried.
		/// </summary>
		public override Stream HandleStream<T1, T2, T3, T4, T5, T6, T7, T8>(Func<T1, T2, T3, T4, T5, T6, T7, T8, ClientCallContext, Stream> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, ClientCallContext context)
		{
			RequestHandlerSettings settings = RequestHandler.GetSettings(this, context);
			while (true)
			{
				try
				{
					return base.HandleStream(request, param1, param2, param3, param4, param5, param6, param7, param8, context);
				}
				catch (Exception ex)
				{
					Exception e = ex;
					if (settings != null && settings.Handle(e))
						continue;
					Provider.OnError(e, context);
					break;
				}
			}
			return null;
		}

		/// <summary>
		/// Eight-argument asynchronous stream call.
		/// </summary>
		public override async ValueTask<Stream> HandleStreamAsync<T1, T2, T3, T4, T5, T6, T7, T8>(Func<T1, T2, T3, T4, T5, T6, T7, T8, ClientCallContext, ValueTask<Stream>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, ClientCallContext context)
		{
			RequestHandlerSettings settings = RequestHandler.GetSettings(this, context);
			while (true)
			{
				try
				{
					return await base.HandleStreamAsync(request, param1, param2, param3, param4, param5, param6, param7, param8, context).ConfigureAwait(false);
				}
				catch (Exception ex)
				{
					Exception e = ex;
					if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
						continue;
					Provider.OnError(e, context);
					break;
				}
			}
			// A null stream tells the caller that the final failure went to OnError instead of
			// being rethrown.
			return null;
		}

		/// <summary>
		/// Nine-argument synchronous call without the context parameter; no stream overloads take
		/// nine arguments.
		/// </summary>
		public override void Handle<T1, T2, T3, T4, T5, T6, T7, T8, T9>(Action<T1, T2, T3, T4, T5, T6, T7, T8, T9> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, ClientCallContext context)
		{
			RequestHandlerSettings settings = RequestHandler.GetSettings(this, context);
			while (true)
			{
				try
				{
					base.Handle(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, context);
					break;
				}
				catch (Exception ex)
				{
					Exception e = ex;
					if (settings != null && settings.Handle(e))
						continue;
					Provider.OnError(e, context);
					break;
				}
			}
		}

		/// <summary>
		/// Nine-argument synchronous call whose delegate takes the context as its tenth parameter.
		/// </summary>
		public override void Handle<T1, T2, T3, T4, T5, T6, T7, T8, T9>(Action<T1, T2, T3, T4, T5, T6, T7, T8, T9, ClientCallContext> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, ClientCallContext context)
		{
			RequestHandlerSettings settings = RequestHandler.GetSettings(this, context);
			while (true)
			{
				try
				{
					base.Handle(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, context);
					break;
				}
				catch (Exception ex)
				{
					Exception e = ex;
					if (settings != null && settings.Handle(e))
						continue;
					Provider.OnError(e, context);
					break;
				}
			}
		}

		/// <summary>
		/// Nine-argument Task call using the awaited retry decision.
		/// </summary>
		public override async Task HandleAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, Task> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, ClientCallContext context)
		{
			RequestHandlerSettings settings = RequestHandler.GetSettings(this, context);
			while (true)
			{
				try
				{
					await base.HandleAsync(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, context).ConfigureAwait(false);
					break;
				}
				catch (Exception ex)
				{
					Exception e = ex;
					if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
						continue;
					Provider.OnError(e, context);
					break;
				}
			}
		}

		/// <summary>
		/// Nine-argument ValueTask call without the context parameter.
		/// </summary>
		public override async ValueTask HandleAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, ValueTask> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, ClientCallContext context)
		{
			RequestHandlerSettings settings = RequestHandler.GetSettings(this, context);
			while (true)
			{
				try
				{
					await base.HandleAsync(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, context).ConfigureAwait(false);
					break;
				}
				catch (Exception ex)
				{
					Exception e = ex;
					if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
						continue;
					Provider.OnError(e, context);
					break;
				}
			}
		}

		/// <summary>
		/// Nine-argument ValueTask call with the context forwarded to the delegate, following the
		/// same retry and error steps as the overloads above.
		/// </summary>
		public override async ValueTask HandleAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, ClientCallContext, ValueTask> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, ClientCallContext context)
		{
			RequestHandlerSettings settings = RequestHandler.GetSettings(this, context);
			while (true)
			{
				try
				{
					await base.HandleAsync(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, context).ConfigureAwait(false);
					break;
				}
				catch (Exception ex)
				{
					Exception e = ex;
					if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
						continue;
					Provider.OnError(e, context);
					break;
				}
			}
		}
	}
}
