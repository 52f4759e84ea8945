/*
 * Wraps each remote call made through the retry pipeline in a log record. Every Process overload
 * has the same shape. It turns each argument into a string, builds one LogData from the provider's
 * logger, the call context and those strings, and then awaits the RetryCallHandler implementation.
 * A failure is recorded on the LogData before being rethrown, and Finish runs on every exit path.
 * The overloads differ only in the number of arguments (seven to nine) and in whether the request
 * delegate also receives the ClientCallContext.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using SelroLia.DOCs.Log;
using SelroLia.DOCs.Operations.Log;
using SelroLia.DOCs.RPC.Model;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.Security.Authentication;

namespace SelroLia.DOCs.RPC.Client
{
    public partial class LoggingCallHandler : RetryCallHandler
    {
        /// <summary>
        /// The delegate here receives the context as its last argument, but the context is handed
        /// on unchanged to base.Process, which decides how and when the delegate runs.
        /// </summary>
        public override async ValueTask<TResult> Process<T1, T2, T3, T4, T5, T6, T7, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, ClientCallContext, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, ClientCallContext context)
        {
            // Arguments are stringified before the try, in parameter order, and null stays null
            // rather than becoming text. For example, with param2 null and the others set, the
            // array has seven entries and index 1 is null. A ToString that throws escapes before
            // the try, so no Exception is recorded and Finish is not called.
            LogData logData = new LogData(this.Provider.Logger, context, new string[] { param1 == null ? null : param1.ToString(), param2 == null ? null : param2.ToString(), param3 == null ? null : param3.ToString(), param4 == null ? null : param4.ToString(), param5 == null ? null : param5.ToString(), param6 == null ? null : param6.ToString(), param7 == null ? null : param7.ToString() });
            try
            {
                // The whole base call, whatever it does internally, falls inside this one LogData.
                // ConfigureAwait(false) lets the continuation that runs the catch and finally
                // blocks resume without the caller's synchronization context.
                return await base.Process(request, param1, param2, param3, param4, param5, param6, param7, context).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // The exception is stored before the finally block runs, so Finish sees the
                // failure. On success, Exception is never assigned here.
                logData.Exception = ex;
                // A bare throw rethrows the same exception object with its stack trace intact, so
                // callers see the original error and not one raised by the logging layer.
                throw;
            }
            finally
            {
                // Finish runs on success, on failure and on cancellation, giving exactly one
                // completion per LogData created above.
                logData.Finish();
            }
        }

        /// <summary>
        /// This is the eight-argument form whose delegate takes no context. The context is still
        /// logged and still passed to base.Process.
        /// </summary>
        public override async ValueTask<TResult> Process<T1, T2, T3, T4, T5, T6, T7, T8, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, ClientCallContext context)
        {
            LogData logData = new LogData(this.Provider.Logger, context, new string[] { param1 == null ? null : param1.ToString(), param2 == null ? null : param2.ToString(), param3 == null ? null : param3.ToString(), param4 == null ? null : param4.ToString(), param5 == null ? null : param5.ToString(), param6 == null ? null : param6.ToString(), param7 == null ? null : param7.ToString(), param8 == null ? null : param8.ToString() });
            try
            {
                return await base.Process(request, param1, param2, param3, param4, param5, param6, param7, param8, context).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                logData.Exception = ex;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// This is the eight-argument form whose delegate also takes the context. Its logging,
        /// rethrow and finish order match the overloads above.
        /// </summary>
        public override async ValueTask<TResult> Process<T1, T2, T3, T4, T5, T6, T7, T8, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, ClientCallContext, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, ClientCallContext context)
        {
            LogData logData = new LogData(this.Provider.Logger, context, new string[] { param1 == null ? null : param1.ToString(), param2 == null ? null : param2.ToString(), param3 == null ? null : param3.ToString(), param4 == null ? null : param4.ToString(), param5 == null ? null : param5.ToString(), param6 == null ? null : param6.ToString(), param7 == null ? null : param7.ToString(), param8 == null ? null : param8.ToString() });
            try
            {
                return await base.Process(request, param1, param2, param3, param4, param5, param6, param7, param8, context).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                logData.Exception = ex;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        public override async ValueTask<TResult> Process<T1, T2, T3, T4, T5, T6, T7, T8, T9, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, ClientCallContext context)
        {
            // The string array has nine slots, one per argument in declaration order, with null
            // kept for null arguments.
            LogData logData = new LogData(this.Provider.Logger, context, new string[] { param1 == null ? null : param1.ToString(), param2 == null ? null : param2.ToString(), param3 == null ? null : param3.ToString(), param4 == null ? null : param4.ToString(), param5 == null ? null : param5.ToString(), param6 == null ? null : param6.ToString(), param7 == null ? null : param7.ToString(), param8 == null ? null : param8.ToString(), param9 == null ? null : param9.ToString() });
            try
            {
                return await base.Process(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, context).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                logData.Exception = ex;
                throw;
            }
            finally
            {
                logData.Finish();
            }
        }

        /// <summary>
        /// This is the nine-argument form whose delegate also takes the ClientCallContext. The rest
        /// of its flow matches the nine-argument overload above.
        /// </summary>
        public override async ValueTask<TResult> Process<T1, T2, T3, T4, T5, T6, T7, T8, T9, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, ClientCallContext, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, ClientCallContext context)
        {
            LogData logData = new LogData(this.Provider.Logger, context, new string[] { param1 == null ? null : param1.ToString(), param2 == null ? null : param2.ToString(), param3 == null ? null : param3.ToString(), param4 == null ? null : param4.ToString(), param5 == null ? null : param5.ToString(), param6 == null ? null : param6.ToString(), param7 == null ? null : param7.ToString(), param8 == null ? null : param8.ToString(), param9 == null ? null : param9.ToString() });
            try
            {
                return await base.Process(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, context).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                logData.Exception = ex;
                throw;
            }
            finally
            {
                // As in every overload, Finish follows any Exception assignment, so the record
                // carries the outcome of the call.
                logData.Finish();
            }
        }
    }
}
