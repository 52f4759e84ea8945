/*
 * Wraps every kind of client call in a retry loop. Each overload gets a settings object from
 * RequestHandler.GetSettings once, then hands each attempt to the matching CallHandler base
 * method. When an attempt throws, the settings decide whether to run it again. If settings are
 * absent or decline, the exception goes to Provider.OnError with the call context and the method
 * returns normally, giving null for stream overloads. Synchronous overloads ask settings.Handle
 * and asynchronous ones await settings.HandleAsync; overloads differ only in delegate shape and in
 * how many arguments, at most five, they forward unchanged to each attempt.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace SelroLia.DOCs.RPC.Client
{
    public partial class RetryCallHandler : CallHandler
    {
        /// <summary>
        /// Takes the provider that receives every exception a retry does not absorb; each overload
        /// passes the failing exception and the call context to Provider.OnError.
        /// </summary>
        public RetryCallHandler(CallHandlerProvider provider)
        {
            // A null provider is rejected here, so for an instance built through this constructor
            // the OnError calls in the catch blocks never meet a null Provider.
            Provider = provider ?? throw new ArgumentNullException(nameof(provider));
        }

        /// <summary>
        /// Set only at construction; one provider serves every call on this instance, whichever
        /// overload handles it.
        /// </summary>
        public CallHandlerProvider Provider { get; }

        /// <summary>
        /// Runs a parameterless action with retries. Example: if settings.Handle returns true for
        /// the first failure and false for the second, base.Handle runs twice and OnError gets the
        /// second exception. If the first attempt succeeds, neither settings nor OnError is
        /// touched.
        /// </summary>
        public override void Handle(Action request, ClientCallContext context)
        {
            // Settings are looked up once per call, before the first attempt, so every retry of
            // this call asks the same settings object; changes made to the context during an
            // attempt cause no new lookup.
            var settings = RequestHandler.GetSettings(this, context);

            // The loop keeps no counter of its own and ends only through a break after success or
            // after OnError, so the number of attempts depends entirely on what settings.Handle
            // returns.
            while (true)
            {
                try
                {
                    // Each pass repeats the whole base call with the same request and context;
                    // nothing left over from a failed attempt is reset here.
                    base.Handle(request, context);

                    // Success leaves at once, so a call that succeeds runs no settings or provider
                    // method.
                    break;
                }
                catch (Exception e)
                {
                    // The null-conditional call yields null when no settings were found, and null
                    // == true is false, so missing settings mean no retry. An exception thrown by
                    // Handle itself escapes the catch block and leaves the method without reaching
                    // OnError.
                    if (settings?.Handle(e) == true)
                        continue;

                    // Reached only with the exception of the last attempt; exceptions from
                    // earlier, retried attempts go only to settings.Handle. If OnError throws,
                    // that exception propagates to the caller.
                    Provider.OnError(e, context);

                    // The caught exception is not rethrown, so the caller sees a normal return
                    // unless OnError itself throws.
                    break;
                }
            }
        }

        /// <summary>
        /// Same loop as the parameterless action, but the action receives the call context. Every
        /// attempt gets the identical context instance, so values an attempt writes on it are still
        /// there when the next attempt starts.
        /// </summary>
        public override void Handle(Action<ClientCallContext> request, ClientCallContext context)
        {
            var settings = RequestHandler.GetSettings(this, context);

            while (true)
            {
                try
                {
                    base.Handle(request, context);

                    break;
                }
                catch (Exception e)
                {
                    if (settings?.Handle(e) == true)
                        continue;

                    Provider.OnError(e, context);

                    break;
                }
            }
        }

        /// <summary>
        /// Asynchronous form for a Task-returning delegate. After OnError handles a final failure,
        /// the returned Task completes successfully, so awaiting callers see no exception unless
        /// OnError throws.
        /// </summary>
        public override async Task HandleAsync(Func<Task> request, ClientCallContext context)
        {
            // This is an async method, so an exception from GetSettings ends up in the returned
            // Task before the loop starts, and neither settings nor OnError sees it.
            var settings = RequestHandler.GetSettings(this, context);

            // do/while(true) acts like the while(true) loops of the synchronous overloads: the
            // body runs at least once and exits only through break.
            do {
                try
                {
                    // ConfigureAwait(false) means the code after each attempt need not resume on a
                    // captured synchronization context, so retries and the OnError call may run on
                    // a thread other than the caller's.
                    await base.HandleAsync(request, context).ConfigureAwait(false);

                    break;
                }
                catch (Exception e)
                {
                    // The && short-circuits, so HandleAsync is never called when settings are
                    // null; this check does the job of the ?. in the synchronous overloads.
                    // Cancellation exceptions are caught like any other, so whether a cancelled
                    // attempt is retried also depends on settings.
                    if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
                        continue;

                    // OnError is called synchronously and not awaited; the returned task completes
                    // as soon as it returns.
                    Provider.OnError(e, context);

                    break;
                }
			} while (true);
        }

        /// <summary>
        /// ValueTask form of the parameterless async call. Retries follow the Task overload above,
        /// and each attempt gets a fresh ValueTask from a new base call.
        /// </summary>
        public override async ValueTask HandleAsync(Func<ValueTask> request, ClientCallContext context)
        {
            var settings = RequestHandler.GetSettings(this, context);

            do
            {
                try
                {
                    // Each ValueTask is awaited exactly once and then dropped; a retry never
                    // awaits an old one again.
                    await base.HandleAsync(request, context).ConfigureAwait(false);

                    break;
                }
                catch (Exception e)
                {
                    if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
                        continue;

                    Provider.OnError(e, context);

                    break;
                }
            } while (true);
        }

        /// <summary>
        /// Context-receiving ValueTask form: one context object goes into every attempt and, after
        /// a declined retry, into OnError.
        /// </summary>
        public override async ValueTask HandleAsync(Func<ClientCallContext, ValueTask> request, ClientCallContext context)
        {
            var settings = RequestHandler.GetSettings(this, context);

            do
            {
                try
                {
                    await base.HandleAsync(request, context).ConfigureAwait(false);

                    break;
                }
                catch (Exception e)
                {
                    if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
                        continue;

                    Provider.OnError(e, context);

                    break;
                }
            } while (true);
        }

        /// <summary>
        /// Returns the stream from the first attempt that completes without throwing. If a failure
        /// is not retried, OnError is called and the caller gets null instead of an exception, so a
        /// null result is how a caller learns the call failed.
        /// </summary>
        public override Stream HandleStream(Func<ClientCallContext, Stream> request, ClientCallContext context)
        {
            var settings = RequestHandler.GetSettings(this, context);

            while (true)
            {
                try
                {
                    // A successful attempt returns straight out of the loop, so the break below is
                    // reached only on the error path.
                    return base.HandleStream(request, context);
                }
                catch (Exception e)
                {
                    // Example: if settings return true twice and then false, the base handler is
                    // asked for a stream three times; all three attempts threw, so no stream
                    // reaches the caller and the result is null.
                    if (settings?.Handle(e) == true)
                        continue;

                    Provider.OnError(e, context);

                    break;
                }
            }

            // Reached only through the break after OnError; this null is the result of a call
            // whose last attempt failed.
            return null;
        }

        /// <summary>
        /// Asynchronous stream form: returns the awaited result of the first successful attempt,
        /// and a final failure yields null when awaited rather than a faulted ValueTask.
        /// </summary>
        public override async ValueTask<Stream> HandleStreamAsync(Func<ClientCallContext, ValueTask<Stream>> request, ClientCallContext context)
        {
            var settings = RequestHandler.GetSettings(this, context);

            do
            {
                try
                {
                    // The await sits inside the try, so both a synchronous throw from the base
                    // call and a fault of the returned ValueTask are caught and offered to
                    // settings.
                    return await base.HandleStreamAsync(request, context).ConfigureAwait(false);
                }
				catch (Exception e)
				{
                    if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
                        continue;

                    Provider.OnError(e, context);

                    break;
                }
			} while (true);

            // Reached only after OnError; awaiting callers receive null.
            return null;
        }

        /// <summary>
        /// One-parameter action: param1 is forwarded unchanged to every attempt. For a reference
        /// type it is the same object each time, so a change a failed attempt makes to it is
        /// visible to the retry.
        /// </summary>
        public override void Handle<T1>(Action<T1> request, T1 param1, ClientCallContext context)
        {
            var settings = RequestHandler.GetSettings(this, context);

            while (true)
            {
                try
                {
                    base.Handle(request, param1, context);

                    break;
                }
                catch (Exception e)
                {
                    if (settings?.Handle(e) == true)
                        continue;

                    Provider.OnError(e, context);

                    break;
                }
            }
        }

        /// <summary>
        /// Joins the forwarded param1 with the context-receiving delegate shape; the settings
        /// lookup, loop and OnError path match the parameterless context overload.
        /// </summary>
        public override void Handle<T1>(Action<T1, ClientCallContext> request, T1 param1, ClientCallContext context)
        {
            var settings = RequestHandler.GetSettings(this, context);

            while (true)
            {
                try
                {
                    base.Handle(request, param1, context);

                    break;
                }
                catch (Exception e)
                {
                    if (settings?.Handle(e) == true)
                        continue;

                    Provider.OnError(e, context);

                    break;
                }
            }
        }

        /// <summary>
        /// Task form with one forwarded argument. param1 is a parameter of this method, so the
        /// value passed in stays the same for all attempts even if the caller's variable changes
        /// after the call starts.
        /// </summary>
        public override async Task HandleAsync<T1>(Func<T1, Task> request, T1 param1, ClientCallContext context)
        {
            var settings = RequestHandler.GetSettings(this, context);

            do
            {
                try
                {
                    // Awaiting the base call inside the try, rather than handing its task back, is
                    // what lets a faulted attempt reach this catch block.
                    await base.HandleAsync(request, param1, context).ConfigureAwait(false);

                    break;
                }
                catch (Exception e)
                {
                    if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
                        continue;

                    Provider.OnError(e, context);

                    break;
                }
			} while (true);
        }

        /// <summary>
        /// ValueTask form with one forwarded argument; it differs from the Task overload only in
        /// the awaitable returned to the caller.
        /// </summary>
        public override async ValueTask HandleAsync<T1>(Func<T1, ValueTask> request, T1 param1, ClientCallContext context)
        {
            var settings = RequestHandler.GetSettings(this, context);

            do
            {
                try
                {
                    await base.HandleAsync(request, param1, context).ConfigureAwait(false);

                    break;
                }
                catch (Exception e)
                {
                    // When HandleAsync returns true, the next attempt starts as soon as it
                    // completes; the loop adds no delay, so any wait between attempts has to
                    // happen inside HandleAsync.
                    if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
                        continue;

                    Provider.OnError(e, context);

                    break;
                }
            } while (true);
        }

        /// <summary>
        /// Context-receiving ValueTask form with one forwarded argument; the final exception is
        /// paired with the same context the failed attempt received.
        /// </summary>
        public override async ValueTask HandleAsync<T1>(Func<T1, ClientCallContext, ValueTask> request, T1 param1, ClientCallContext context)
        {
            var settings = RequestHandler.GetSettings(this, context);

            do
            {
                try
                {
                    await base.HandleAsync(request, param1, context).ConfigureAwait(false);

                    break;
                }
                catch (Exception e)
                {
                    if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
                        continue;

                    Provider.OnError(e, context);

                    break;
                }
            } while (true);
        }

        /// <summary>
        /// Synchronous stream form with one argument: returns the first successful stream or, after
        /// OnError, null.
        /// </summary>
        public override Stream HandleStream<T1>(Func<T1, ClientCallContext, Stream> request, T1 param1, ClientCallContext context)
        {
            var settings = RequestHandler.GetSettings(this, context);

            while (true)
            {
                try
                {
                    return base.HandleStream(request, param1, context);
                }
                catch (Exception e)
                {
                    // If the settings lookup returned null, this is false on the first failure, so
                    // without settings the base call runs exactly once.
                    if (settings?.Handle(e) == true)
                        continue;

                    Provider.OnError(e, context);

                    break;
                }
            }

            return null;
        }

        /// <summary>
        /// Async stream form with one forwarded argument; failures the settings decline resolve to
        /// null, as in the parameterless version.
        /// </summary>
        public override async ValueTask<Stream> HandleStreamAsync<T1>(Func<T1, ClientCallContext, ValueTask<Stream>> request, T1 param1, ClientCallContext context)
        {
            var settings = RequestHandler.GetSettings(this, context);

            do
            {
                try
                {
                    return await base.HandleStreamAsync(request, param1, context).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    // Example: settings that answer false on the first failure give one attempt,
                    // one OnError call and a null result.
                    if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
                        continue;

                    Provider.OnError(e, context);

                    break;
                }
            } while (true);

            return null;
        }

        /// <summary>
        /// Two-argument action: param1 and param2 go to every attempt in the same order, with
        /// nothing re-evaluated between attempts.
        /// </summary>
        public override void Handle<T1, T2>(Action<T1, T2> request, T1 param1, T2 param2, ClientCallContext context)
        {
            var settings = RequestHandler.GetSettings(this, context);

            while (true)
            {
                try
                {
                    base.Handle(request, param1, param2, context);

                    break;
                }
                catch (Exception e)
                {
                    if (settings?.Handle(e) == true)
                        continue;

                    Provider.OnError(e, context);

                    break;
                }
            }
        }

        /// <summary>
        /// Two-argument action with context; every retry reuses the same three values.
        /// </summary>
        public override void Handle<T1, T2>(Action<T1, T2, ClientCallContext> request, T1 param1, T2 param2, ClientCallContext context)
        {
            var settings = RequestHandler.GetSettings(this, context);

            while (true)
            {
                try
                {
                    base.Handle(request, param1, param2, context);

                    break;
                }
                catch (Exception e)
                {
                    if (settings?.Handle(e) == true)
                        continue;

                    Provider.OnError(e, context);

                    break;
                }
            }
        }

        /// <summary>
        /// Task form for two forwarded arguments; once OnError returns after a final failure, the
        /// returned Task completes rather than faulting.
        /// </summary>
        public override async Task HandleAsync<T1, T2>(Func<T1, T2, Task> request, T1 param1, T2 param2, ClientCallContext context)
        {
            var settings = RequestHandler.GetSettings(this, context);

            do
            {
                try
                {
                    await base.HandleAsync(request, param1, param2, context).ConfigureAwait(false);

                    break;
                }
                catch (Exception e)
                {
                    if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
                        continue;

                    Provider.OnError(e, context);

                    break;
                }
			} while (true);
        }

        /// <summary>
        /// ValueTask form for two arguments; the retry decision again comes from the awaited
        /// settings.HandleAsync.
        /// </summary>
        public override async ValueTask HandleAsync<T1, T2>(Func<T1, T2, ValueTask> request, T1 param1, T2 param2, ClientCallContext context)
        {
            var settings = RequestHandler.GetSettings(this, context);

            do
            {
                try
                {
                    await base.HandleAsync(request, param1, param2, context).ConfigureAwait(false);

                    break;
                }
                catch (Exception e)
                {
                    if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
                        continue;

                    Provider.OnError(e, context);

                    break;
                }
            } while (true);
        }

        /// <summary>
        /// Context-receiving ValueTask form with two arguments; the context is forwarded after both
        /// arguments.
        /// </summary>
        public override async ValueTask HandleAsync<T1, T2>(Func<T1, T2, ClientCallContext, ValueTask> request, T1 param1, T2 param2, ClientCallContext context)
        {
            var settings = RequestHandler.GetSettings(this, context);

            do
            {
                try
                {
                    await base.HandleAsync(request, param1, param2, context).ConfigureAwait(false);

                    break;
                }
                catch (Exception e)
                {
                    if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
                        continue;

                    Provider.OnError(e, context);

                    break;
                }
            } while (true);
        }

        /// <summary>
        /// Stream form with two arguments; a null return means the last attempt failed and OnError
        /// has already seen its exception.
        /// </summary>
        public override Stream HandleStream<T1, T2>(Func<T1, T2, ClientCallContext, Stream> request, T1 param1, T2 param2, ClientCallContext context)
        {
            var settings = RequestHandler.GetSettings(this, context);

            while (true)
            {
                try
                {
                    return base.HandleStream(request, param1, param2, context);
                }
                catch (Exception e)
                {
                    if (settings?.Handle(e) == true)
                        continue;

                    Provider.OnError(e, context);

                    break;
                }
            }

            return null;
        }

        /// <summary>
        /// Async stream form with two arguments; the stream returned comes only from the attempt
        /// that succeeded, since earlier attempts threw before yielding one.
        /// </summary>
        public override async ValueTask<Stream> HandleStreamAsync<T1, T2>(Func<T1, T2, ClientCallContext, ValueTask<Stream>> request, T1 param1, T2 param2, ClientCallContext context)
        {
            var settings = RequestHandler.GetSettings(this, context);

            do
            {
                try
                {
                    return await base.HandleStreamAsync(request, param1, param2, context).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
                        continue;

                    Provider.OnError(e, context);

                    break;
                }
            } while (true);

            return null;
        }

        /// <summary>
        /// Three-argument action retried the same way; all three arguments are reused exactly as
        /// passed.
        /// </summary>
        public override void Handle<T1, T2, T3>(Action<T1, T2, T3> request, T1 param1, T2 param2, T3 param3, ClientCallContext context)
        {
            var settings = RequestHandler.GetSettings(this, context);

            while (true)
            {
                try
                {
                    base.Handle(request, param1, param2, param3, context);

                    break;
                }
                catch (Exception e)
                {
                    if (settings?.Handle(e) == true)
                        continue;

                    Provider.OnError(e, context);

                    break;
                }
            }
        }

        /// <summary>
        /// Three-argument action plus context; the context goes both to the base call and, on a
        /// declined failure, to OnError.
        /// </summary>
        public override void Handle<T1, T2, T3>(Action<T1, T2, T3, ClientCallContext> request, T1 param1, T2 param2, T3 param3, ClientCallContext context)
        {
            var settings = RequestHandler.GetSettings(this, context);

            while (true)
            {
                try
                {
                    base.Handle(request, param1, param2, param3, context);

                    break;
                }
                catch (Exception e)
                {
                    if (settings?.Handle(e) == true)
                        continue;

                    Provider.OnError(e, context);

                    break;
                }
            }
        }

        /// <summary>
        /// Task form with three arguments; settings are consulted asynchronously between attempts.
        /// </summary>
        public override async Task HandleAsync<T1, T2, T3>(Func<T1, T2, T3, Task> request, T1 param1, T2 param2, T3 param3, ClientCallContext context)
        {
            var settings = RequestHandler.GetSettings(this, context);

            do
            {
                try
                {
                    await base.HandleAsync(request, param1, param2, param3, context).ConfigureAwait(false);

                    break;
                }
                catch (Exception e)
                {
                    if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
                        continue;

                    Provider.OnError(e, context);

                    break;
                }
			} while (true);
        }

        public override async ValueTask HandleAsync<T1, T2, T3>(Func<T1, T2, T3, ValueTask> request, T1 param1, T2 param2, T3 param3, ClientCallContext context)
        {
            var settings = RequestHandler.GetSettings(this, context);

            do
            {
                try
                {
                    await base.HandleAsync(request, param1, param2, param3, context).ConfigureAwait(false);

                    break;
                }
                catch (Exception e)
                {
                    if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
                        continue;

                    Provider.OnError(e, context);

                    break;
                }
            } while (true);
        }

        /// <summary>
        /// ValueTask form with three arguments whose delegate also receives the context.
        /// </summary>
        public override async ValueTask HandleAsync<T1, T2, T3>(Func<T1, T2, T3, ClientCallContext, ValueTask> request, T1 param1, T2 param2, T3 param3, ClientCallContext context)
        {
            var settings = RequestHandler.GetSettings(this, context);

            do
            {
                try
                {
                    await base.HandleAsync(request, param1, param2, param3, context).ConfigureAwait(false);

                    break;
                }
                catch (Exception e)
                {
                    if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
                        continue;

                    Provider.OnError(e, context);

                    break;
                }
            } while (true);
        }

        /// <summary>
        /// Three-argument stream form; a declined failure gives a null stream, never a thrown
        /// exception, unless settings or OnError throw.
        /// </summary>
        public override Stream HandleStream<T1, T2, T3>(Func<T1, T2, T3, ClientCallContext, Stream> request, T1 param1, T2 param2, T3 param3, ClientCallContext context)
        {
            var settings = RequestHandler.GetSettings(this, context);

            while (true)
            {
                try
                {
                    return base.HandleStream(request, param1, param2, param3, context);
                }
                catch (Exception e)
                {
                    if (settings?.Handle(e) == true)
                        continue;

                    Provider.OnError(e, context);

                    break;
                }
            }

            return null;
        }

        public override async ValueTask<Stream> HandleStreamAsync<T1, T2, T3>(Func<T1, T2, T3, ClientCallContext, ValueTask<Stream>> request, T1 param1, T2 param2, T3 param3, ClientCallContext context)
        {
            var settings = RequestHandler.GetSettings(this, context);

            do
            {
                try
                {
                    return await base.HandleStreamAsync(request, param1, param2, param3, context).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
                        continue;

                    Provider.OnError(e, context);

                    break;
                }
            } while (true);

            return null;
        }

        /// <summary>
        /// Four-argument action; the delegate and its arguments are handed to the base handler
        /// rather than called here.
        /// </summary>
        public override void Handle<T1, T2, T3, T4>(Action<T1, T2, T3, T4> request, T1 param1, T2 param2, T3 param3, T4 param4, ClientCallContext context)
        {
            var settings = RequestHandler.GetSettings(this, context);

            while (true)
            {
                try
                {
                    base.Handle(request, param1, param2, param3, param4, context);

                    break;
                }
                catch (Exception e)
                {
                    if (settings?.Handle(e) == true)
                        continue;

                    Provider.OnError(e, context);

                    break;
                }
            }
        }

        public override void Handle<T1, T2, T3, T4>(Action<T1, T2, T3, T4, ClientCallContext> request, T1 param1, T2 param2, T3 param3, T4 param4, ClientCallContext context)
        {
            var settings = RequestHandler.GetSettings(this, context);

            while (true)
            {
                try
                {
                    base.Handle(request, param1, param2, param3, param4, context);

                    break;
                }
                catch (Exception e)
                {
                    if (settings?.Handle(e) == true)
                        continue;

                    Provider.OnError(e, context);

                    break;
                }
            }
        }

        /// <summary>
        /// Task form with four arguments; an exception from the awaited HandleAsync leaves the
        /// method through the returned Task, and OnError is skipped.
        /// </summary>
        public override async Task HandleAsync<T1, T2, T3, T4>(Func<T1, T2, T3, T4, Task> request, T1 param1, T2 param2, T3 param3, T4 param4, ClientCallContext context)
        {
            var settings = RequestHandler.GetSettings(this, context);

            do
            {
                try
                {
                    await base.HandleAsync(request, param1, param2, param3, param4, context).ConfigureAwait(false);

                    break;
                }
                catch (Exception e)
                {
                    if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
                        continue;

                    Provider.OnError(e, context);

                    break;
                }
			} while (true);
        }

        public override async ValueTask HandleAsync<T1, T2, T3, T4>(Func<T1, T2, T3, T4, ValueTask> request, T1 param1, T2 param2, T3 param3, T4 param4, ClientCallContext context)
        {
            var settings = RequestHandler.GetSettings(this, context);

            do
            {
                try
                {
                    await base.HandleAsync(request, param1, param2, param3, param4, context).ConfigureAwait(false);

                    break;
                }
                catch (Exception e)
                {
                    if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
                        continue;

                    Provider.OnError(e, context);

                    break;
                }
            } while (true);
        }

        public override async ValueTask HandleAsync<T1, T2, T3, T4>(Func<T1, T2, T3, T4, ClientCallContext, ValueTask> request, T1 param1, T2 param2, T3 param3, T4 param4, ClientCallContext context)
        {
            var settings = RequestHandler.GetSettings(this, context);

            do
            {
                try
                {
                    await base.HandleAsync(request, param1, param2, param3, param4, context).ConfigureAwait(false);

                    break;
                }
                catch (Exception e)
                {
                    if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
                        continue;

                    Provider.OnError(e, context);

                    break;
                }
            } while (true);
        }

        /// <summary>
        /// Four-argument stream form; no synchronous stream overload returns a stream once the
        /// settings have declined a retry.
        /// </summary>
        public override Stream HandleStream<T1, T2, T3, T4>(Func<T1, T2, T3, T4, ClientCallContext, Stream> request, T1 param1, T2 param2, T3 param3, T4 param4, ClientCallContext context)
        {
            var settings = RequestHandler.GetSettings(this, context);

            while (true)
            {
                try
                {
                    return base.HandleStream(request, param1, param2, param3, param4, context);
                }
                catch (Exception e)
                {
                    if (settings?.Handle(e) == true)
                        continue;

                    Provider.OnError(e, context);

                    break;
                }
            }

            return null;
        }

        public override async ValueTask<Stream> HandleStreamAsync<T1, T2, T3, T4>(Func<T1, T2, T3, T4, ClientCallContext, ValueTask<Stream>> request, T1 param1, T2 param2, T3 param3, T4 param4, ClientCallContext context)
        {
            var settings = RequestHandler.GetSettings(this, context);

            do
            {
                try
                {
                    return await base.HandleStreamAsync(request, param1, param2, param3, param4, context).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
                        continue;

                    Provider.OnError(e, context);

                    break;
                }
            } while (true);

            return null;
        }

        /// <summary>
        /// Five-argument action, retried with the same settings object for the whole call.
        /// </summary>
        public override void Handle<T1, T2, T3, T4, T5>(Action<T1, T2, T3, T4, T5> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, ClientCallContext context)
        {
            var settings = RequestHandler.GetSettings(this, context);

            while (true)
            {
                try
                {
                    base.Handle(request, param1, param2, param3, param4, param5, context);

                    break;
                }
                catch (Exception e)
                {
                    // If Handle throws while judging an exception, its exception replaces the
                    // original, leaves the method, and OnError is skipped.
                    if (settings?.Handle(e) == true)
                        continue;

                    Provider.OnError(e, context);

                    break;
                }
            }
        }

        /// <summary>
        /// Five-argument action with context: six values go to the base call on every attempt.
        /// </summary>
        public override void Handle<T1, T2, T3, T4, T5>(Action<T1, T2, T3, T4, T5, ClientCallContext> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, ClientCallContext context)
        {
            var settings = RequestHandler.GetSettings(this, context);

            while (true)
            {
                try
                {
                    base.Handle(request, param1, param2, param3, param4, param5, context);

                    break;
                }
                catch (Exception e)
                {
                    if (settings?.Handle(e) == true)
                        continue;

                    Provider.OnError(e, context);

                    break;
                }
            }
        }

        /// <summary>
        /// Task form with five arguments; the returned Task completes the same way whether an
        /// attempt succeeded or OnError handled the final failure.
        /// </summary>
        public override async Task HandleAsync<T1, T2, T3, T4, T5>(Func<T1, T2, T3, T4, T5, Task> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, ClientCallContext context)
        {
            var settings = RequestHandler.GetSettings(this, context);

            do
            {
                try
                {
                    await base.HandleAsync(request, param1, param2, param3, param4, param5, context).ConfigureAwait(false);

                    break;
                }
                catch (Exception e)
                {
                    // Retries stop only when this returns false; a HandleAsync that always returns
                    // true keeps the method running for as long as the base call keeps throwing.
                    if (settings != null && await settings.HandleAsync(e).ConfigureAwait(false))
                        continue;

                    // This is the same context reference every attempt received; the method makes
                    // no per-attempt copy.
                    Provider.OnError(e, context);

                    break;
                }
			} while (true);
        }
    }
}
