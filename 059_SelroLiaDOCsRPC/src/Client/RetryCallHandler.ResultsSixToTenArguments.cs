/*
 * Wraps each six- to ten-argument client call in a retry loop on top of the CallHandler base
 * implementation. Every override looks up retry settings once with RequestHandler.GetSettings and
 * then calls the matching base overload. A successful result returns at once. Any exception is
 * offered to the settings, and a true answer starts another attempt with the same arguments and
 * context. When there are no settings, or they decline, the exception goes to Provider.OnError; if
 * that call returns, the method yields default(TResult), or null for the Message variants.
 * Synchronous overloads ask settings.Handle, and asynchronous ones await settings.HandleAsync.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;

using SelroLia.DOCs.RPC;
using SelroLia.DOCs.RPC.Services;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Client;

namespace SelroLia.DOCs.RPC.Client
{
	#region RetryCallHandler

	public partial class RetryCallHandler : CallHandler
	{
		#region Handle

		/* Handle */

		public override TResult Handle<T1, T2, T3, T4, T5, T6, TResult>(Func<T1, T2, T3, T4, T5, T6, TResult> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, ClientCallContext context)
		{
			// Settings are looked up once per call, before the first attempt, so every retry of
			// this call consults the same reference. The loop itself keeps no attempt count, so
			// any limit has to come from the settings answering false.
			var settings = RequestHandler.GetSettings(this, context);

			while (true)
			{
				try
				{
					// A successful attempt leaves the method straight from inside the try, so the
					// code after the loop runs only on the give-up path.
					return base.Handle<T1, T2, T3, T4, T5, T6, TResult>(request, param1, param2, param3, param4, param5, param6, context);
				}
				catch (Exception e)
				{
					// The && short-circuits, so null settings mean no retry and settings.Handle is
					// never called. If Handle itself throws, that exception leaves the method from
					// inside the catch and Provider.OnError is not called.
					if (settings != null && settings.Handle(e))
						continue;

					Provider.OnError(e, context);
				}

				break;
			}

			// Reached only when OnError returns instead of throwing. default(TResult) is 0 for an
			// int result and null for a reference type, so a failed call and a genuine default
			// result look the same to the caller.
			return default(TResult);
		}

		/* Handle */

		public override TResult Handle<T1, T2, T3, T4, T5, T6, TResult>(Func<T1, T2, T3, T4, T5, T6, ClientCallContext, TResult> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, ClientCallContext context)
		{
			var settings = RequestHandler.GetSettings(this, context);

			while (true)
			{
				try
				{
					// This overload's delegate also takes a ClientCallContext, and the same
					// context instance is passed to the base on every attempt.
					return base.Handle<T1, T2, T3, T4, T5, T6, TResult>(request, param1, param2, param3, param4, param5, param6, context);
				}
				catch (Exception e)
				{
					// Example: if Handle answers true for the first two exceptions and false for
					// the third, the base call runs three times and only the third exception
					// reaches OnError.
					if (settings != null && settings.Handle(e))
						continue;

					Provider.OnError(e, context);
				}

				// Control reaches this break only after OnError returns, and it ends the otherwise
				// endless loop.
				break;
			}

			return default(TResult);
		}

		/* HandleAsync */

		public override async ValueTask<TResult> HandleAsync<T1, T2, T3, T4, T5, T6, TResult>(Func<T1, T2, T3, T4, T5, T6, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, ClientCallContext context)
		{
			var settings = RequestHandler.GetSettings(this, context);

			// In a do-while, continue jumps to the while(true) condition, which always holds, so
			// it starts another attempt just as continue does in the synchronous while loop.
			do
			{
				try
				{
					// Each attempt calls the base again and awaits the fresh ValueTask it returns,
					// because a ValueTask may be awaited only once and a failed one is never
					// awaited a second time. ConfigureAwait(false) lets the rest of the method,
					// including the retry decision, continue without returning to the caller's
					// synchronization context.
					return await base.HandleAsync<T1, T2, T3, T4, T5, T6, TResult>(request, param1, param2, param3, param4, param5, param6, context).ConfigureAwait(false);
				}
				catch (Exception e)
				{
					// Awaiting inside the catch block lets settings.HandleAsync finish its work
					// before the loop decides whether to run another attempt.
					if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
						continue;

					Provider.OnError(e, context);
				}

				break;
			}
			while (true);

			return default(TResult);
		}

		/* HandleAsync */

		public override async ValueTask<TResult> HandleAsync<T1, T2, T3, T4, T5, T6, TResult>(Func<T1, T2, T3, T4, T5, T6, ClientCallContext, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, ClientCallContext context)
		{
			// When GetSettings gives null, the method makes exactly one attempt and sends any
			// failure straight to OnError.
			var settings = RequestHandler.GetSettings(this, context);

			do
			{
				try
				{
					return await base.HandleAsync<T1, T2, T3, T4, T5, T6, TResult>(request, param1, param2, param3, param4, param5, param6, context).ConfigureAwait(false);
				}
				catch (Exception e)
				{
					// The catch takes every Exception type, so an OperationCanceledException from
					// a cancelled call is also offered to the settings and may be retried.
					if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
						continue;

					Provider.OnError(e, context);
				}

				break;
			}
			while (true);

			// Like the other result-returning overloads, this returns default(TResult) once
			// OnError has returned without throwing.
			return default(TResult);
		}

		/* HandleMessage */

		public override Message<TResult> HandleMessage<T1, T2, T3, T4, T5, T6, TResult>(Func<T1, T2, T3, T4, T5, T6, ClientCallContext, Message<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, ClientCallContext context)
		{
			var settings = RequestHandler.GetSettings(this, context);

			while (true)
			{
				try
				{
					// The base returns the whole Message<TResult> rather than just the value, and
					// that message is passed back unchanged.
					return base.HandleMessage<T1, T2, T3, T4, T5, T6, TResult>(request, param1, param2, param3, param4, param5, param6, context);
				}
				catch (Exception e)
				{
					if (settings != null && settings.Handle(e))
						continue;

					Provider.OnError(e, context);
				}

				break;
			}

			// On the give-up path the caller receives null instead of a message, so the result
			// needs a null check before use.
			return null;
		}

		/* HandleMessageAsync */

		public override async ValueTask<Message<TResult>> HandleMessageAsync<T1, T2, T3, T4, T5, T6, TResult>(Func<T1, T2, T3, T4, T5, T6, ClientCallContext, ValueTask<Message<TResult>>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, ClientCallContext context)
		{
			var settings = RequestHandler.GetSettings(this, context);

			do
			{
				try
				{
					// As in the other asynchronous overloads, the awaited message is returned
					// directly from the try, which leaves the loop on the first success.
					return await base.HandleMessageAsync<T1, T2, T3, T4, T5, T6, TResult>(request, param1, param2, param3, param4, param5, param6, context).ConfigureAwait(false);
				}
				catch (Exception e)
				{
					if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
						continue;

					// Exceptions from earlier attempts that the settings chose to retry are never
					// reported. Only the last one, which the settings declined or which met null
					// settings, is passed to OnError along with the context.
					Provider.OnError(e, context);
				}

				break;
			}
			while (true);

			// Null marks a call that failed and was reported to OnError without OnError throwing.
			return null;
		}

		/* Handle */

		public override TResult Handle<T1, T2, T3, T4, T5, T6, T7, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, TResult> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, ClientCallContext context)
		{
			// From here on each group of overloads adds one more argument, but the body stays the
			// same: look up settings once, call the base in a loop, retry on a true answer, and
			// report to OnError otherwise.
			var settings = RequestHandler.GetSettings(this, context);

			while (true)
			{
				try
				{
					// param1 to param7 are the same values on every attempt. If one is a mutable
					// object that the request changed before failing, the retry sees those
					// changes.
					return base.Handle<T1, T2, T3, T4, T5, T6, T7, TResult>(request, param1, param2, param3, param4, param5, param6, param7, context);
				}
				catch (Exception e)
				{
					if (settings != null && settings.Handle(e))
						continue;

					Provider.OnError(e, context);
				}

				break;
			}

			return default(TResult);
		}

		/* Handle */

		public override TResult Handle<T1, T2, T3, T4, T5, T6, T7, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, ClientCallContext, TResult> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, ClientCallContext context)
		{
			var settings = RequestHandler.GetSettings(this, context);

			while (true)
			{
				try
				{
					// Any exception escaping the base call, whether from the delegate or from the
					// base's own work, lands in this catch. The caught exception is left to
					// settings.Handle to judge.
					return base.Handle<T1, T2, T3, T4, T5, T6, T7, TResult>(request, param1, param2, param3, param4, param5, param6, param7, context);
				}
				catch (Exception e)
				{
					if (settings != null && settings.Handle(e))
						continue;

					Provider.OnError(e, context);
				}

				break;
			}

			return default(TResult);
		}

		/* HandleAsync */

		public override async ValueTask<TResult> HandleAsync<T1, T2, T3, T4, T5, T6, T7, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, ClientCallContext context)
		{
			// One lookup per call, not per attempt: every retry of this call uses the reference
			// obtained here.
			var settings = RequestHandler.GetSettings(this, context);

			do
			{
				try
				{
					return await base.HandleAsync<T1, T2, T3, T4, T5, T6, T7, TResult>(request, param1, param2, param3, param4, param5, param6, param7, context).ConfigureAwait(false);
				}
				catch (Exception e)
				{
					// A false answer from HandleAsync, or null settings, falls through to OnError.
					// A true answer loops back through the do-while condition.
					if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
						continue;

					Provider.OnError(e, context);
				}

				break;
			}
			while (true);

			return default(TResult);
		}

		/* HandleAsync */

		public override async ValueTask<TResult> HandleAsync<T1, T2, T3, T4, T5, T6, T7, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, ClientCallContext, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, ClientCallContext context)
		{
			var settings = RequestHandler.GetSettings(this, context);

			do
			{
				try
				{
					return await base.HandleAsync<T1, T2, T3, T4, T5, T6, T7, TResult>(request, param1, param2, param3, param4, param5, param6, param7, context).ConfigureAwait(false);
				}
				catch (Exception e)
				{
					// If HandleAsync throws or faults, its exception propagates from the catch
					// block, and neither another attempt nor OnError happens.
					if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
						continue;

					Provider.OnError(e, context);
				}

				break;
			}
			while (true);

			// Reached only after a declined failure has been reported.
			return default(TResult);
		}

		/* HandleMessage */

		public override Message<TResult> HandleMessage<T1, T2, T3, T4, T5, T6, T7, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, ClientCallContext, Message<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, ClientCallContext context)
		{
			var settings = RequestHandler.GetSettings(this, context);

			while (true)
			{
				try
				{
					// Only a thrown exception triggers a retry. Any message the base returns ends
					// the loop, whatever it contains.
					return base.HandleMessage<T1, T2, T3, T4, T5, T6, T7, TResult>(request, param1, param2, param3, param4, param5, param6, param7, context);
				}
				catch (Exception e)
				{
					if (settings != null && settings.Handle(e))
						continue;

					Provider.OnError(e, context);
				}

				break;
			}

			// The result is null here rather than default because the return type is a
			// Message<TResult>, not a bare TResult.
			return null;
		}

		/* HandleMessageAsync */

		public override async ValueTask<Message<TResult>> HandleMessageAsync<T1, T2, T3, T4, T5, T6, T7, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, ClientCallContext, ValueTask<Message<TResult>>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, ClientCallContext context)
		{
			var settings = RequestHandler.GetSettings(this, context);

			do
			{
				try
				{
					// ConfigureAwait(false) also applies across retries, so a later attempt may
					// start on a thread other than the caller's.
					return await base.HandleMessageAsync<T1, T2, T3, T4, T5, T6, T7, TResult>(request, param1, param2, param3, param4, param5, param6, param7, context).ConfigureAwait(false);
				}
				catch (Exception e)
				{
					if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
						continue;

					Provider.OnError(e, context);
				}

				break;
			}
			while (true);

			return null;
		}

		/* Handle */

		public override TResult Handle<T1, T2, T3, T4, T5, T6, T7, T8, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, TResult> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, ClientCallContext context)
		{
			// The eight-argument group follows, and only the parameter list grows.
			var settings = RequestHandler.GetSettings(this, context);

			while (true)
			{
				try
				{
					return base.Handle<T1, T2, T3, T4, T5, T6, T7, T8, TResult>(request, param1, param2, param3, param4, param5, param6, param7, param8, context);
				}
				catch (Exception e)
				{
					// Example with null settings: the first exception skips Handle entirely and
					// goes to OnError. The method then returns default(TResult) after exactly one
					// base call.
					if (settings != null && settings.Handle(e))
						continue;

					Provider.OnError(e, context);
				}

				break;
			}

			return default(TResult);
		}

		/* Handle */

		public override TResult Handle<T1, T2, T3, T4, T5, T6, T7, T8, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, ClientCallContext, TResult> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, ClientCallContext context)
		{
			var settings = RequestHandler.GetSettings(this, context);

			while (true)
			{
				try
				{
					// This overload's delegate type also accepts a ClientCallContext, while the
					// previous overload's delegate takes only the eight arguments. The retry
					// handling is identical for both.
					return base.Handle<T1, T2, T3, T4, T5, T6, T7, T8, TResult>(request, param1, param2, param3, param4, param5, param6, param7, param8, context);
				}
				catch (Exception e)
				{
					if (settings != null && settings.Handle(e))
						continue;

					Provider.OnError(e, context);
				}

				break;
			}

			return default(TResult);
		}

		/* HandleAsync */

		public override async ValueTask<TResult> HandleAsync<T1, T2, T3, T4, T5, T6, T7, T8, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, ClientCallContext context)
		{
			var settings = RequestHandler.GetSettings(this, context);

			do
			{
				try
				{
					// The method is async, so an exception that OnError throws surfaces when the
					// caller awaits the returned ValueTask rather than at the moment of the call.
					return await base.HandleAsync<T1, T2, T3, T4, T5, T6, T7, T8, TResult>(request, param1, param2, param3, param4, param5, param6, param7, param8, context).ConfigureAwait(false);
				}
				catch (Exception e)
				{
					if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
						continue;

					Provider.OnError(e, context);
				}

				break;
			}
			while (true);

			return default(TResult);
		}

		/* HandleAsync */

		public override async ValueTask<TResult> HandleAsync<T1, T2, T3, T4, T5, T6, T7, T8, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, ClientCallContext, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, ClientCallContext context)
		{
			var settings = RequestHandler.GetSettings(this, context);

			do
			{
				try
				{
					return await base.HandleAsync<T1, T2, T3, T4, T5, T6, T7, T8, TResult>(request, param1, param2, param3, param4, param5, param6, param7, param8, context).ConfigureAwait(false);
				}
				catch (Exception e)
				{
					// The catch block is an await point too, and the continuation after
					// HandleAsync also uses ConfigureAwait(false).
					if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
						continue;

					Provider.OnError(e, context);
				}

				break;
			}
			while (true);

			return default(TResult);
		}

		/* HandleMessage */

		public override Message<TResult> HandleMessage<T1, T2, T3, T4, T5, T6, T7, T8, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, ClientCallContext, Message<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, ClientCallContext context)
		{
			var settings = RequestHandler.GetSettings(this, context);

			while (true)
			{
				try
				{
					// No attempt limit appears here. Settings that always answer true keep this
					// loop calling the base until one attempt succeeds.
					return base.HandleMessage<T1, T2, T3, T4, T5, T6, T7, T8, TResult>(request, param1, param2, param3, param4, param5, param6, param7, param8, context);
				}
				catch (Exception e)
				{
					if (settings != null && settings.Handle(e))
						continue;

					Provider.OnError(e, context);
				}

				break;
			}

			return null;
		}

		/* HandleMessageAsync */

		public override async ValueTask<Message<TResult>> HandleMessageAsync<T1, T2, T3, T4, T5, T6, T7, T8, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, ClientCallContext, ValueTask<Message<TResult>>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, ClientCallContext context)
		{
			var settings = RequestHandler.GetSettings(this, context);

			do
			{
				try
				{
					return await base.HandleMessageAsync<T1, T2, T3, T4, T5, T6, T7, T8, TResult>(request, param1, param2, param3, param4, param5, param6, param7, param8, context).ConfigureAwait(false);
				}
				catch (Exception e)
				{
					if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
						continue;

					// After OnError returns, the break leaves the do-while and the method
					// completes its ValueTask with null.
					Provider.OnError(e, context);
				}

				break;
			}
			while (true);

			return null;
		}

		/* Handle */

		public override TResult Handle<T1, T2, T3, T4, T5, T6, T7, T8, T9, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, TResult> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, ClientCallContext context)
		{
			// Nine-argument overloads, with the same retry pattern.
			var settings = RequestHandler.GetSettings(this, context);

			while (true)
			{
				try
				{
					return base.Handle<T1, T2, T3, T4, T5, T6, T7, T8, T9, TResult>(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, context);
				}
				catch (Exception e)
				{
					// The caught exception is the only input passed to the settings for the retry
					// decision; the arguments and context are not passed to it.
					if (settings != null && settings.Handle(e))
						continue;

					Provider.OnError(e, context);
				}

				break;
			}

			return default(TResult);
		}

		/* Handle */

		public override TResult Handle<T1, T2, T3, T4, T5, T6, T7, T8, T9, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, ClientCallContext, TResult> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, ClientCallContext context)
		{
			var settings = RequestHandler.GetSettings(this, context);

			while (true)
			{
				try
				{
					return base.Handle<T1, T2, T3, T4, T5, T6, T7, T8, T9, TResult>(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, context);
				}
				catch (Exception e)
				{
					if (settings != null && settings.Handle(e))
						continue;

					// OnError is the single reporting point in this method, and retried failures
					// are not reported anywhere in it.
					Provider.OnError(e, context);
				}

				break;
			}

			return default(TResult);
		}

		/* HandleAsync */

		public override async ValueTask<TResult> HandleAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, ClientCallContext context)
		{
			var settings = RequestHandler.GetSettings(this, context);

			do
			{
				try
				{
					// A synchronous throw from the base call, before it yields a ValueTask, is
					// caught here just like a faulted ValueTask, because both happen inside the
					// try.
					return await base.HandleAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, TResult>(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, context).ConfigureAwait(false);
				}
				catch (Exception e)
				{
					if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
						continue;

					Provider.OnError(e, context);
				}

				break;
			}
			while (true);

			return default(TResult);
		}

		/* HandleAsync */

		public override async ValueTask<TResult> HandleAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, ClientCallContext, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, ClientCallContext context)
		{
			var settings = RequestHandler.GetSettings(this, context);

			do
			{
				try
				{
					return await base.HandleAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, TResult>(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, context).ConfigureAwait(false);
				}
				catch (Exception e)
				{
					// Short-circuiting means HandleAsync is awaited only when settings exist, so
					// null settings never cost an extra await.
					if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
						continue;

					Provider.OnError(e, context);
				}

				break;
			}
			while (true);

			return default(TResult);
		}

		/* HandleMessage */

		public override Message<TResult> HandleMessage<T1, T2, T3, T4, T5, T6, T7, T8, T9, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, ClientCallContext, Message<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, ClientCallContext context)
		{
			var settings = RequestHandler.GetSettings(this, context);

			while (true)
			{
				try
				{
					// The Message overloads exist in this file only in the context-taking delegate
					// form, so each arity has one HandleMessage and one HandleMessageAsync.
					return base.HandleMessage<T1, T2, T3, T4, T5, T6, T7, T8, T9, TResult>(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, context);
				}
				catch (Exception e)
				{
					if (settings != null && settings.Handle(e))
						continue;

					Provider.OnError(e, context);
				}

				break;
			}

			return null;
		}

		/* HandleMessageAsync */

		public override async ValueTask<Message<TResult>> HandleMessageAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, ClientCallContext, ValueTask<Message<TResult>>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, ClientCallContext context)
		{
			var settings = RequestHandler.GetSettings(this, context);

			do
			{
				try
				{
					return await base.HandleMessageAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, TResult>(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, context).ConfigureAwait(false);
				}
				catch (Exception e)
				{
					if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
						continue;

					// Reporting happens after the await in the catch, so OnError may also run off
					// the caller's synchronization context.
					Provider.OnError(e, context);
				}

				break;
			}
			while (true);

			return null;
		}

		/* Handle */

		public override TResult Handle<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, TResult> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, ClientCallContext context)
		{
			// Ten arguments is the largest arity handled in this file, and only the synchronous
			// Handle pair is present for it here.
			var settings = RequestHandler.GetSettings(this, context);

			while (true)
			{
				try
				{
					return base.Handle<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, TResult>(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, context);
				}
				catch (Exception e)
				{
					// The same decision applies as above. A true answer retries with all ten
					// arguments unchanged, while a false answer or null settings lead to reporting
					// and giving up.
					if (settings != null && settings.Handle(e))
						continue;

					Provider.OnError(e, context);
				}

				break;
			}

			return default(TResult);
		}

		/* Handle */

		public override TResult Handle<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, ClientCallContext, TResult> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, ClientCallContext context)
		{
			var settings = RequestHandler.GetSettings(this, context);

			while (true)
			{
				try
				{
					// Each pass of the loop calls the base once with the full argument list and
					// the same context.
					return base.Handle<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, TResult>(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, context);
				}
				catch (Exception e)
				{
					if (settings != null && settings.Handle(e))
						continue;

					Provider.OnError(e, context);
				}

				break;
			}

			// End of the give-up path for the last overload: OnError has seen the final exception,
			// and the caller gets default(TResult).
			return default(TResult);
		}

		#endregion Handle
	}

	#endregion RetryCallHandler
}
