/*
 * Wraps each outgoing client call for the RPC layer. Each helper builds the per-call payload,
 * which is either an OperationData or a message object keyed by a fresh Guid, and hands it to a
 * caller-supplied delegate that performs the channel call. Any exception is rethrown as whatever
 * WcfUtils.TranslateFault returns for it. Around the delegate, most helpers swap the shared
 * channel's OperationTimeout for the per-call value and restore the saved value in finally. When
 * the call's token can be canceled, they register Cancel with the context and the request id, and
 * Cancel forwards that id to the client's S_CancelRequest. Server-stream and duplex-stream helpers
 * also place a WcfResponseReader on the WcfClientCallback under the same id, so callback traffic
 * reaches the right reader; the one-way helpers skip the timeout swap and the cancellation hook.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.WCF.Communication
{
	public static class WcfClientHandler
	{
		/// <summary>
		/// Fire-and-forget form with no arguments. It only packs the context's timeout into a new
		/// OperationData and runs the delegate. Unlike ExecuteUnary, it leaves the channel's
		/// OperationTimeout untouched and registers no cancellation callback, so canceling the
		/// context's token has no effect on this call. When OperationTimeout is null, the payload
		/// is simply built with a null timeout.
		/// </summary>
		public static void ExecuteUnaryOneWay(Action<OperationData> call, ClientCallContext context)
		{
			// Each invocation gets its own OperationData, carrying the context's per-call timeout
			// rather than the channel's current setting.
			OperationData data = new OperationData(context.OperationTimeout);

			try
			{
				// The delegate does the actual sending; this helper adds nothing between building
				// the payload and invoking it.
				call(data);
			}
			catch (Exception excMain)
			{
				// Any exception from the delegate goes to TranslateFault together with the
				// context, and the exception it returns is what propagates. Callers therefore see
				// the translated exception rather than the raw channel or serialization error.
				throw WcfUtils.TranslateFault(context, excMain);
			}
		}

		/// <summary>
		/// Request-reply call with no arguments and no result. The sequence is: build
		/// OperationData, swap the channel timeout if the context supplies one, hook cancellation
		/// to the payload's RequestId, and run the delegate. In finally it unhooks cancellation and
		/// puts the old timeout back. Example: with the channel at 1 minute and a context timeout
		/// of 5 seconds, the channel runs the call at 5 seconds and is reset to 1 minute
		/// afterwards, even when the delegate throws.
		/// </summary>
		public static void ExecuteUnary(Action<OperationData> call, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			// Stays null unless this call changes the channel's timeout. The finally block treats
			// null as nothing to restore, so a context without a timeout leaves the channel's own
			// setting in place throughout.
			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				// The current value must be read before it is overwritten. With the two lines
				// swapped, the saved value would already be the override, and the restore in
				// finally would leave the per-call timeout on the channel permanently.
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				// The timeout lives on the channel that the client shares across calls, not on the
				// individual call. That is why it is changed here and reverted in finally instead
				// of being set once.
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			// Left as the default registration when the token cannot be canceled. Disposing a
			// default CancellationTokenRegistration does nothing, which is why the finally block
			// can dispose it unconditionally.
			CancellationTokenRegistration registration = default;

			// Tokens such as CancellationToken.None report CanBeCanceled as false, so those calls
			// skip both the tuple allocation and the registration.
			if (context.CancellationToken.CanBeCanceled)
			{
				// The tuple ties the callback to this context and this payload's RequestId; Cancel
				// unpacks it to tell the client which request to drop. If the token is already
				// canceled at this point, Register runs Cancel immediately on this thread, before
				// the delegate has been invoked.
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				call(data);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				// Detaches Cancel once the call is over, so canceling the token later no longer
				// sends S_CancelRequest for this id. If Cancel is running on another thread at
				// that moment, Dispose waits for it to finish before continuing.
				registration.Dispose();

				// Runs after a successful return and after the translated exception leaves the
				// catch block, so the saved timeout is put back on both paths.
				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Same flow as the void ExecuteUnary but returns what the delegate returns. The return
		/// inside try still passes through finally, so the timeout is restored and the registration
		/// disposed before the caller receives the value.
		/// </summary>
		public static TResponse ExecuteUnary<TResponse>(Func<OperationData, TResponse> call, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				// If the delegate returns a Task, TResponse becomes that Task. The task is then
				// returned without being awaited, and finally restores the timeout and drops the
				// cancel hook immediately; asynchronous delegates belong in ExecuteUnaryAsync.
				return call(data);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Asynchronous request-reply with no result. Everything before the await runs
		/// synchronously on the caller's thread. The finally block runs only when the awaited task
		/// completes, so the channel keeps the per-call timeout for as long as the task is pending.
		/// </summary>
		public static async ValueTask ExecuteUnaryAsync(Func<OperationData, Task> call, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				// With ConfigureAwait(false), the continuation does not resume on the caller's
				// synchronization context, and that continuation includes the timeout restore in
				// finally. A task that faults or is canceled rethrows at this await, which is what
				// routes asynchronous failures into the catch block.
				await call(data).ConfigureAwait(false);
			}
			catch (Exception excMain)
			{
				// Because the failure surfaces at the await, faults reported later by the task are
				// translated exactly like synchronous ones. The returned ValueTask then faults
				// with the translated exception.
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}

		}

		/// <summary>
		/// Async counterpart of ExecuteUnary with a result. It awaits the delegate's task and
		/// returns its value, and restores the timeout and disposes the hook once the task has
		/// finished, whether it produced a value, faulted or was canceled.
		/// </summary>
		public static async ValueTask<TResponse> ExecuteUnaryAsync<TResponse>(Func<OperationData, Task<TResponse>> call, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				// The await sits inside try, so finally waits for the remote call to complete
				// before touching the channel timeout or the cancellation registration.
				return await call(data).ConfigureAwait(false);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		// ========================================

		#region 1

		public static void ExecuteUnaryOneWay<T1>(Action<OperationData, T1> call, T1 item1, ClientCallContext context)
		{
			// One-argument form of the one-way helper. item1 is forwarded after the payload
			// exactly as given, with no timeout swap and no cancellation hook.
			OperationData data = new OperationData(context.OperationTimeout);

			try
			{
				// Nothing here checks item1, so a null reference argument reaches the delegate as
				// null, and any resulting failure is translated below.
				call(data, item1);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
		}

		/// <summary>
		/// ExecuteUnary with one argument, passed straight through as the delegate's second
		/// parameter. The timeout and cancellation handling repeats the argument-free form line for
		/// line, so a change to that handling has to be copied into every overload in this class.
		/// </summary>
		public static void ExecuteUnary<T1>(Action<OperationData, T1> call, T1 item1, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			// A zero TimeSpan is a value, not null, so it is applied to the channel like any
			// other. Only a missing value leaves the channel's timeout alone.
			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				// Register returns a handle that must be disposed to detach the callback. Keeping
				// it in registration is what lets the finally block undo the hook.
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				call(data, item1);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				// Disposal happens even when the call failed, so a canceled token cannot later
				// reach a request whose exception the caller is already handling.
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Returns the delegate's result for a one-argument call. The timeout swap brackets only
		/// the delegate invocation: by the time finally restores the channel, the result is already
		/// computed, so later use of it is not subject to the per-call timeout.
		/// </summary>
		public static TResponse ExecuteUnary<T1, TResponse>(Func<OperationData, T1, TResponse> call, T1 item1, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				// Nested use: if the delegate itself calls another helper on the same channel with
				// its own timeout, that inner call saves this override and restores it on exit,
				// and this call then restores the original. Example: channel 60 s, outer 10 s and
				// inner 2 s give the sequence 60, 10, 2, 10, 60.
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				return call(data, item1);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Async void-result call with one argument. The task returned by the delegate is awaited
		/// under the per-call timeout and cancellation hook, and both are undone only after that
		/// task settles.
		/// </summary>
		public static async ValueTask ExecuteUnaryAsync<T1>(Func<OperationData, T1, Task> call, T1 item1, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				// item1 is bound when the delegate is invoked, before the first await. The await
				// then waits on the task the delegate returned, with the override still on the
				// channel.
				await call(data, item1).ConfigureAwait(false);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}

		}

		/// <summary>
		/// Async call with one argument and a result. The value of the delegate's task becomes the
		/// value of the returned ValueTask, after timeout restore and hook disposal have run.
		/// </summary>
		public static async ValueTask<TResponse> ExecuteUnaryAsync<T1, TResponse>(Func<OperationData, T1, Task<TResponse>> call, T1 item1, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				return await call(data, item1).ConfigureAwait(false);
			}
			catch (Exception excMain)
			{
				// OperationCanceledException raised by a canceled task lands here too and passes
				// through TranslateFault like any other failure.
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}
		#endregion

		// ========================================

		#region 2

		public static void ExecuteUnaryOneWay<T1, T2>(Action<OperationData, T1, T2> call, T1 item1, T2 item2, ClientCallContext context)
		{
			// Two-argument one-way call: item1 and item2 follow the payload in order. No timeout
			// or cancellation handling applies.
			OperationData data = new OperationData(context.OperationTimeout);

			try
			{
				// Arguments arrive in declaration order, so the delegate's parameter order must
				// match item1, item2.
				call(data, item1, item2);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
		}

		/// <summary>
		/// Two-argument void call. OperationData is created before the timeout swap and takes its
		/// value from the context, never from the channel, even when the context supplies none.
		/// </summary>
		public static void ExecuteUnary<T1, T2>(Action<OperationData, T1, T2> call, T1 item1, T2 item2, ClientCallContext context)
		{
			// Holds the channel's pre-call timeout only while this call runs; it is a local, so
			// concurrent invocations each keep their own saved value.
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				// The state tuple is allocated only inside this branch, so calls with a
				// non-cancelable token create no callback state.
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				call(data, item1, item2);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				// In finally, the cancel hook is removed first and the timeout restored second.
				// Neither step depends on the other, and both run whether the call returned or
				// threw.
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Two-argument call with a result. Apart from the argument count, it is identical to
		/// ExecuteUnary with one argument and a result.
		/// </summary>
		public static TResponse ExecuteUnary<T1, T2, TResponse>(Func<OperationData, T1, T2, TResponse> call, T1 item1, T2 item2, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				// The value is read out before finally runs. A value-type TResponse is copied, and
				// a reference-type one is the same object the delegate produced.
				return call(data, item1, item2);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Async two-argument call with no result. The per-call timeout stays on the channel until
		/// the awaited task finishes.
		/// </summary>
		public static async ValueTask ExecuteUnaryAsync<T1, T2>(Func<OperationData, T1, T2, Task> call, T1 item1, T2 item2, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				await call(data, item1, item2).ConfigureAwait(false);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				// Runs on whatever thread completes the task, since the await above does not
				// capture the caller's context.
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}

		}

		/// <summary>
		/// Async two-argument call with a result. It returns the task's value after the timeout and
		/// the cancellation hook have been cleaned up.
		/// </summary>
		public static async ValueTask<TResponse> ExecuteUnaryAsync<T1, T2, TResponse>(Func<OperationData, T1, T2, Task<TResponse>> call, T1 item1, T2 item2, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				// If the task completes synchronously, the method finishes without yielding, and
				// finally runs before the ValueTask is handed back.
				return await call(data, item1, item2).ConfigureAwait(false);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		#endregion

		// ========================================

		#region 3

		public static void ExecuteUnaryOneWay<T1, T2, T3>(Action<OperationData, T1, T2, T3> call, T1 item1, T2 item2, T3 item3, ClientCallContext context)
		{
			// Three-argument one-way call. The context's token is ignored, and the channel timeout
			// is left as it is.
			OperationData data = new OperationData(context.OperationTimeout);

			try
			{
				call(data, item1, item2, item3);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
		}

		/// <summary>
		/// Three-argument void call. Only OperationTimeout having a value decides the swap; the
		/// channel's current value is never compared with it.
		/// </summary>
		public static void ExecuteUnary<T1, T2, T3>(Action<OperationData, T1, T2, T3> call, T1 item1, T2 item2, T3 item3, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			// An override equal to the channel's existing value still triggers a save and a
			// restore. The result is the same value, so the restore is harmless.
			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				call(data, item1, item2, item3);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Three-argument call with a result. The three items pass through unchanged after the
		/// payload, and the result is returned once the timeout is restored.
		/// </summary>
		public static TResponse ExecuteUnary<T1, T2, T3, TResponse>(Func<OperationData, T1, T2, T3, TResponse> call, T1 item1, T2 item2, T3 item3, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				// TranslateFault receives the context alongside the exception, so the translation
				// can draw on details of this call's client.
				return call(data, item1, item2, item3);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Async three-argument call with no result. The cancel hook stays live for the whole
		/// pending task, so canceling mid-flight sends S_CancelRequest for this payload's
		/// RequestId.
		/// </summary>
		public static async ValueTask ExecuteUnaryAsync<T1, T2, T3>(Func<OperationData, T1, T2, T3, Task> call, T1 item1, T2 item2, T3 item3, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				// Awaiting here keeps the try block open across the pending call, which is what
				// lets catch and finally cover asynchronous failures.
				await call(data, item1, item2, item3).ConfigureAwait(false);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}

		}

		/// <summary>
		/// Async three-argument call with a result. It follows the same ordering as the synchronous
		/// version, stretched across the await.
		/// </summary>
		public static async ValueTask<TResponse> ExecuteUnaryAsync<T1, T2, T3, TResponse>(Func<OperationData, T1, T2, T3, Task<TResponse>> call, T1 item1, T2 item2, T3 item3, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				return await call(data, item1, item2, item3).ConfigureAwait(false);
			}
			catch (Exception excMain)
			{
				// Whatever TranslateFault returns becomes the fault of the returned ValueTask
				// rather than a synchronous throw to the caller.
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		#endregion

		// ========================================

		#region 4

		public static void ExecuteUnaryOneWay<T1, T2, T3, T4>(Action<OperationData, T1, T2, T3, T4> call, T1 item1, T2 item2, T3 item3, T4 item4, ClientCallContext context)
		{
			// Four-argument one-way call. Arguments pass straight to the delegate after the
			// payload.
			OperationData data = new OperationData(context.OperationTimeout);

			try
			{
				call(data, item1, item2, item3, item4);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
		}

		/// <summary>
		/// Four-argument void call. The type arguments are inferred from the delegate and the
		/// items, so callers rarely spell them out.
		/// </summary>
		public static void ExecuteUnary<T1, T2, T3, T4>(Action<OperationData, T1, T2, T3, T4> call, T1 item1, T2 item2, T3 item3, T4 item4, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				// Blocks the calling thread for the full duration of the delegate, under the
				// per-call channel timeout.
				call(data, item1, item2, item3, item4);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Four-argument call with a result. The return value passes through finally untouched.
		/// </summary>
		public static TResponse ExecuteUnary<T1, T2, T3, T4, TResponse>(Func<OperationData, T1, T2, T3, T4, TResponse> call, T1 item1, T2 item2, T3 item3, T4 item4, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				// From here until finally, every call through this channel sees the override, not
				// just this one.
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				return call(data, item1, item2, item3, item4);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Async four-argument call with no result. The returned ValueTask should be awaited once,
		/// as is the rule for ValueTask.
		/// </summary>
		public static async ValueTask ExecuteUnaryAsync<T1, T2, T3, T4>(Func<OperationData, T1, T2, T3, T4, Task> call, T1 item1, T2 item2, T3 item3, T4 item4, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				// The delegate is invoked before the await, so exceptions it throws synchronously,
				// before producing a task, are also caught and translated.
				await call(data, item1, item2, item3, item4).ConfigureAwait(false);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}

		}

		/// <summary>
		/// Async four-argument call with a result. Its cleanup order matches the synchronous
		/// version: cancellation hook first, then the channel timeout.
		/// </summary>
		public static async ValueTask<TResponse> ExecuteUnaryAsync<T1, T2, T3, T4, TResponse>(Func<OperationData, T1, T2, T3, T4, Task<TResponse>> call, T1 item1, T2 item2, T3 item3, T4 item4, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				return await call(data, item1, item2, item3, item4).ConfigureAwait(false);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				// Disposal after the await means Dispose may run on a thread-pool thread rather
				// than the thread that registered the hook.
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}
		#endregion

		// ========================================

		#region 5

		public static void ExecuteUnaryOneWay<T1, T2, T3, T4, T5>(Action<OperationData, T1, T2, T3, T4, T5> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, ClientCallContext context)
		{
			// Five-argument one-way call. It has no cleanup of any kind, because nothing on the
			// channel is changed.
			OperationData data = new OperationData(context.OperationTimeout);

			try
			{
				call(data, item1, item2, item3, item4, item5);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
		}

		/// <summary>
		/// Five-argument void call. It uses the same swap, hook, call and restore sequence as the
		/// smaller overloads.
		/// </summary>
		public static void ExecuteUnary<T1, T2, T3, T4, T5>(Action<OperationData, T1, T2, T3, T4, T5> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				call(data, item1, item2, item3, item4, item5);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Five-argument call with a result. If the delegate returns null for a reference
		/// TResponse, null is passed back unchanged.
		/// </summary>
		public static TResponse ExecuteUnary<T1, T2, T3, T4, T5, TResponse>(Func<OperationData, T1, T2, T3, T4, T5, TResponse> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				// No null check on the result here. The helper returns exactly what the delegate
				// produced.
				return call(data, item1, item2, item3, item4, item5);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Async five-argument call with no result. The cancel hook keys on data.RequestId, the
		/// same id the delegate receives inside the payload.
		/// </summary>
		public static async ValueTask ExecuteUnaryAsync<T1, T2, T3, T4, T5>(Func<OperationData, T1, T2, T3, T4, T5, Task> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				await call(data, item1, item2, item3, item4, item5).ConfigureAwait(false);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}

		}

		/// <summary>
		/// Async five-argument call with a result. Both cleanup steps run after the task settles,
		/// before the value reaches the caller.
		/// </summary>
		public static async ValueTask<TResponse> ExecuteUnaryAsync<T1, T2, T3, T4, T5, TResponse>(Func<OperationData, T1, T2, T3, T4, T5, Task<TResponse>> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				// ConfigureAwait(false) applies to this await only. The delegate itself decides
				// how its own internal awaits behave.
				return await call(data, item1, item2, item3, item4, item5).ConfigureAwait(false);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}
		#endregion

		// ========================================

		#region 6

		public static void ExecuteUnaryOneWay<T1, T2, T3, T4, T5, T6>(Action<OperationData, T1, T2, T3, T4, T5, T6> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, ClientCallContext context)
		{
			// Six-argument one-way call. A canceled token cannot stop it, since no callback is
			// registered.
			OperationData data = new OperationData(context.OperationTimeout);

			try
			{
				call(data, item1, item2, item3, item4, item5, item6);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
		}

		/// <summary>
		/// Six-argument void call. The channel timeout reverts in finally even if TranslateFault
		/// throws an exception of its own.
		/// </summary>
		public static void ExecuteUnary<T1, T2, T3, T4, T5, T6>(Action<OperationData, T1, T2, T3, T4, T5, T6> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				call(data, item1, item2, item3, item4, item5, item6);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Six-argument call with a result. All six items are passed by value in parameter order.
		/// </summary>
		public static TResponse ExecuteUnary<T1, T2, T3, T4, T5, T6, TResponse>(Func<OperationData, T1, T2, T3, T4, T5, T6, TResponse> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				return call(data, item1, item2, item3, item4, item5, item6);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Async six-argument call with no result. The caller's thread returns at the first
		/// incomplete await, with the override still on the channel.
		/// </summary>
		public static async ValueTask ExecuteUnaryAsync<T1, T2, T3, T4, T5, T6>(Func<OperationData, T1, T2, T3, T4, T5, T6, Task> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				await call(data, item1, item2, item3, item4, item5, item6).ConfigureAwait(false);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}

		}

		/// <summary>
		/// Async six-argument call with a result. The result flows back after timeout restoration.
		/// </summary>
		public static async ValueTask<TResponse> ExecuteUnaryAsync<T1, T2, T3, T4, T5, T6, TResponse>(Func<OperationData, T1, T2, T3, T4, T5, T6, Task<TResponse>> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				// A result-producing task that is canceled rethrows here, is translated, and never
				// yields a value.
				return await call(data, item1, item2, item3, item4, item5, item6).ConfigureAwait(false);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}
		#endregion

		// ========================================

		#region 7

		public static void ExecuteUnaryOneWay<T1, T2, T3, T4, T5, T6, T7>(Action<OperationData, T1, T2, T3, T4, T5, T6, T7> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, ClientCallContext context)
		{
			// Seven-argument one-way call. It builds the payload, invokes the delegate and
			// translates any failure, nothing more.
			OperationData data = new OperationData(context.OperationTimeout);

			try
			{
				call(data, item1, item2, item3, item4, item5, item6, item7);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
		}

		/// <summary>
		/// Seven-argument void call. The per-call timeout applies only while the delegate runs;
		/// afterwards the channel returns to its saved value.
		/// </summary>
		public static void ExecuteUnary<T1, T2, T3, T4, T5, T6, T7>(Action<OperationData, T1, T2, T3, T4, T5, T6, T7> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				call(data, item1, item2, item3, item4, item5, item6, item7);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Seven-argument call with a result. An exception thrown while producing the result skips
		/// the return, but finally still restores the timeout.
		/// </summary>
		public static TResponse ExecuteUnary<T1, T2, T3, T4, T5, T6, T7, TResponse>(Func<OperationData, T1, T2, T3, T4, T5, T6, T7, TResponse> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				return call(data, item1, item2, item3, item4, item5, item6, item7);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Async seven-argument call with no result. Cleanup waits for the task's completion.
		/// </summary>
		public static async ValueTask ExecuteUnaryAsync<T1, T2, T3, T4, T5, T6, T7>(Func<OperationData, T1, T2, T3, T4, T5, T6, T7, Task> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				await call(data, item1, item2, item3, item4, item5, item6, item7).ConfigureAwait(false);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}

		}

		/// <summary>
		/// Async seven-argument call with a result. The cancel hook remains attached until the
		/// awaited call finishes.
		/// </summary>
		public static async ValueTask<TResponse> ExecuteUnaryAsync<T1, T2, T3, T4, T5, T6, T7, TResponse>(Func<OperationData, T1, T2, T3, T4, T5, T6, T7, Task<TResponse>> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				return await call(data, item1, item2, item3, item4, item5, item6, item7).ConfigureAwait(false);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}
		#endregion

		// ========================================

		#region 8

		public static void ExecuteUnaryOneWay<T1, T2, T3, T4, T5, T6, T7, T8>(Action<OperationData, T1, T2, T3, T4, T5, T6, T7, T8> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, ClientCallContext context)
		{
			// Eight-argument one-way call. It has no result and performs no channel mutation.
			OperationData data = new OperationData(context.OperationTimeout);

			try
			{
				call(data, item1, item2, item3, item4, item5, item6, item7, item8);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
		}

		/// <summary>
		/// Eight-argument void call. Delegates with this many parameters fit the built-in Action
		/// type, which accepts up to sixteen.
		/// </summary>
		public static void ExecuteUnary<T1, T2, T3, T4, T5, T6, T7, T8>(Action<OperationData, T1, T2, T3, T4, T5, T6, T7, T8> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				call(data, item1, item2, item3, item4, item5, item6, item7, item8);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Eight-argument call with a result. The swap and restore bracket the single synchronous
		/// delegate invocation.
		/// </summary>
		public static TResponse ExecuteUnary<T1, T2, T3, T4, T5, T6, T7, T8, TResponse>(Func<OperationData, T1, T2, T3, T4, T5, T6, T7, T8, TResponse> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				return call(data, item1, item2, item3, item4, item5, item6, item7, item8);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Async eight-argument call with no result. The returned ValueTask completes only after
		/// cleanup.
		/// </summary>
		public static async ValueTask ExecuteUnaryAsync<T1, T2, T3, T4, T5, T6, T7, T8>(Func<OperationData, T1, T2, T3, T4, T5, T6, T7, T8, Task> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				await call(data, item1, item2, item3, item4, item5, item6, item7, item8).ConfigureAwait(false);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}

		}

		/// <summary>
		/// Async eight-argument call with a result. The result is produced by awaiting the
		/// delegate's task inside try.
		/// </summary>
		public static async ValueTask<TResponse> ExecuteUnaryAsync<T1, T2, T3, T4, T5, T6, T7, T8, TResponse>(Func<OperationData, T1, T2, T3, T4, T5, T6, T7, T8, Task<TResponse>> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				// A task that completes successfully returns its value here, and finally then runs
				// before the ValueTask completes.
				return await call(data, item1, item2, item3, item4, item5, item6, item7, item8).ConfigureAwait(false);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}
		#endregion
		// ========================================

		#region 9

		public static void ExecuteUnaryOneWay<T1, T2, T3, T4, T5, T6, T7, T8, T9>(Action<OperationData, T1, T2, T3, T4, T5, T6, T7, T8, T9> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, ClientCallContext context)
		{
			// Nine-argument one-way call. Failures still pass through TranslateFault with the
			// context.
			OperationData data = new OperationData(context.OperationTimeout);

			try
			{
				call(data, item1, item2, item3, item4, item5, item6, item7, item8, item9);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
		}

		/// <summary>
		/// Nine-argument void call. The payload is the delegate's first parameter, ahead of all
		/// nine items.
		/// </summary>
		public static void ExecuteUnary<T1, T2, T3, T4, T5, T6, T7, T8, T9>(Action<OperationData, T1, T2, T3, T4, T5, T6, T7, T8, T9> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				call(data, item1, item2, item3, item4, item5, item6, item7, item8, item9);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Nine-argument call with a result. It shares the cleanup path with its void counterpart.
		/// </summary>
		public static TResponse ExecuteUnary<T1, T2, T3, T4, T5, T6, T7, T8, T9, TResponse>(Func<OperationData, T1, T2, T3, T4, T5, T6, T7, T8, T9, TResponse> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				return call(data, item1, item2, item3, item4, item5, item6, item7, item8, item9);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Async nine-argument call with no result. The timeout stays overridden until the task
		/// completes.
		/// </summary>
		public static async ValueTask ExecuteUnaryAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9>(Func<OperationData, T1, T2, T3, T4, T5, T6, T7, T8, T9, Task> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				await call(data, item1, item2, item3, item4, item5, item6, item7, item8, item9).ConfigureAwait(false);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}

		}

		/// <summary>
		/// Async nine-argument call with a result. The cancel hook uses the payload's RequestId, so
		/// Cancel names this exact call.
		/// </summary>
		public static async ValueTask<TResponse> ExecuteUnaryAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, TResponse>(Func<OperationData, T1, T2, T3, T4, T5, T6, T7, T8, T9, Task<TResponse>> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				return await call(data, item1, item2, item3, item4, item5, item6, item7, item8, item9).ConfigureAwait(false);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		#endregion

		// ========================================

		#region 10

		public static void ExecuteUnaryOneWay<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>(Action<OperationData, T1, T2, T3, T4, T5, T6, T7, T8, T9, T10> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, ClientCallContext context)
		{
			// Ten-argument one-way call. It has no registration, so there is nothing to dispose.
			OperationData data = new OperationData(context.OperationTimeout);

			try
			{
				call(data, item1, item2, item3, item4, item5, item6, item7, item8, item9, item10);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
		}

		/// <summary>
		/// Ten-argument void call. Like every unary overload, it builds a new OperationData, so
		/// RequestIds are never shared between calls made through this helper.
		/// </summary>
		public static void ExecuteUnary<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>(Action<OperationData, T1, T2, T3, T4, T5, T6, T7, T8, T9, T10> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				call(data, item1, item2, item3, item4, item5, item6, item7, item8, item9, item10);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Ten-argument call with a result. The value is returned after both cleanup steps.
		/// </summary>
		public static TResponse ExecuteUnary<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, TResponse>(Func<OperationData, T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, TResponse> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				return call(data, item1, item2, item3, item4, item5, item6, item7, item8, item9, item10);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Async ten-argument call with no result. Both cleanup steps are deferred to the
		/// continuation after the await.
		/// </summary>
		public static async ValueTask ExecuteUnaryAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>(Func<OperationData, T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, Task> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				await call(data, item1, item2, item3, item4, item5, item6, item7, item8, item9, item10).ConfigureAwait(false);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Async ten-argument call with a result. Cancellation while the task is pending reaches
		/// Cancel with this call's id.
		/// </summary>
		public static async ValueTask<TResponse> ExecuteUnaryAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, TResponse>(Func<OperationData, T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, Task<TResponse>> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				return await call(data, item1, item2, item3, item4, item5, item6, item7, item8, item9, item10).ConfigureAwait(false);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}
		#endregion
		// ========================================

		#region 11

		public static void ExecuteUnaryOneWay<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>(Action<OperationData, T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, T11 item11, ClientCallContext context)
		{
			// Eleven-argument one-way call. It is the same minimal wrapper with eleven items after
			// the payload.
			OperationData data = new OperationData(context.OperationTimeout);

			try
			{
				call(data, item1, item2, item3, item4, item5, item6, item7, item8, item9, item10, item11);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
		}

		/// <summary>
		/// Eleven-argument void call. The timeout override happens before the hook is registered,
		/// and both are undone in finally.
		/// </summary>
		public static void ExecuteUnary<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>(Action<OperationData, T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, T11 item11, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				call(data, item1, item2, item3, item4, item5, item6, item7, item8, item9, item10, item11);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Eleven-argument call with a result. The delegate's return value is handed back
		/// unchanged.
		/// </summary>
		public static TResponse ExecuteUnary<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, TResponse>(Func<OperationData, T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, TResponse> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, T11 item11, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				return call(data, item1, item2, item3, item4, item5, item6, item7, item8, item9, item10, item11);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Async eleven-argument call with no result. It awaits the delegate's task with the
		/// override in place.
		/// </summary>
		public static async ValueTask ExecuteUnaryAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>(Func<OperationData, T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, Task> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, T11 item11, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				await call(data, item1, item2, item3, item4, item5, item6, item7, item8, item9, item10, item11).ConfigureAwait(false);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Async eleven-argument call with a result. Its behavior matches the smaller async
		/// overloads apart from the number of arguments.
		/// </summary>
		public static async ValueTask<TResponse> ExecuteUnaryAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, TResponse>(Func<OperationData, T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, Task<TResponse>> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, T11 item11, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				return await call(data, item1, item2, item3, item4, item5, item6, item7, item8, item9, item10, item11).ConfigureAwait(false);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}
		#endregion

		// ========================================

		#region 12

		public static void ExecuteUnaryOneWay<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12>(Action<OperationData, T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, T11 item11, T12 item12, ClientCallContext context)
		{
			// Twelve-argument one-way call, the largest one-way form here. The delegate type then
			// has thirteen inputs, within the sixteen that Action supports.
			OperationData data = new OperationData(context.OperationTimeout);

			try
			{
				call(data, item1, item2, item3, item4, item5, item6, item7, item8, item9, item10, item11, item12);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
		}

		/// <summary>
		/// Twelve-argument void call, the largest unary arity in this class. Calls needing more
		/// arguments have no overload here.
		/// </summary>
		public static void ExecuteUnary<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12>(Action<OperationData, T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, T11 item11, T12 item12, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				call(data, item1, item2, item3, item4, item5, item6, item7, item8, item9, item10, item11, item12);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Twelve-argument call with a result. It uses the same sequence as every unary overload.
		/// </summary>
		public static TResponse ExecuteUnary<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, TResponse>(Func<OperationData, T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, TResponse> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, T11 item11, T12 item12, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				return call(data, item1, item2, item3, item4, item5, item6, item7, item8, item9, item10, item11, item12);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Async twelve-argument call with no result. The timeout override spans the entire pending
		/// task.
		/// </summary>
		public static async ValueTask ExecuteUnaryAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12>(Func<OperationData, T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, Task> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, T11 item11, T12 item12, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				await call(data, item1, item2, item3, item4, item5, item6, item7, item8, item9, item10, item11, item12).ConfigureAwait(false);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Async twelve-argument call with a result. It returns the awaited value after cleanup.
		/// </summary>
		public static async ValueTask<TResponse> ExecuteUnaryAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, TResponse>(Func<OperationData, T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, Task<TResponse>> call, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, T11 item11, T12 item12, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				return await call(data, item1, item2, item3, item4, item5, item6, item7, item8, item9, item10, item11, item12).ConfigureAwait(false);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}
		#endregion

		// ========================================

		public static StreamingCall<TRequest, TResponse> ExecuteClientStream<TRequest, TResponse>(Action<Guid, int, TRequest> requestCall, Func<OperationData, int, TResponse> responseCall, Func<OperationData, int, Task<TResponse>> responseCallAsync, ClientCallContext context)
		{
			// Client-streaming call. The three delegates are handed to a WcfRequestWriter, which
			// runs them later as the caller writes and completes the stream; this method sends
			// nothing itself, and it does not touch the channel timeout.
			WcfRequestWriter<TRequest, TResponse> requestWriter = new WcfRequestWriter<TRequest, TResponse>(context, requestCall, responseCall, responseCallAsync);

			if (context.CancellationToken.CanBeCanceled)
			{
				// The registration handle is not kept, so the Cancel hook stays attached to the
				// token after this method returns, covering the life of the streaming call. The id
				// comes from the writer, since there is no OperationData in this path.
				context.CancellationToken.Register(Cancel, Tuple.Create(context, requestWriter.RequestId));
			}

			// The caller drives the stream through the returned WcfStreamingCall, which wraps the
			// writer built above.
			return new WcfStreamingCall<TRequest, TResponse>(requestWriter);
		}

		/// <summary>
		/// Server-streaming call with no arguments. Responses arrive through the WcfClientCallback
		/// rather than as the delegate's return value. A reader is added under the payload's
		/// RequestId before the delegate runs; when the delegate returns, the reader gets the
		/// returned count, is removed from the callback and goes back to the caller.
		/// </summary>
		public static ResponseReader<TResponse> ExecuteServerStream<TResponse>(Func<OperationData, int> call, WcfClientCallback callback, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				// The reader shares the payload's RequestId. That id is the key the callback uses
				// to find it, and the one RemoveReader later takes.
				var reader = new WcfResponseReader<TResponse>(context, data.RequestId);

				// Must precede the delegate: callback traffic for this id that arrives during the
				// call needs the reader already registered to be routed anywhere.
				callback.AddReader(reader);

				// The delegate's int result is passed to Complete unchanged; the helper itself
				// does not interpret it.
				int count = call(data);

				// Complete happens before RemoveReader, so the reader learns the count while it is
				// still attached to the callback.
				reader.Complete(count);

				// Detaches the reader from the callback once the delegate has returned; the
				// returned reader remains usable by the caller.
				callback.RemoveReader(data.RequestId);

				// The channel timeout is restored when this method returns, so later reading from
				// the reader runs outside the per-call override.
				return reader;
			}
			catch (Exception excMain)
			{
				// Failures while creating or adding the reader, or in the delegate, all become the
				// translated exception.
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}

		}

		/// <summary>
		/// Async server stream with no arguments. The reader is added before the delegate is
		/// invoked and removed only after the awaited count arrives, so it stays attached for as
		/// long as the task is pending.
		/// </summary>
		public static async ValueTask<ResponseReader<TResponse>> ExecuteServerStreamAsync<TResponse>(Func<OperationData, Task<int>> call, WcfClientCallback callback, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				var reader = new WcfResponseReader<TResponse>(context, data.RequestId);

				callback.AddReader(reader);

				// The count comes from the delegate's task. Cancellation hook and timeout override
				// both remain active until it completes.
				int count = await call(data).ConfigureAwait(false);

				reader.Complete(count);

				callback.RemoveReader(data.RequestId);

				return reader;
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}

		}

		#region 1

		/// <summary>
		/// Server stream with one argument. item1 follows the payload; reader setup and teardown
		/// match the argument-free form.
		/// </summary>
		public static ResponseReader<TResponse> ExecuteServerStream<T1, TResponse>(Func<OperationData, T1, int> call, WcfClientCallback callback, T1 item1, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				var reader = new WcfResponseReader<TResponse>(context, data.RequestId);

				callback.AddReader(reader);

				int count = call(data, item1);

				reader.Complete(count);

				callback.RemoveReader(data.RequestId);

				return reader;
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Async server stream with one argument. The reader is registered under the payload's
		/// RequestId before awaiting the delegate.
		/// </summary>
		public static async ValueTask<ResponseReader<TResponse>> ExecuteServerStreamAsync<T1, TResponse>(Func<OperationData, T1, Task<int>> call, WcfClientCallback callback, T1 item1, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				var reader = new WcfResponseReader<TResponse>(context, data.RequestId);

				callback.AddReader(reader);

				int count = await call(data, item1).ConfigureAwait(false);

				reader.Complete(count);

				callback.RemoveReader(data.RequestId);

				return reader;
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}

		}

		#endregion

		// ========================================

		#region 2

		public static ResponseReader<TResponse> ExecuteServerStream<T1, T2, TResponse>(Func<OperationData, T1, T2, int> call, WcfClientCallback callback, T1 item1, T2 item2, ClientCallContext context)
		{
			// Server stream with two arguments. The reader is attached, the delegate called, and
			// the count fed to Complete before the reader is detached.
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				var reader = new WcfResponseReader<TResponse>(context, data.RequestId);

				callback.AddReader(reader);

				int count = call(data, item1, item2);

				reader.Complete(count);

				callback.RemoveReader(data.RequestId);

				return reader;
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Async server stream with two arguments. Complete and RemoveReader run only after the
		/// task yields its count.
		/// </summary>
		public static async ValueTask<ResponseReader<TResponse>> ExecuteServerStreamAsync<T1, T2, TResponse>(Func<OperationData, T1, T2, Task<int>> call, WcfClientCallback callback, T1 item1, T2 item2, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				var reader = new WcfResponseReader<TResponse>(context, data.RequestId);

				callback.AddReader(reader);

				int count = await call(data, item1, item2).ConfigureAwait(false);

				reader.Complete(count);

				callback.RemoveReader(data.RequestId);

				return reader;
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}

		}

		#endregion

		// ========================================

		#region 3

		public static ResponseReader<TResponse> ExecuteServerStream<T1, T2, T3, TResponse>(Func<OperationData, T1, T2, T3, int> call, WcfClientCallback callback, T1 item1, T2 item2, T3 item3, ClientCallContext context)
		{
			// Server stream with three arguments. The reader is returned after being detached from
			// the callback.
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				var reader = new WcfResponseReader<TResponse>(context, data.RequestId);

				callback.AddReader(reader);

				int count = call(data, item1, item2, item3);

				reader.Complete(count);

				callback.RemoveReader(data.RequestId);

				return reader;
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Async server stream with three arguments. The cancel hook covers the pending task and
		/// uses the reader's RequestId.
		/// </summary>
		public static async ValueTask<ResponseReader<TResponse>> ExecuteServerStreamAsync<T1, T2, T3, TResponse>(Func<OperationData, T1, T2, T3, Task<int>> call, WcfClientCallback callback, T1 item1, T2 item2, T3 item3, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				var reader = new WcfResponseReader<TResponse>(context, data.RequestId);

				callback.AddReader(reader);

				int count = await call(data, item1, item2, item3).ConfigureAwait(false);

				reader.Complete(count);

				callback.RemoveReader(data.RequestId);

				return reader;
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}

		}

		#endregion

		// ========================================

		#region 4

		public static ResponseReader<TResponse> ExecuteServerStream<T1, T2, T3, T4, TResponse>(Func<OperationData, T1, T2, T3, T4, int> call, WcfClientCallback callback, T1 item1, T2 item2, T3 item3, T4 item4, ClientCallContext context)
		{
			// Server stream with four arguments. The reader is created inside try, so a
			// constructor failure is translated too.
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				var reader = new WcfResponseReader<TResponse>(context, data.RequestId);

				callback.AddReader(reader);

				int count = call(data, item1, item2, item3, item4);

				reader.Complete(count);

				callback.RemoveReader(data.RequestId);

				return reader;
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Async server stream with four arguments. The override and the hook are undone after the
		/// reader has been completed and removed.
		/// </summary>
		public static async ValueTask<ResponseReader<TResponse>> ExecuteServerStreamAsync<T1, T2, T3, T4, TResponse>(Func<OperationData, T1, T2, T3, T4, Task<int>> call, WcfClientCallback callback, T1 item1, T2 item2, T3 item3, T4 item4, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				var reader = new WcfResponseReader<TResponse>(context, data.RequestId);

				callback.AddReader(reader);

				int count = await call(data, item1, item2, item3, item4).ConfigureAwait(false);

				reader.Complete(count);

				callback.RemoveReader(data.RequestId);

				return reader;
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}

		}

		#endregion

		// ========================================

		#region 5

		public static ResponseReader<TResponse> ExecuteServerStream<T1, T2, T3, T4, T5, TResponse>(Func<OperationData, T1, T2, T3, T4, T5, int> call, WcfClientCallback callback, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, ClientCallContext context)
		{
			// Server stream with five arguments. The delegate receives the payload first and the
			// five items in order.
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				var reader = new WcfResponseReader<TResponse>(context, data.RequestId);

				callback.AddReader(reader);

				int count = call(data, item1, item2, item3, item4, item5);

				reader.Complete(count);

				callback.RemoveReader(data.RequestId);

				return reader;
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Async server stream with five arguments. The caller's thread returns at the first
		/// incomplete await, while the reader stays registered.
		/// </summary>
		public static async ValueTask<ResponseReader<TResponse>> ExecuteServerStreamAsync<T1, T2, T3, T4, T5, TResponse>(Func<OperationData, T1, T2, T3, T4, T5, Task<int>> call, WcfClientCallback callback, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				var reader = new WcfResponseReader<TResponse>(context, data.RequestId);

				callback.AddReader(reader);

				int count = await call(data, item1, item2, item3, item4, item5).ConfigureAwait(false);

				reader.Complete(count);

				callback.RemoveReader(data.RequestId);

				return reader;
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}

		}

		#endregion

		// ========================================

		#region 6

		public static ResponseReader<TResponse> ExecuteServerStream<T1, T2, T3, T4, T5, T6, TResponse>(Func<OperationData, T1, T2, T3, T4, T5, T6, int> call, WcfClientCallback callback, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, ClientCallContext context)
		{
			// Server stream with six arguments. It follows the same add, call, complete, remove
			// sequence.
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				var reader = new WcfResponseReader<TResponse>(context, data.RequestId);

				callback.AddReader(reader);

				int count = call(data, item1, item2, item3, item4, item5, item6);

				reader.Complete(count);

				callback.RemoveReader(data.RequestId);

				return reader;
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Async server stream with six arguments. The count comes from the awaited task.
		/// </summary>
		public static async ValueTask<ResponseReader<TResponse>> ExecuteServerStreamAsync<T1, T2, T3, T4, T5, T6, TResponse>(Func<OperationData, T1, T2, T3, T4, T5, T6, Task<int>> call, WcfClientCallback callback, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				var reader = new WcfResponseReader<TResponse>(context, data.RequestId);

				callback.AddReader(reader);

				int count = await call(data, item1, item2, item3, item4, item5, item6).ConfigureAwait(false);

				reader.Complete(count);

				callback.RemoveReader(data.RequestId);

				return reader;
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}

		}

		#endregion

		// ========================================

		#region 7

		public static ResponseReader<TResponse> ExecuteServerStream<T1, T2, T3, T4, T5, T6, T7, TResponse>(Func<OperationData, T1, T2, T3, T4, T5, T6, T7, int> call, WcfClientCallback callback, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, ClientCallContext context)
		{
			// Server stream with seven arguments. The reader and the payload share one RequestId.
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				var reader = new WcfResponseReader<TResponse>(context, data.RequestId);

				callback.AddReader(reader);

				int count = call(data, item1, item2, item3, item4, item5, item6, item7);

				reader.Complete(count);

				callback.RemoveReader(data.RequestId);

				return reader;
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Async server stream with seven arguments. Cleanup in finally runs after the reader is
		/// returned from try.
		/// </summary>
		public static async ValueTask<ResponseReader<TResponse>> ExecuteServerStreamAsync<T1, T2, T3, T4, T5, T6, T7, TResponse>(Func<OperationData, T1, T2, T3, T4, T5, T6, T7, Task<int>> call, WcfClientCallback callback, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				var reader = new WcfResponseReader<TResponse>(context, data.RequestId);

				callback.AddReader(reader);

				int count = await call(data, item1, item2, item3, item4, item5, item6, item7).ConfigureAwait(false);

				reader.Complete(count);

				callback.RemoveReader(data.RequestId);

				return reader;
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}

		}

		#endregion

		// ========================================

		#region 8

		public static ResponseReader<TResponse> ExecuteServerStream<T1, T2, T3, T4, T5, T6, T7, T8, TResponse>(Func<OperationData, T1, T2, T3, T4, T5, T6, T7, T8, int> call, WcfClientCallback callback, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, ClientCallContext context)
		{
			// Server stream with eight arguments. The channel timeout applies only while the
			// delegate runs.
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				var reader = new WcfResponseReader<TResponse>(context, data.RequestId);

				callback.AddReader(reader);

				int count = call(data, item1, item2, item3, item4, item5, item6, item7, item8);

				reader.Complete(count);

				callback.RemoveReader(data.RequestId);

				return reader;
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Async server stream with eight arguments. A canceled or faulted task goes to
		/// TranslateFault before Complete is reached.
		/// </summary>
		public static async ValueTask<ResponseReader<TResponse>> ExecuteServerStreamAsync<T1, T2, T3, T4, T5, T6, T7, T8, TResponse>(Func<OperationData, T1, T2, T3, T4, T5, T6, T7, T8, Task<int>> call, WcfClientCallback callback, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				var reader = new WcfResponseReader<TResponse>(context, data.RequestId);

				callback.AddReader(reader);

				int count = await call(data, item1, item2, item3, item4, item5, item6, item7, item8).ConfigureAwait(false);

				reader.Complete(count);

				callback.RemoveReader(data.RequestId);

				return reader;
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}

		}

		#endregion

		// ========================================

		#region 9

		public static ResponseReader<TResponse> ExecuteServerStream<T1, T2, T3, T4, T5, T6, T7, T8, T9, TResponse>(Func<OperationData, T1, T2, T3, T4, T5, T6, T7, T8, T9, int> call, WcfClientCallback callback, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, ClientCallContext context)
		{
			// Server stream with nine arguments. The reader goes back to the caller detached from
			// the callback.
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				var reader = new WcfResponseReader<TResponse>(context, data.RequestId);

				callback.AddReader(reader);

				int count = call(data, item1, item2, item3, item4, item5, item6, item7, item8, item9);

				reader.Complete(count);

				callback.RemoveReader(data.RequestId);

				return reader;
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Async server stream with nine arguments. It behaves like the other async server streams.
		/// </summary>
		public static async ValueTask<ResponseReader<TResponse>> ExecuteServerStreamAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, TResponse>(Func<OperationData, T1, T2, T3, T4, T5, T6, T7, T8, T9, Task<int>> call, WcfClientCallback callback, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				var reader = new WcfResponseReader<TResponse>(context, data.RequestId);

				callback.AddReader(reader);

				int count = await call(data, item1, item2, item3, item4, item5, item6, item7, item8, item9).ConfigureAwait(false);

				reader.Complete(count);

				callback.RemoveReader(data.RequestId);

				return reader;
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}

		}

		#endregion

		// ========================================

		#region 10

		public static ResponseReader<TResponse> ExecuteServerStream<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, TResponse>(Func<OperationData, T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, int> call, WcfClientCallback callback, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, ClientCallContext context)
		{
			// Server stream with ten arguments. Reader registration precedes the delegate call.
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				var reader = new WcfResponseReader<TResponse>(context, data.RequestId);

				callback.AddReader(reader);

				int count = call(data, item1, item2, item3, item4, item5, item6, item7, item8, item9, item10);

				reader.Complete(count);

				callback.RemoveReader(data.RequestId);

				return reader;
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Async server stream with ten arguments. The delegate's task supplies the count passed to
		/// Complete.
		/// </summary>
		public static async ValueTask<ResponseReader<TResponse>> ExecuteServerStreamAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, TResponse>(Func<OperationData, T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, Task<int>> call, WcfClientCallback callback, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				var reader = new WcfResponseReader<TResponse>(context, data.RequestId);

				callback.AddReader(reader);

				int count = await call(data, item1, item2, item3, item4, item5, item6, item7, item8, item9, item10).ConfigureAwait(false);

				reader.Complete(count);

				callback.RemoveReader(data.RequestId);

				return reader;
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}

		}

		#endregion

		// ========================================

		#region 11

		public static ResponseReader<TResponse> ExecuteServerStream<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, TResponse>(Func<OperationData, T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, int> call, WcfClientCallback callback, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, T11 item11, ClientCallContext context)
		{
			// Server stream with eleven arguments. It shares the sequence of the smaller
			// overloads.
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				var reader = new WcfResponseReader<TResponse>(context, data.RequestId);

				callback.AddReader(reader);

				// The argument list is only wrapped across two lines; the delegate still receives
				// all eleven items after the payload.
				int count = call(data, item1, item2, item3, item4, item5, item6, item7, item8, item9,
					item10, item11);

				reader.Complete(count);

				callback.RemoveReader(data.RequestId);

				return reader;
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Async server stream with eleven arguments. The cancel hook and the timeout override last
		/// until the awaited count arrives.
		/// </summary>
		public static async ValueTask<ResponseReader<TResponse>> ExecuteServerStreamAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, TResponse>(Func<OperationData, T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, Task<int>> call, WcfClientCallback callback, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, T11 item11, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				var reader = new WcfResponseReader<TResponse>(context, data.RequestId);

				callback.AddReader(reader);

				int count = await call(data, item1, item2, item3, item4, item5, item6, item7, item8, item9,
					item10, item11).ConfigureAwait(false);

				reader.Complete(count);

				callback.RemoveReader(data.RequestId);

				return reader;
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}

		}

		#endregion

		// ========================================

		#region 12

		public static ResponseReader<TResponse> ExecuteServerStream<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, TResponse>(Func<OperationData, T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, int> call, WcfClientCallback callback, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, T11 item11, T12 item12, ClientCallContext context)
		{
			// Server stream with twelve arguments, the largest server-stream arity here.
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				var reader = new WcfResponseReader<TResponse>(context, data.RequestId);

				callback.AddReader(reader);

				// Twelve items follow the payload, so the delegate type takes thirteen inputs plus
				// the int result.
				int count = call(data, item1, item2, item3, item4, item5, item6, item7, item8, item9,
					item10, item11, item12);

				reader.Complete(count);

				callback.RemoveReader(data.RequestId);

				return reader;
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Async server stream with twelve arguments. It awaits the delegate, completes and
		/// detaches the reader, then cleans up.
		/// </summary>
		public static async ValueTask<ResponseReader<TResponse>> ExecuteServerStreamAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, TResponse>(Func<OperationData, T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, Task<int>> call, WcfClientCallback callback, T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6, T7 item7, T8 item8, T9 item9, T10 item10, T11 item11, T12 item12, ClientCallContext context)
		{
			OperationData data = new OperationData(context.OperationTimeout);

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, data.RequestId));
			}

			try
			{
				var reader = new WcfResponseReader<TResponse>(context, data.RequestId);

				callback.AddReader(reader);

				int count = await call(data, item1, item2, item3, item4, item5, item6, item7, item8, item9,
					item10, item11, item12).ConfigureAwait(false);

				reader.Complete(count);

				callback.RemoveReader(data.RequestId);

				return reader;
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}

		}

		#endregion

		/// <summary>
		/// Duplex-streaming call. It builds a writer for outgoing items and a reader for incoming
		/// ones under one shared id, attaches the reader to the callback and returns both wrapped
		/// together; there is no timeout swap and no try block here.
		/// </summary>
		public static DuplexStreamingCall<TRequest, TResponse> ExecuteDuplexStream<TRequest, TResponse>(Action<Guid, int, TRequest> requestCall, Func<OperationData, int, int> responseCall, Func<OperationData, int, Task<int>> responseCallAsync, WcfClientCallback callback, ClientCallContext context)
		{
			// The writer's response type is int: the response delegates yield an int, while typed
			// responses reach responseReader through the callback.
			WcfRequestWriter<TRequest, int> requestWriter = new WcfRequestWriter<TRequest, int>(context, requestCall, responseCall, responseCallAsync);
			// Uses the writer's RequestId so that callback traffic for this call reaches this
			// reader.
			WcfResponseReader<TResponse> responseReader = new WcfResponseReader<TResponse>(context, requestWriter.RequestId);

			// Attached before the call object is returned, and not removed in this method.
			callback.AddReader(responseReader);

			if (context.CancellationToken.CanBeCanceled)
			{
				// As in the client stream, the registration handle is discarded, so the hook stays
				// on the token after this method returns.
				context.CancellationToken.Register(Cancel, Tuple.Create(context, requestWriter.RequestId));
			}

			// The caller drives both directions through the returned WcfDuplexStreamingCall.
			return new WcfDuplexStreamingCall<TRequest, TResponse>(requestWriter, responseReader);
		}

		/// <summary>
		/// Sends a raw stream with no result. The request is identified by a fresh Guid instead of
		/// an OperationData, and the message and the cancel hook both use that id, so a
		/// cancellation names the message being sent.
		/// </summary>
		public static void ExecuteRequestMessage(Action<StreamRequestMessage> call, Stream stream, ClientCallContext context)
		{
			// A new Guid per call keeps ids distinct across calls without any shared counter.
			Guid id = Guid.NewGuid();

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				// Registered before the message is built, so a token canceled in between still
				// sends S_CancelRequest for this id.
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, id));
			}

			try
			{
				// The message is built inside try, so a failure while constructing it is
				// translated like a failure of the call itself.
				var wcfMessage = new StreamRequestMessage(id, context.OperationTimeout, stream);

				call(wcfMessage);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Async raw stream upload. The message is built and sent with the per-call timeout, which
		/// is restored after the task completes.
		/// </summary>
		public static async ValueTask ExecuteRequestMessageAsync(Func<StreamRequestMessage, Task> call, Stream stream, ClientCallContext context)
		{
			Guid id = Guid.NewGuid();

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, id));
			}

			try
			{
				var wcfMessage = new StreamRequestMessage(id, context.OperationTimeout, stream);

				// The channel keeps the override while the upload task is pending.
				await call(wcfMessage).ConfigureAwait(false);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Sends a typed request together with a stream and returns nothing.
		/// DataStreamRequestMessage.Create receives the id, the timeout, the request, the stream
		/// and the client.
		/// </summary>
		public static void ExecuteRequestMessage<TRequest>(Action<DataStreamRequestMessage> call, TRequest request, Stream stream, ClientCallContext context)
		{
			Guid id = Guid.NewGuid();

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, id));
			}

			try
			{
				// Passing context.Client to Create ties the message's construction to this call's
				// client.
				var wcfMessage = DataStreamRequestMessage.Create(id, context.OperationTimeout, request, stream, context.Client);

				call(wcfMessage);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Async upload of a typed request with a stream. It uses the same fresh-id scheme and
		/// cleanup as the synchronous form.
		/// </summary>
		public static async ValueTask ExecuteRequestMessageAsync<TRequest>(Func<DataStreamRequestMessage, Task> call, TRequest request, Stream stream, ClientCallContext context)
		{
			Guid id = Guid.NewGuid();

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, id));
			}

			try
			{
				var wcfMessage = DataStreamRequestMessage.Create(id, context.OperationTimeout, request, stream, context.Client);

				await call(wcfMessage).ConfigureAwait(false);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Sends a raw stream and reads a typed result from the DataResponseMessage the delegate
		/// returns.
		/// </summary>
		public static TResponse ExecuteRequestMessage<TResponse>(Func<StreamRequestMessage, DataResponseMessage> call, Stream stream, ClientCallContext context)
		{
			Guid id = Guid.NewGuid();

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, id));
			}

			try
			{
				var wcfMessage = new StreamRequestMessage(id, context.OperationTimeout, stream);

				DataResponseMessage responseMessage = call(wcfMessage);
				// A null response message yields default(TResponse): null for reference types and,
				// for example, 0 for int. Otherwise GetData reads the result using the same
				// client.
				return responseMessage == null ? default : responseMessage.GetData<TResponse>(context.Client);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Async raw stream upload with a typed result. The response is decoded after the await,
		/// still inside try.
		/// </summary>
		public static async ValueTask<TResponse> ExecuteRequestMessageAsync<TResponse>(Func<StreamRequestMessage, Task<DataResponseMessage>> call, Stream stream, ClientCallContext context)
		{
			Guid id = Guid.NewGuid();

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, id));
			}

			try
			{
				var wcfMessage = new StreamRequestMessage(id, context.OperationTimeout, stream);

				DataResponseMessage responseMessage = await call(wcfMessage).ConfigureAwait(false);
				// Decoding happens before finally, so a GetData failure is translated and the
				// timeout is still restored.
				return responseMessage == null ? default : responseMessage.GetData<TResponse>(context.Client);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Sends a typed request plus a stream and returns a typed result decoded from the response
		/// message.
		/// </summary>
		public static TResponse ExecuteRequestMessage<TRequest, TResponse>(Func<DataStreamRequestMessage, DataResponseMessage> call, TRequest request, Stream stream, ClientCallContext context)
		{
			Guid id = Guid.NewGuid();

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, id));
			}

			try
			{
				var wcfMessage = DataStreamRequestMessage.Create(id, context.OperationTimeout, request, stream, context.Client);

				DataResponseMessage responseMessage = call(wcfMessage);
				// The null check happens here rather than in GetData, so an absent response
				// becomes default(TResponse) without calling it.
				return responseMessage == null ? default : responseMessage.GetData<TResponse>(context.Client);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Async typed request plus stream with a typed result. Any exception from the task or from
		/// decoding becomes the translated exception.
		/// </summary>
		public static async ValueTask<TResponse> ExecuteRequestMessageAsync<TRequest, TResponse>(Func<DataStreamRequestMessage, Task<DataResponseMessage>> call, TRequest request, Stream stream, ClientCallContext context)
		{
			Guid id = Guid.NewGuid();

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			CancellationTokenRegistration registration = default;

			if (context.CancellationToken.CanBeCanceled)
			{
				registration = context.CancellationToken.Register(Cancel, Tuple.Create(context, id));
			}

			try
			{
				var wcfMessage = DataStreamRequestMessage.Create(id, context.OperationTimeout, request, stream, context.Client);

				DataResponseMessage responseMessage = await call(wcfMessage).ConfigureAwait(false);
				return responseMessage == null ? default : responseMessage.GetData<TResponse>(context.Client);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				registration.Dispose();

				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Downloads a stream with no request body. It sends an EmptyRequestMessage carrying only
		/// the id and timeout, and returns the response's Stream, or null when the delegate returns
		/// no message. The timeout is restored when this method returns, before the caller reads
		/// from the stream.
		/// </summary>
		public static Stream ExecuteResponseMessage(Func<EmptyRequestMessage, StreamResponseMessage> call, ClientCallContext context)
		{
			Guid id = Guid.NewGuid();

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			if (context.CancellationToken.CanBeCanceled)
			{
				// The handle is discarded, so the hook is not removed when this method returns.
				// Canceling the token later still calls S_CancelRequest for this id unless the
				// channel has been disposed, which covers the period while the caller consumes the
				// stream.
				context.CancellationToken.Register(Cancel, Tuple.Create(context, id));
			}

			try
			{
				var wcfMessage = new EmptyRequestMessage(id, context.OperationTimeout);

				var responseMessage = call(wcfMessage);
				// Only the Stream is handed out; the response message object itself is not
				// returned.
				return responseMessage == null ? null : responseMessage.Stream;
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				// This finally only restores the timeout, since there is no stored registration to
				// dispose.
				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Async form of the bodiless download. The override lasts until the response message
		/// arrives.
		/// </summary>
		public static async ValueTask<Stream> ExecuteResponseMessageAsync(Func<EmptyRequestMessage, Task<StreamResponseMessage>> call, ClientCallContext context)
		{
			Guid id = Guid.NewGuid();

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			if (context.CancellationToken.CanBeCanceled)
			{
				context.CancellationToken.Register(Cancel, Tuple.Create(context, id));
			}

			try
			{
				var wcfMessage = new EmptyRequestMessage(id, context.OperationTimeout);

				var responseMessage = await call(wcfMessage).ConfigureAwait(false);
				return responseMessage == null ? null : responseMessage.Stream;
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Downloads a stream in reply to a typed request. DataRequestMessage.Create receives no
		/// stream, only the id, the timeout, the request and the client.
		/// </summary>
		public static Stream ExecuteResponseMessage<TRequest>(Func<DataRequestMessage, StreamResponseMessage> call, TRequest request, ClientCallContext context)
		{
			Guid id = Guid.NewGuid();

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			if (context.CancellationToken.CanBeCanceled)
			{
				context.CancellationToken.Register(Cancel, Tuple.Create(context, id));
			}

			try
			{
				// Built inside try, so a failure in Create is translated like any call failure.
				var wcfMessage = DataRequestMessage.Create(id, context.OperationTimeout, request, context.Client);

				var responseMessage = call(wcfMessage);
				return responseMessage == null ? null : responseMessage.Stream;
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Async download for a typed request. The stream or null comes back after the awaited
		/// response.
		/// </summary>
		public static async ValueTask<Stream> ExecuteResponseMessageAsync<TRequest>(Func<DataRequestMessage, Task<StreamResponseMessage>> call, TRequest request, ClientCallContext context)
		{
			Guid id = Guid.NewGuid();

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			if (context.CancellationToken.CanBeCanceled)
			{
				context.CancellationToken.Register(Cancel, Tuple.Create(context, id));
			}

			try
			{
				var wcfMessage = DataRequestMessage.Create(id, context.OperationTimeout, request, context.Client);

				var responseMessage = await call(wcfMessage).ConfigureAwait(false);
				return responseMessage == null ? null : responseMessage.Stream;
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Bodiless request whose reply is a typed Message. WcfMessages.GetMessage turns the
		/// DataStreamResponseMessage into the result; unlike the stream-returning forms, there is
		/// no null check here.
		/// </summary>
		public static Message<TResponse> ExecuteResponseMessage<TResponse>(Func<EmptyRequestMessage, DataStreamResponseMessage> call, ClientCallContext context)
		{
			Guid id = Guid.NewGuid();

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			if (context.CancellationToken.CanBeCanceled)
			{
				context.CancellationToken.Register(Cancel, Tuple.Create(context, id));
			}

			try
			{
				var wcfMessage = new EmptyRequestMessage(id, context.OperationTimeout);

				// The delegate's response goes straight into GetMessage with the client, so any
				// null handling is up to GetMessage.
				return WcfMessages.GetMessage<TResponse>(call(wcfMessage), context.Client);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Async bodiless request with a typed Message reply. GetMessage runs on the awaited
		/// response inside try.
		/// </summary>
		public static async ValueTask<Message<TResponse>> ExecuteResponseMessageAsync<TResponse>(Func<EmptyRequestMessage, Task<DataStreamResponseMessage>> call, ClientCallContext context)
		{
			Guid id = Guid.NewGuid();

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			if (context.CancellationToken.CanBeCanceled)
			{
				context.CancellationToken.Register(Cancel, Tuple.Create(context, id));
			}

			try
			{
				var wcfMessage = new EmptyRequestMessage(id, context.OperationTimeout);

				return WcfMessages.GetMessage<TResponse>(await call(wcfMessage).ConfigureAwait(false), context.Client);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Typed request with a typed Message reply. The request is wrapped by
		/// DataRequestMessage.Create and the reply unpacked by GetMessage.
		/// </summary>
		public static Message<TResponse> ExecuteResponseMessage<TRequest, TResponse>(Func<DataRequestMessage, DataStreamResponseMessage> call, TRequest request, ClientCallContext context)
		{
			Guid id = Guid.NewGuid();

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			if (context.CancellationToken.CanBeCanceled)
			{
				context.CancellationToken.Register(Cancel, Tuple.Create(context, id));
			}

			try
			{
				var wcfMessage = DataRequestMessage.Create(id, context.OperationTimeout, request, context.Client);

				return WcfMessages.GetMessage<TResponse>(call(wcfMessage), context.Client);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Async typed request with a typed Message reply. The cancel hook stays attached after
		/// return, as in the other message forms.
		/// </summary>
		public static async ValueTask<Message<TResponse>> ExecuteResponseMessageAsync<TRequest, TResponse>(Func<DataRequestMessage, Task<DataStreamResponseMessage>> call, TRequest request, ClientCallContext context)
		{
			Guid id = Guid.NewGuid();

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			if (context.CancellationToken.CanBeCanceled)
			{
				context.CancellationToken.Register(Cancel, Tuple.Create(context, id));
			}

			try
			{
				var wcfMessage = DataRequestMessage.Create(id, context.OperationTimeout, request, context.Client);

				return WcfMessages.GetMessage<TResponse>(await call(wcfMessage).ConfigureAwait(false), context.Client);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Stream in, stream out. The request is a StreamRequestMessage, and the reply's Stream, or
		/// null, is returned.
		/// </summary>
		public static Stream ExecuteDuplexMessage(Func<StreamRequestMessage, StreamResponseMessage> call, Stream stream, ClientCallContext context)
		{
			Guid id = Guid.NewGuid();

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			if (context.CancellationToken.CanBeCanceled)
			{
				context.CancellationToken.Register(Cancel, Tuple.Create(context, id));
			}

			try
			{
				var wcfMessage = new StreamRequestMessage(id, context.OperationTimeout, stream);

				var responseMessage = call(wcfMessage);
				// A null reply yields a null stream rather than an exception.
				return responseMessage == null ? null : responseMessage.Stream;
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Async stream-in, stream-out call. The timeout is restored after the response message
		/// arrives.
		/// </summary>
		public static async ValueTask<Stream> ExecuteDuplexMessageAsync(Func<StreamRequestMessage, Task<StreamResponseMessage>> call, Stream stream, ClientCallContext context)
		{
			Guid id = Guid.NewGuid();

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			if (context.CancellationToken.CanBeCanceled)
			{
				context.CancellationToken.Register(Cancel, Tuple.Create(context, id));
			}

			try
			{
				var wcfMessage = new StreamRequestMessage(id, context.OperationTimeout, stream);

				var responseMessage = await call(wcfMessage).ConfigureAwait(false);
				return responseMessage == null ? null : responseMessage.Stream;
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Typed request plus stream in, stream out. The request message is built by
		/// DataStreamRequestMessage.Create.
		/// </summary>
		public static Stream ExecuteDuplexMessage<TRequest>(Func<DataStreamRequestMessage, StreamResponseMessage> call, TRequest request, Stream stream, ClientCallContext context)
		{
			Guid id = Guid.NewGuid();

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			if (context.CancellationToken.CanBeCanceled)
			{
				context.CancellationToken.Register(Cancel, Tuple.Create(context, id));
			}

			try
			{
				var wcfMessage = DataStreamRequestMessage.Create(id, context.OperationTimeout, request, stream, context.Client);

				var responseMessage = call(wcfMessage);
				return responseMessage == null ? null : responseMessage.Stream;
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Async typed request plus stream in, stream out. Cleanup covers only the timeout.
		/// </summary>
		public static async ValueTask<Stream> ExecuteDuplexMessageAsync<TRequest>(Func<DataStreamRequestMessage, Task<StreamResponseMessage>> call, TRequest request, Stream stream, ClientCallContext context)
		{
			Guid id = Guid.NewGuid();

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			if (context.CancellationToken.CanBeCanceled)
			{
				context.CancellationToken.Register(Cancel, Tuple.Create(context, id));
			}

			try
			{
				var wcfMessage = DataStreamRequestMessage.Create(id, context.OperationTimeout, request, stream, context.Client);

				var responseMessage = await call(wcfMessage).ConfigureAwait(false);
				return responseMessage == null ? null : responseMessage.Stream;
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Stream in, typed Message out, decoded by GetMessage with the client.
		/// </summary>
		public static Message<TResponse> ExecuteDuplexMessage<TResponse>(Func<StreamRequestMessage, DataStreamResponseMessage> call, Stream stream, ClientCallContext context)
		{
			Guid id = Guid.NewGuid();

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			if (context.CancellationToken.CanBeCanceled)
			{
				context.CancellationToken.Register(Cancel, Tuple.Create(context, id));
			}

			try
			{
				var wcfMessage = new StreamRequestMessage(id, context.OperationTimeout, stream);

				return WcfMessages.GetMessage<TResponse>(call(wcfMessage), context.Client);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Async stream in, typed Message out. GetMessage runs on the awaited response.
		/// </summary>
		public static async ValueTask<Message<TResponse>> ExecuteDuplexMessageAsync<TResponse>(Func<StreamRequestMessage, Task<DataStreamResponseMessage>> call, Stream stream, ClientCallContext context)
		{
			Guid id = Guid.NewGuid();

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			if (context.CancellationToken.CanBeCanceled)
			{
				context.CancellationToken.Register(Cancel, Tuple.Create(context, id));
			}

			try
			{
				var wcfMessage = new StreamRequestMessage(id, context.OperationTimeout, stream);

				return WcfMessages.GetMessage<TResponse>(await call(wcfMessage).ConfigureAwait(false), context.Client);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Typed request plus stream in, typed Message out. It is the fullest message form here,
		/// with a header object and payload streams in both directions.
		/// </summary>
		public static Message<TResponse> ExecuteDuplexMessage<TRequest, TResponse>(Func<DataStreamRequestMessage, DataStreamResponseMessage> call, TRequest request, Stream stream, ClientCallContext context)
		{
			Guid id = Guid.NewGuid();

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			if (context.CancellationToken.CanBeCanceled)
			{
				context.CancellationToken.Register(Cancel, Tuple.Create(context, id));
			}

			try
			{
				var wcfMessage = DataStreamRequestMessage.Create(id, context.OperationTimeout, request, stream, context.Client);

				return WcfMessages.GetMessage<TResponse>(call(wcfMessage), context.Client);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Async counterpart of the fullest message form. Decoding and translation both happen
		/// inside try after the await.
		/// </summary>
		public static async ValueTask<Message<TResponse>> ExecuteDuplexMessageAsync<TRequest, TResponse>(Func<DataStreamRequestMessage, Task<DataStreamResponseMessage>> call, TRequest request, Stream stream, ClientCallContext context)
		{
			Guid id = Guid.NewGuid();

			TimeSpan? previousOperationTimeout = null;

			if (context.OperationTimeout != null)
			{
				previousOperationTimeout = context.Client.Channel.OperationTimeout;
				context.Client.Channel.OperationTimeout = context.OperationTimeout.Value;
			}

			if (context.CancellationToken.CanBeCanceled)
			{
				context.CancellationToken.Register(Cancel, Tuple.Create(context, id));
			}

			try
			{
				var wcfMessage = DataStreamRequestMessage.Create(id, context.OperationTimeout, request, stream, context.Client);

				return WcfMessages.GetMessage<TResponse>(await call(wcfMessage).ConfigureAwait(false), context.Client);
			}
			catch (Exception excMain)
			{
				throw WcfUtils.TranslateFault(context, excMain);
			}
			finally
			{
				if (previousOperationTimeout != null)
				{
					context.Client.Channel.OperationTimeout = previousOperationTimeout.Value;
				}
			}
		}

		/// <summary>
		/// Callback for every cancellation registration in this class. state is always the
		/// Tuple&lt;ClientCallContext, Guid&gt; built at registration. It runs on whichever thread
		/// cancels the token, or synchronously inside Register if the token was already canceled.
		/// </summary>
		private static void Cancel(object state)
		{
			// The cast would fail on any other state shape; every Register call in this class
			// passes this tuple type.
			var t = (Tuple<ClientCallContext, Guid>)state;

			// The context supplies the client whose channel the request went through.
			ClientCallContext context = t.Item1;
			Guid id = t.Item2;

			// Canceling a token after the channel has been disposed does nothing. Otherwise the
			// client is cast to IWcfClient, and S_CancelRequest receives the id the call was
			// registered under.
			if (!context.Client.Channel.IsDisposed)
			{
				((IWcfClient)context.Client).S_CancelRequest(id);
			}
		}

	}
}
