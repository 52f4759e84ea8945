/*
 * Wraps a twelve-argument client call so its request and outcome can be logged. It builds a
 * message from the service and method name and the twelve arguments, then awaits the delegate. It
 * logs request and response on success, or the request and the converted exception on failure,
 * depending on the NeedLog and ErrorsNeedLog flags.
 */
using System;
using System.Threading.Tasks;
using SelroLia.DOCs.Diagnostics;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.RPC.Client
{
    public partial class LoggingCallHandler : RetryCallHandler
    {
        public override async ValueTask<Message<TResult>> HandleMessageAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, TResult>(
            Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, ClientCallContext, ValueTask<Message<TResult>>> request,
            T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, T11 param11, T12 param12,
            ClientCallContext context)
        {
            var grpcMethodInfo = context.MethodInfo;
            // The request message is built before the call so that it is still available for
            // logging if the call throws.
            var grpcRequest = new Message
            {
                Method = $"{grpcMethodInfo.Service}.{grpcMethodInfo.Method}",
                Parameters =
                {
                    new Value<T1>(param1),
                    new Value<T2>(param2),
                    new Value<T3>(param3),
                    new Value<T4>(param4),
                    new Value<T5>(param5),
                    new Value<T6>(param6),
                    new Value<T7>(param7),
                    new Value<T8>(param8),
                    new Value<T9>(param9),
                    new Value<T10>(param10),
                    new Value<T11>(param11),
                    new Value<T12>(param12)
                }
            };

            Message<TResult> response;

            try
            {
                response = await request
                (
                    param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11, param12, context
                );
            }
            catch (Exception exception)
            {
                if (ErrorsNeedLog)
                {
                    LogMessage(LoggingMode.Error, grpcRequest);

                    // The failure is logged as a second message whose result carries only the
                    // exception text produced by RemoteCallException.FromException.
                    LogMessage(LoggingMode.Error, new Message
                    {
                        MethodResult = new Value
                        {
                            Exception = RemoteCallException.FromException(exception).ToString()
                        }
                    });
                }

                // A bare throw keeps the original stack trace, so the caller sees the same
                // exception whether or not anything was logged.
                throw;
            }

            // Only a successful call reaches this point, and it logs request and response together
            // in Details mode.
            if (NeedLog)
                LogMessage(LoggingMode.Details, grpcRequest, response);

            return response;
        }
    }
}
