/*
 * Wraps each call shape of the base call handler with a logging record. Each override builds a
 * LogData from the provider's logger, the call context and the string forms of the call's typed
 * arguments, then runs the matching base overload. If that call throws, the exception is stored on
 * the record and rethrown, and Finish is called on the record whether the call succeeded or
 * failed. The overloads differ only in how many typed arguments they take (zero to six), whether
 * the request also receives the ClientCallContext, and whether it is synchronous, Task-based,
 * ValueTask-based or returns a Stream. The handler keeps no per-call state of its own; each call
 * owns its own LogData.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace SelroLia.DOCs.RPC.Client
{
    public partial class LoggingCallHandler : RetryCallHandler
    {
        /// <summary>
        /// The provider is only handed to the base class. Every override later reads
        /// Provider.Logger at call time, so the logger is looked up per call rather than captured
        /// here.
        /// </summary>
        public LoggingCallHandler(CallHandlerProvider provider) : base(provider)
        {
        }

        /// <summary>
        /// Parameterless action. LogData receives null rather than an empty array for its argument
        /// list, as does every overload here that takes no typed arguments.
        /// </summary>
        public override void Handle(Action request, ClientCallContext context)
        {
            // Created outside the try. If building the record throws, the request is never sent
            // and neither the catch nor Finish runs.
            var logData = new LogData(Provider.Logger, context, null);
            try
            {
                // Everything the base handler does for this call, however long it takes, happens
                // between the LogData constructor and Finish.
                base.Handle(request, context);
            }
            catch (Exception e)
            {
                // The exception is stored before rethrowing so that Finish, which runs afterwards
                // in the finally, is called on a record that carries the failure. On success this
                // code leaves the property unset.
                logData.Exception = e;
                // A bare throw rethrows the same exception with its original stack trace, so
                // logging neither swallows nor replaces a failure.
                throw;
            }
            finally
            {
                // Runs once per call on both paths, after the catch block, so the record is closed
                // even while the exception propagates.
                logData.Finish();
            }
        }

        /// <summary>
        /// Same flow as the parameterless action, but the request itself takes the context. The
        /// context reference given to LogData is the same one passed to the base.
        /// </summary>
        public override void Handle(Action<ClientCallContext> request, ClientCallContext context)
        {
            var logData = new LogData(Provider.Logger, context, null);
            try
            {
                base.Handle(request, context);
            }
            catch (Exception e)
            {
                logData.Exception = e;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// Task-returning request. The await sits inside the try, so a fault or cancellation of the
        /// returned task is caught here, not only exceptions thrown before the task is returned.
        /// </summary>
        public override async Task HandleAsync(Func<Task> request, ClientCallContext context)
        {
            var logData = new LogData(Provider.Logger, context, null);
            try
            {
                // With ConfigureAwait(false), the continuation (including the catch and Finish)
                // may run on a thread-pool thread instead of the caller's synchronization context.
                await base.HandleAsync(request, context).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // catch (Exception) also catches OperationCanceledException, so a cancelled call
                // is stored on the LogData the same way as a failed one.
                logData.Exception = e;
                throw;
            }
            finally
            {
                // In async overloads Finish waits until the awaited call completes. The record
                // therefore spans the whole asynchronous operation, not just the part before the
                // first await.
                logData.Finish();
            }
        }

        /// <summary>
        /// ValueTask variant. The ValueTask from the base is awaited once and never stored, since a
        /// ValueTask may be consumed only a single time.
        /// </summary>
        public override async ValueTask HandleAsync(Func<ValueTask> request, ClientCallContext context)
        {
            var logData = new LogData(Provider.Logger, context, null);
            try
            {
                await base.HandleAsync(request, context).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                logData.Exception = e;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// ValueTask request that receives the context. Being async, this method's own ValueTask
        /// completes only after Finish has run.
        /// </summary>
        public override async ValueTask HandleAsync(Func<ClientCallContext, ValueTask> request, ClientCallContext context)
        {
            var logData = new LogData(Provider.Logger, context, null);
            try
            {
                await base.HandleAsync(request, context).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                logData.Exception = e;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// Synchronous stream. Finish runs as soon as the base returns the Stream, so the logged
        /// span covers obtaining the stream, not reading from it or disposing it.
        /// </summary>
        public override Stream HandleStream(Func<ClientCallContext, Stream> request, ClientCallContext context)
        {
            var logData = new LogData(Provider.Logger, context, null);
            try
            {
                // An exception raised later, while the caller reads the returned stream, happens
                // outside this try and is not stored on this LogData.
                return base.HandleStream(request, context);
            }
            catch (Exception e)
            {
                logData.Exception = e;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// Asynchronous stream. The record closes once the awaited ValueTask yields the Stream. The
        /// stream goes back to the caller unread, and its later use is not covered.
        /// </summary>
        public override async ValueTask<Stream> HandleStreamAsync(Func<ClientCallContext, ValueTask<Stream>> request,
            ClientCallContext context)
        {
            var logData = new LogData(Provider.Logger, context, null);
            try
            {
                // Using return await, rather than returning the ValueTask directly, keeps
                // completion inside the try so that faults are stored before Finish.
                return await base.HandleStreamAsync(request, context).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                logData.Exception = e;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// From here on, each overload passes the string forms of its typed arguments, in parameter
        /// order, as an array whose length equals the argument count. With one argument, that is a
        /// one-element array.
        /// </summary>
        public override void Handle<T1>(Action<T1> request, T1 param1, ClientCallContext context)
        {
            // The ?. operator turns a null reference argument into a null entry instead of
            // throwing. For an int argument of 7, the entry is "7". ToString runs before the
            // request, so the entry reflects the argument as it was at call time.
            var logData = new LogData(Provider.Logger, context, new[] { param1?.ToString() });
            try
            {
                base.Handle(request, param1, context);
            }
            catch (Exception e)
            {
                logData.Exception = e;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// One argument plus a request that takes the context. The context is not among the
        /// argument strings; it goes to LogData as a separate parameter.
        /// </summary>
        public override void Handle<T1>(Action<T1, ClientCallContext> request, T1 param1, ClientCallContext context)
        {
            // If an argument's ToString throws, the call stops here, before the try. base.Handle
            // is never reached and Finish is never called.
            var logData = new LogData(Provider.Logger, context, new[] { param1?.ToString() });
            try
            {
                base.Handle(request, param1, context);
            }
            catch (Exception e)
            {
                logData.Exception = e;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// Task-based one-argument call. The argument string is computed before the task starts, so
        /// changes the request later makes to a mutable argument do not alter the logged string.
        /// </summary>
        public override async Task HandleAsync<T1>(Func<T1, Task> request, T1 param1, ClientCallContext context)
        {
            var logData = new LogData(Provider.Logger, context, new[] { param1?.ToString() });
            try
            {
                // param1 is forwarded unchanged. Overload resolution selects the base overload by
                // the Func<T1, Task> delegate type.
                await base.HandleAsync(request, param1, context).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                logData.Exception = e;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// ValueTask one-argument call without the context in the request. An exception is stored
        /// only if it propagates to this method; anything the base catches and handles itself
        /// leaves Exception unset.
        /// </summary>
        public override async ValueTask HandleAsync<T1>(Func<T1, ValueTask> request, T1 param1,
            ClientCallContext context)
        {
            var logData = new LogData(Provider.Logger, context, new[] { param1?.ToString() });
            try
            {
                await base.HandleAsync(request, param1, context).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                logData.Exception = e;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// The request receives both the argument and the context. The context is handed to LogData
        /// and also forwarded to the base.
        /// </summary>
        public override async ValueTask HandleAsync<T1>(Func<T1, ClientCallContext, ValueTask> request, T1 param1,
            ClientCallContext context)
        {
            var logData = new LogData(Provider.Logger, context, new[] { param1?.ToString() });
            try
            {
                await base.HandleAsync(request, param1, context).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                logData.Exception = e;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// One-argument stream call. As with the parameterless stream overload, the record ends
        /// when the Stream object is returned.
        /// </summary>
        public override Stream HandleStream<T1>(Func<T1, ClientCallContext, Stream> request, T1 param1,
            ClientCallContext context)
        {
            var logData = new LogData(Provider.Logger, context, new[] { param1?.ToString() });
            try
            {
                return base.HandleStream(request, param1, context);
            }
            catch (Exception e)
            {
                logData.Exception = e;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// Async one-argument stream call. A failure to produce the stream is stored and rethrown,
        /// while a successful result is returned with Exception left unset.
        /// </summary>
        public override async ValueTask<Stream> HandleStreamAsync<T1>(Func<T1, ClientCallContext, ValueTask<Stream>> request, T1 param1,
            ClientCallContext context)
        {
            var logData = new LogData(Provider.Logger, context, new[] { param1?.ToString() });
            try
            {
                return await base.HandleStreamAsync(request, param1, context).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                logData.Exception = e;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// Two arguments. For example, Handle&lt;int, string&gt;(request, 5, null, context) builds
        /// { "5", null }. Positions are kept, so the second entry still belongs to param2.
        /// </summary>
        public override void Handle<T1, T2>(Action<T1, T2> request, T1 param1, T2 param2, ClientCallContext context)
        {
            var logData = new LogData(Provider.Logger, context, new[] { param1?.ToString(), param2?.ToString() });
            try
            {
                base.Handle(request, param1, param2, context);
            }
            catch (Exception e)
            {
                logData.Exception = e;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// Two arguments and a context-taking request. The array follows the declared parameter
        /// order, not the order in which the request uses the arguments.
        /// </summary>
        public override void Handle<T1, T2>(Action<T1, T2, ClientCallContext> request, T1 param1, T2 param2,
            ClientCallContext context)
        {
            var logData = new LogData(Provider.Logger, context, new[] { param1?.ToString(), param2?.ToString() });
            try
            {
                base.Handle(request, param1, param2, context);
            }
            catch (Exception e)
            {
                logData.Exception = e;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// Task-based two-argument call. A two-element array is allocated on every call, before the
        /// request runs.
        /// </summary>
        public override async Task HandleAsync<T1, T2>(Func<T1, T2, Task> request, T1 param1, T2 param2,
            ClientCallContext context)
        {
            var logData = new LogData(Provider.Logger, context, new[] { param1?.ToString(), param2?.ToString() });
            try
            {
                await base.HandleAsync(request, param1, param2, context).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                logData.Exception = e;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// ValueTask two-argument call. An argument whose type does not override ToString is logged
        /// as its type's full name, which is what object.ToString returns.
        /// </summary>
        public override async ValueTask HandleAsync<T1, T2>(Func<T1, T2, ValueTask> request, T1 param1, T2 param2,
            ClientCallContext context)
        {
            var logData = new LogData(Provider.Logger, context, new[] { param1?.ToString(), param2?.ToString() });
            try
            {
                await base.HandleAsync(request, param1, param2, context).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                logData.Exception = e;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// Context-taking ValueTask request with two arguments. The base call expression is inside
        /// the try, so exceptions the base throws synchronously, before returning its ValueTask,
        /// are caught as well.
        /// </summary>
        public override async ValueTask HandleAsync<T1, T2>(Func<T1, T2, ClientCallContext, ValueTask> request, T1 param1, T2 param2,
            ClientCallContext context)
        {
            var logData = new LogData(Provider.Logger, context, new[] { param1?.ToString(), param2?.ToString() });
            try
            {
                await base.HandleAsync(request, param1, param2, context).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                logData.Exception = e;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// Two-argument synchronous stream. The Stream passes straight through without being
        /// wrapped, so the caller receives exactly the object the base produced.
        /// </summary>
        public override Stream HandleStream<T1, T2>(Func<T1, T2, ClientCallContext, Stream> request, T1 param1, T2 param2,
            ClientCallContext context)
        {
            var logData = new LogData(Provider.Logger, context, new[] { param1?.ToString(), param2?.ToString() });
            try
            {
                return base.HandleStream(request, param1, param2, context);
            }
            catch (Exception e)
            {
                logData.Exception = e;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// Two-argument async stream. Cancellation while awaiting the stream is stored like any
        /// other exception.
        /// </summary>
        public override async ValueTask<Stream> HandleStreamAsync<T1, T2>(
            Func<T1, T2, ClientCallContext, ValueTask<Stream>> request, T1 param1, T2 param2, ClientCallContext context)
        {
            var logData = new LogData(Provider.Logger, context, new[] { param1?.ToString(), param2?.ToString() });
            try
            {
                return await base.HandleStreamAsync(request, param1, param2, context).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                logData.Exception = e;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// Three arguments. For example, (1, "a", true) gives { "1", "a", "True" }, because
        /// bool.ToString yields "True".
        /// </summary>
        public override void Handle<T1, T2, T3>(Action<T1, T2, T3> request, T1 param1, T2 param2, T3 param3,
            ClientCallContext context)
        {
            var logData = new LogData(Provider.Logger, context, new[] { param1?.ToString(), param2?.ToString(), param3?.ToString() });
            try
            {
                base.Handle(request, param1, param2, param3, context);
            }
            catch (Exception e)
            {
                logData.Exception = e;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// Three arguments with a context-taking request. Null arguments are forwarded to the base
        /// unchanged and appear as null entries in the array.
        /// </summary>
        public override void Handle<T1, T2, T3>(Action<T1, T2, T3, ClientCallContext> request, T1 param1, T2 param2, T3 param3,
            ClientCallContext context)
        {
            var logData = new LogData(Provider.Logger, context, new[] { param1?.ToString(), param2?.ToString(), param3?.ToString() });
            try
            {
                base.Handle(request, param1, param2, param3, context);
            }
            catch (Exception e)
            {
                logData.Exception = e;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// Task-based three-argument call. If the base returns a task that has already completed,
        /// the await continues synchronously and Finish runs before this method returns to its
        /// caller.
        /// </summary>
        public override async Task HandleAsync<T1, T2, T3>(Func<T1, T2, T3, Task> request, T1 param1, T2 param2, T3 param3,
            ClientCallContext context)
        {
            var logData = new LogData(Provider.Logger, context, new[] { param1?.ToString(), param2?.ToString(), param3?.ToString() });
            try
            {
                await base.HandleAsync(request, param1, param2, param3, context).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                logData.Exception = e;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// ValueTask three-argument call. Even when the ValueTask from the base is already
        /// complete, the argument array has been allocated first.
        /// </summary>
        public override async ValueTask HandleAsync<T1, T2, T3>(Func<T1, T2, T3, ValueTask> request, T1 param1, T2 param2,
            T3 param3, ClientCallContext context)
        {
            var logData = new LogData(Provider.Logger, context, new[] { param1?.ToString(), param2?.ToString(), param3?.ToString() });
            try
            {
                await base.HandleAsync(request, param1, param2, param3, context).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                logData.Exception = e;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// Three arguments and a context-taking ValueTask request. The exception stored on the
        /// record is the same object that propagates to the caller.
        /// </summary>
        public override async ValueTask HandleAsync<T1, T2, T3>(Func<T1, T2, T3, ClientCallContext, ValueTask> request, T1 param1,
            T2 param2, T3 param3, ClientCallContext context)
        {
            var logData = new LogData(Provider.Logger, context, new[] { param1?.ToString(), param2?.ToString(), param3?.ToString() });
            try
            {
                await base.HandleAsync(request, param1, param2, param3, context).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                logData.Exception = e;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// Three-argument synchronous stream. If the base throws instead of returning, no Stream
        /// exists here; the exception is stored and rethrown.
        /// </summary>
        public override Stream HandleStream<T1, T2, T3>(Func<T1, T2, T3, ClientCallContext, Stream> request, T1 param1, T2 param2,
            T3 param3, ClientCallContext context)
        {
            var logData = new LogData(Provider.Logger, context, new[] { param1?.ToString(), param2?.ToString(), param3?.ToString() });
            try
            {
                return base.HandleStream(request, param1, param2, param3, context);
            }
            catch (Exception e)
            {
                logData.Exception = e;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// Three-argument async stream. The record closes when the stream is obtained, not when the
        /// caller disposes it.
        /// </summary>
        public override async ValueTask<Stream> HandleStreamAsync<T1, T2, T3>(
            Func<T1, T2, T3, ClientCallContext, ValueTask<Stream>> request, T1 param1, T2 param2, T3 param3,
            ClientCallContext context)
        {
            var logData = new LogData(Provider.Logger, context, new[] { param1?.ToString(), param2?.ToString(), param3?.ToString() });
            try
            {
                return await base.HandleStreamAsync(request, param1, param2, param3, context).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                logData.Exception = e;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// Four arguments produce a four-element array. For example, (1, 2, null, 4) gives { "1",
        /// "2", null, "4" }.
        /// </summary>
        public override void Handle<T1, T2, T3, T4>(Action<T1, T2, T3, T4> request, T1 param1, T2 param2, T3 param3, T4 param4,
            ClientCallContext context)
        {
            var logData = new LogData(Provider.Logger, context, new[] { param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString() });
            try
            {
                base.Handle(request, param1, param2, param3, param4, context);
            }
            catch (Exception e)
            {
                logData.Exception = e;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// Four arguments with the context also passed into the request. The flow matches the plain
        /// four-argument action.
        /// </summary>
        public override void Handle<T1, T2, T3, T4>(Action<T1, T2, T3, T4, ClientCallContext> request, T1 param1, T2 param2, T3 param3,
            T4 param4, ClientCallContext context)
        {
            var logData = new LogData(Provider.Logger, context, new[] { param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString() });
            try
            {
                base.Handle(request, param1, param2, param3, param4, context);
            }
            catch (Exception e)
            {
                logData.Exception = e;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// Task-based four-argument call. The ConfigureAwait(false) on the following line applies
        /// to the base call's task, so the catch and Finish may resume off the caller's context.
        /// </summary>
        public override async Task HandleAsync<T1, T2, T3, T4>(Func<T1, T2, T3, T4, Task> request, T1 param1, T2 param2,
            T3 param3, T4 param4, ClientCallContext context)
        {
            var logData = new LogData(Provider.Logger, context, new[] { param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString() });
            try
            {
                await base.HandleAsync(request, param1, param2, param3, param4, context)
                    .ConfigureAwait(false);
            }
            catch (Exception e)
            {
                logData.Exception = e;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// ValueTask four-argument call without the context in the request.
        /// </summary>
        public override async ValueTask HandleAsync<T1, T2, T3, T4>(Func<T1, T2, T3, T4, ValueTask> request, T1 param1,
            T2 param2, T3 param3, T4 param4, ClientCallContext context)
        {
            var logData = new LogData(Provider.Logger, context, new[] { param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString() });
            try
            {
                await base.HandleAsync(request, param1, param2, param3, param4, context)
                    .ConfigureAwait(false);
            }
            catch (Exception e)
            {
                logData.Exception = e;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// Four arguments plus a context-taking ValueTask request. Finish follows completion of the
        /// awaited operation.
        /// </summary>
        public override async ValueTask HandleAsync<T1, T2, T3, T4>(Func<T1, T2, T3, T4, ClientCallContext, ValueTask> request,
            T1 param1, T2 param2, T3 param3, T4 param4, ClientCallContext context)
        {
            var logData = new LogData(Provider.Logger, context, new[] { param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString() });
            try
            {
                await base.HandleAsync(request, param1, param2, param3, param4, context).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                logData.Exception = e;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// Four-argument synchronous stream. Only producing the stream falls inside the logged
        /// span.
        /// </summary>
        public override Stream HandleStream<T1, T2, T3, T4>(Func<T1, T2, T3, T4, ClientCallContext, Stream> request, T1 param1,
            T2 param2, T3 param3, T4 param4, ClientCallContext context)
        {
            var logData = new LogData(Provider.Logger, context, new[] { param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString() });
            try
            {
                return base.HandleStream(request, param1, param2, param3, param4, context);
            }
            catch (Exception e)
            {
                logData.Exception = e;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// Four-argument async stream. The result is returned from inside the try, so Finish runs
        /// after the value is ready but before the caller receives it.
        /// </summary>
        public override async ValueTask<Stream> HandleStreamAsync<T1, T2, T3, T4>(
            Func<T1, T2, T3, T4, ClientCallContext, ValueTask<Stream>> request, T1 param1, T2 param2, T3 param3, T4 param4,
            ClientCallContext context)
        {
            var logData = new LogData(Provider.Logger, context, new[] { param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString() });
            try
            {
                return await base.HandleStreamAsync(request, param1, param2, param3, param4, context).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                logData.Exception = e;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// Five arguments produce a five-element array, with a null entry for each null argument.
        /// </summary>
        public override void Handle<T1, T2, T3, T4, T5>(Action<T1, T2, T3, T4, T5> request, T1 param1, T2 param2, T3 param3,
            T4 param4, T5 param5, ClientCallContext context)
        {
            var logData = new LogData(Provider.Logger, context, new[] { param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString(), param5?.ToString() });
            try
            {
                base.Handle(request, param1, param2, param3, param4, param5, context);
            }
            catch (Exception e)
            {
                logData.Exception = e;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// Five arguments with a context-taking action. The context is not converted with ToString;
        /// only the five typed arguments are.
        /// </summary>
        public override void Handle<T1, T2, T3, T4, T5>(Action<T1, T2, T3, T4, T5, ClientCallContext> request, T1 param1, T2 param2,
            T3 param3, T4 param4, T5 param5, ClientCallContext context)
        {
            var logData = new LogData(Provider.Logger, context, new[] { param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString(), param5?.ToString() });
            try
            {
                base.Handle(request, param1, param2, param3, param4, param5, context);
            }
            catch (Exception e)
            {
                logData.Exception = e;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// Task-based five-argument call. The argument strings are fixed before the await and do
        /// not change while the task runs.
        /// </summary>
        public override async Task HandleAsync<T1, T2, T3, T4, T5>(Func<T1, T2, T3, T4, T5, Task> request, T1 param1, T2 param2,
            T3 param3, T4 param4, T5 param5, ClientCallContext context)
        {
            var logData = new LogData(Provider.Logger, context, new[] { param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString(), param5?.ToString() });
            try
            {
                await base.HandleAsync(request, param1, param2, param3, param4, param5, context)
                    .ConfigureAwait(false);
            }
            catch (Exception e)
            {
                logData.Exception = e;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// ValueTask five-argument call without the context in the request.
        /// </summary>
        public override async ValueTask HandleAsync<T1, T2, T3, T4, T5>(Func<T1, T2, T3, T4, T5, ValueTask> request, T1 param1,
            T2 param2, T3 param3, T4 param4, T5 param5, ClientCallContext context)
        {
            var logData = new LogData(Provider.Logger, context, new[] { param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString(), param5?.ToString() });
            try
            {
                await base.HandleAsync(request, param1, param2, param3, param4, param5, context)
                    .ConfigureAwait(false);
            }
            catch (Exception e)
            {
                logData.Exception = e;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// Five arguments and a context-taking ValueTask request. A cancelled or faulted result is
        /// stored, then rethrown unchanged.
        /// </summary>
        public override async ValueTask HandleAsync<T1, T2, T3, T4, T5>(
            Func<T1, T2, T3, T4, T5, ClientCallContext, ValueTask> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5,
            ClientCallContext context)
        {
            var logData = new LogData(Provider.Logger, context, new[] { param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString(), param5?.ToString() });
            try
            {
                await base.HandleAsync(request, param1, param2, param3, param4, param5, context).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                logData.Exception = e;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// Five-argument synchronous stream. The returned Stream is passed straight back, and later
        /// reads are outside the record.
        /// </summary>
        public override Stream HandleStream<T1, T2, T3, T4, T5>(
            Func<T1, T2, T3, T4, T5, ClientCallContext, Stream> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5,
            ClientCallContext context)
        {
            var logData = new LogData(Provider.Logger, context, new[] { param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString(), param5?.ToString() });
            try
            {
                return base.HandleStream(request, param1, param2, param3, param4, param5, context);
            }
            catch (Exception e)
            {
                logData.Exception = e;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// Five-argument async stream. A failure while obtaining the stream is stored before
        /// Finish, because the catch runs before the finally.
        /// </summary>
        public override async ValueTask<Stream> HandleStreamAsync<T1, T2, T3, T4, T5>(
            Func<T1, T2, T3, T4, T5, ClientCallContext, ValueTask<Stream>> request, T1 param1, T2 param2, T3 param3, T4 param4,
            T5 param5, ClientCallContext context)
        {
            var logData = new LogData(Provider.Logger, context, new[] { param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString(), param5?.ToString() });
            try
            {
                return await base.HandleStreamAsync(request, param1, param2, param3, param4, param5, context)
                    .ConfigureAwait(false);
            }
            catch (Exception e)
            {
                logData.Exception = e;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// Six arguments produce a six-element array, one entry per argument in declared order.
        /// </summary>
        public override void Handle<T1, T2, T3, T4, T5, T6>(Action<T1, T2, T3, T4, T5, T6> request, T1 param1, T2 param2,
            T3 param3, T4 param4, T5 param5, T6 param6, ClientCallContext context)
        {
            var logData = new LogData(Provider.Logger, context, new[] { param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString(), param5?.ToString(), param6?.ToString() });
            try
            {
                base.Handle(request, param1, param2, param3, param4, param5, param6, context);
            }
            catch (Exception e)
            {
                logData.Exception = e;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// Six arguments with a context-taking action. Each argument's ToString runs before the
        /// base is called.
        /// </summary>
        public override void Handle<T1, T2, T3, T4, T5, T6>(Action<T1, T2, T3, T4, T5, T6, ClientCallContext> request, T1 param1,
            T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, ClientCallContext context)
        {
            var logData = new LogData(Provider.Logger, context, new[] { param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString(), param5?.ToString(), param6?.ToString() });
            try
            {
                base.Handle(request, param1, param2, param3, param4, param5, param6, context);
            }
            catch (Exception e)
            {
                logData.Exception = e;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// Task-based six-argument call. The awaited task's completion, not this method's return,
        /// decides when Finish runs.
        /// </summary>
        public override async Task HandleAsync<T1, T2, T3, T4, T5, T6>(Func<T1, T2, T3, T4, T5, T6, Task> request, T1 param1,
            T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, ClientCallContext context)
        {
            var logData = new LogData(Provider.Logger, context, new[] { param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString(), param5?.ToString(), param6?.ToString() });
            try
            {
                await base.HandleAsync(request, param1, param2, param3, param4, param5, param6, context).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                logData.Exception = e;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// ValueTask six-argument call without the context in the request.
        /// </summary>
        public override async ValueTask HandleAsync<T1, T2, T3, T4, T5, T6>(Func<T1, T2, T3, T4, T5, T6, ValueTask> request,
            T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, ClientCallContext context)
        {
            var logData = new LogData(Provider.Logger, context, new[] { param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString(), param5?.ToString(), param6?.ToString() });
            try
            {
                await base.HandleAsync(request, param1, param2, param3, param4, param5, param6, context)
                    .ConfigureAwait(false);
            }
            catch (Exception e)
            {
                logData.Exception = e;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// Six arguments and a context-taking ValueTask request. Flow is the same: record, await
        /// the base, store any exception, then Finish.
        /// </summary>
        public override async ValueTask HandleAsync<T1, T2, T3, T4, T5, T6>(
            Func<T1, T2, T3, T4, T5, T6, ClientCallContext, ValueTask> request, T1 param1, T2 param2, T3 param3, T4 param4,
            T5 param5, T6 param6, ClientCallContext context)
        {
            var logData = new LogData(Provider.Logger, context, new[] { param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString(), param5?.ToString(), param6?.ToString() });
            try
            {
                await base.HandleAsync(request, param1, param2, param3, param4, param5, param6, context).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                logData.Exception = e;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }
    }
}
