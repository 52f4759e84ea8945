/*
 * Wraps each call that goes to the base handler in a LogData record. Before the call, the record
 * takes the logger, the call context and a string form of every argument. If the call throws, the
 * exception is stored on the record and then rethrown. In every case the record is finished once
 * the awaited call ends. Message calls with ten to twelve arguments and stream calls with one or
 * two arguments all use this same pattern.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.RPC.Client
{
    public partial class LoggingCallHandler : RetryCallHandler
    {
        #region InvokeMessageAsync

        public override async ValueTask<Message<TResult>> InvokeMessageAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, ClientCallContext, ValueTask<Message<TResult>>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, ClientCallContext context)
        {
            // Each argument becomes a string only when it is not null, so a null argument is
            // passed as a null string and does not throw. For example, if param3 is null, the
            // third string is null. The strings are made before the call starts, so they show the
            // arguments as they were when passed in.
            LogData data = new LogData(Provider.Logger, context, param1 == null ? null : param1.ToString(), param2 == null ? null : param2.ToString(), param3 == null ? null : param3.ToString(), param4 == null ? null : param4.ToString(), param5 == null ? null : param5.ToString(), param6 == null ? null : param6.ToString(), param7 == null ? null : param7.ToString(), param8 == null ? null : param8.ToString(), param9 == null ? null : param9.ToString(), param10 == null ? null : param10.ToString());

            try
            {
                // The base call is awaited inside the try block, so failures that happen later in
                // the asynchronous work are caught here too, not only ones thrown at once.
                // ConfigureAwait(false) lets the code after the await run without going back to
                // the captured context.
                return await base.InvokeMessageAsync(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, context).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // The exception is stored before the finally block runs, so Finish can see that
                // the call failed. The bare throw keeps the original stack trace.
                data.Exception = ex;
                throw;
            }
            finally
            {
                // Finish runs exactly once per call, after both success and failure.
                data.Finish();
            }
        }

        public override async ValueTask<Message<TResult>> InvokeMessageAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, ClientCallContext, ValueTask<Message<TResult>>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, T11 param11, ClientCallContext context)
        {
            // Same pattern as the ten-argument overload, with one more argument turned into a
            // string.
            LogData data = new LogData(Provider.Logger, context, param1 == null ? null : param1.ToString(), param2 == null ? null : param2.ToString(), param3 == null ? null : param3.ToString(), param4 == null ? null : param4.ToString(), param5 == null ? null : param5.ToString(), param6 == null ? null : param6.ToString(), param7 == null ? null : param7.ToString(), param8 == null ? null : param8.ToString(), param9 == null ? null : param9.ToString(), param10 == null ? null : param10.ToString(), param11 == null ? null : param11.ToString());

            try
            {
                return await base.InvokeMessageAsync(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11, context).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                data.Exception = ex;
                throw;
            }
            finally
            {
                data.Finish();
            }
        }

        public override async ValueTask<Message<TResult>> InvokeMessageAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, ClientCallContext, ValueTask<Message<TResult>>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, T11 param11, T12 param12, ClientCallContext context)
        {
            // Same pattern again, with twelve arguments.
            LogData data = new LogData(Provider.Logger, context, param1 == null ? null : param1.ToString(), param2 == null ? null : param2.ToString(), param3 == null ? null : param3.ToString(), param4 == null ? null : param4.ToString(), param5 == null ? null : param5.ToString(), param6 == null ? null : param6.ToString(), param7 == null ? null : param7.ToString(), param8 == null ? null : param8.ToString(), param9 == null ? null : param9.ToString(), param10 == null ? null : param10.ToString(), param11 == null ? null : param11.ToString(), param12 == null ? null : param12.ToString());

            try
            {
                return await base.InvokeMessageAsync(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11, param12, context).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                data.Exception = ex;
                throw;
            }
            finally
            {
                data.Finish();
            }
        }

        #endregion

        #region InvokeStreamAsync

        public override async ValueTask<Stream> InvokeStreamAsync<T1>(Func<T1, ClientCallContext, ValueTask<Stream>> request, T1 param1, ClientCallContext context)
        {
            // For stream calls, the finally block runs as soon as the base call hands back the
            // Stream. That is before the caller reads from it, so reading the stream happens after
            // this record is finished.
            LogData data = new LogData(Provider.Logger, context, param1 == null ? null : param1.ToString());

            try
            {
                return await base.InvokeStreamAsync(request, param1, context).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // A failure while the stream is being obtained is stored here, but errors that
                // happen later while reading the stream are not.
                data.Exception = ex;
                throw;
            }
            finally
            {
                data.Finish();
            }
        }

        public override async ValueTask<Stream> InvokeStreamAsync<T1, T2>(Func<T1, T2, ClientCallContext, ValueTask<Stream>> request, T1 param1, T2 param2, ClientCallContext context)
        {
            // Two-argument form of the stream wrapper, with the same null handling for each
            // argument.
            LogData data = new LogData(Provider.Logger, context, param1 == null ? null : param1.ToString(), param2 == null ? null : param2.ToString());

            try
            {
                return await base.InvokeStreamAsync(request, param1, param2, context).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                data.Exception = ex;
                throw;
            }
            finally
            {
                data.Finish();
            }
        }
        #endregion
    }
}
