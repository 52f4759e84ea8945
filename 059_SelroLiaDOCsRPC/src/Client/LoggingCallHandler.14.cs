/*
 * Wraps each client call that takes two to eight arguments in a log record, while the actual
 * sending and any retrying is left to the base retry handler. Every ExChangeCall overload turns
 * its arguments into strings, creates a LogData bound to the provider's logger and the call
 * context, awaits the base call, stores any thrown exception on that record and then finishes it.
 * Setting Provider moves this handler's UnhandledException and ExceptionsCatched subscriptions
 * from the previous provider to the new one, so only the current provider raises events here.
 */
#nullable enable

using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading.Tasks;

namespace SelroLia.DOCs.RPC.Client;

/// <summary>
/// Обработчик клиентских вызовов, генерирующий записи в лог о каждом вызове.
/// </summary>
[SuppressMessage("Usage", "CA1001:Types that own disposable fields should be disposable", Justification = "NullRPCProxyCallHandler does not own anything")]
public partial class LoggingCallHandler : RetryCallHandler
{
    /// <inheritdoc/>
    [SuppressMessage("Minor Code Smell", "S2934:Properties should not be made \"write-only\"", Justification = "Extension normally will set the value of provider on extension registration")]
    public override ClientCallHandlerProvider? Provider
    {
        // Only a setter is overridden, so reading Provider uses the inherited getter.
        set
        {
            // Read before the base setter runs, so the previous provider is still at hand to
            // unsubscribe from.
            ClientCallHandlerProvider? oldProvider = Provider;

            base.Provider = value;

            // If the same provider is assigned again, its handlers are removed and then re-added,
            // so they stay attached once rather than twice.
            if (oldProvider != null)
            {
                oldProvider.UnhandledException -= OnUnhandledException;
                oldProvider.ExceptionsCatched -= OnExceptionsCatched;
            }

            // Assigning null only detaches from the old provider and subscribes to nothing.
            if (value != null)
            {
                value.UnhandledException += OnUnhandledException;
                value.ExceptionsCatched += OnExceptionsCatched;
            }
        }
    }

    #region ExChangeCall

    /// <inheritdoc/>
    public override async ValueTask<Stream?> ExChangeCall<T1, T2>(Func<T1, T2, ClientCallContext, ValueTask<Stream?>> request, T1 param1, T2 param2, ClientCallContext context)
    {
        // The null-forgiving operator does no check, so a null Provider throws
        // NullReferenceException here, before the try block, and no log record is made. Arguments
        // are stringified before the call runs, and a null argument is passed as a null string.
        LogData data = new LogData(Provider!.Logger, context, param1?.ToString(), param2?.ToString());
        try
        {
            return await base.ExChangeCall(request, param1, param2, context).ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            // The catch block runs before finally, so the exception is already on the record when
            // Finish is called; throw; rethrows the same exception with its original stack trace.
            data.Exception = exception;
            throw;
        }
        finally
        {
            // Runs on both success and failure, so each call that got past the LogData
            // construction is finished exactly once.
            data.Finish();
        }
    }

    /// <inheritdoc/>
    public override async ValueTask<Stream?> ExChangeCall<T1, T2, T3>(Func<T1, T2, T3, ClientCallContext, ValueTask<Stream?>> request, T1 param1, T2 param2, T3 param3, ClientCallContext context)
    {
        // Same pattern as the two-argument overload, with three arguments stringified in order.
        LogData data = new LogData(Provider!.Logger, context, param1?.ToString(), param2?.ToString(), param3?.ToString());
        try
        {
            return await base.ExChangeCall(request, param1, param2, param3, context).ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            data.Exception = exception;
            throw;
        }
        finally
        {
            data.Finish();
        }
    }

    /// <inheritdoc/>
    public override async ValueTask<Stream?> ExChangeCall<T1, T2, T3, T4>(Func<T1, T2, T3, T4, ClientCallContext, ValueTask<Stream?>> request, T1 param1, T2 param2, T3 param3, T4 param4, ClientCallContext context)
    {
        // Four arguments, passed to LogData in parameter order.
        LogData data = new LogData(Provider!.Logger, context, param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString());
        try
        {
            return await base.ExChangeCall(request, param1, param2, param3, param4, context).ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            data.Exception = exception;
            throw;
        }
        finally
        {
            // Finish runs after the base call, retries included, has completed or thrown.
            data.Finish();
        }
    }

    /// <inheritdoc/>
    public override async ValueTask<Stream?> ExChangeCall<T1, T2, T3, T4, T5>(Func<T1, T2, T3, T4, T5, ClientCallContext, ValueTask<Stream?>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, ClientCallContext context)
    {
        // Five arguments, stringified before the call begins.
        LogData data = new LogData(Provider!.Logger, context, param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString(), param5?.ToString());
        try
        {
            return await base.ExChangeCall(request, param1, param2, param3, param4, param5, context).ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            data.Exception = exception;
            throw;
        }
        finally
        {
            data.Finish();
        }
    }

    /// <inheritdoc/>
    public override async ValueTask<Stream?> ExChangeCall<T1, T2, T3, T4, T5, T6>(Func<T1, T2, T3, T4, T5, T6, ClientCallContext, ValueTask<Stream?>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, ClientCallContext context)
    {
        // Six arguments; value-type arguments always produce a string, because only reference or
        // nullable types can be null here.
        LogData data = new LogData(Provider!.Logger, context, param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString(), param5?.ToString(), param6?.ToString());
        try
        {
            return await base.ExChangeCall(request, param1, param2, param3, param4, param5, param6, context).ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            data.Exception = exception;
            throw;
        }
        finally
        {
            data.Finish();
        }
    }

    /// <inheritdoc/>
    public override async ValueTask<Stream?> ExChangeCall<T1, T2, T3, T4, T5, T6, T7>(Func<T1, T2, T3, T4, T5, T6, T7, ClientCallContext, ValueTask<Stream?>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, ClientCallContext context)
    {
        // Seven arguments, with the same log, rethrow and finish sequence.
        LogData data = new LogData(Provider!.Logger, context, param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString(), param5?.ToString(), param6?.ToString(), param7?.ToString());
        try
        {
            return await base.ExChangeCall(request, param1, param2, param3, param4, param5, param6, param7, context).ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            data.Exception = exception;
            throw;
        }
        finally
        {
            data.Finish();
        }
    }

    /// <inheritdoc/>
    public override async ValueTask<Stream?> ExChangeCall<T1, T2, T3, T4, T5, T6, T7, T8>(Func<T1, T2, T3, T4, T5, T6, T7, T8, ClientCallContext, ValueTask<Stream?>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, ClientCallContext context)
    {
        // Eight arguments, the largest arity handled; the context comes after them in both this
        // call and the base call.
        LogData data = new LogData(Provider!.Logger, context, param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString(), param5?.ToString(), param6?.ToString(), param7?.ToString(), param8?.ToString());
        try
        {
            return await base.ExChangeCall(request, param1, param2, param3, param4, param5, param6, param7, param8, context).ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            // Records the failure before it propagates to the caller.
            data.Exception = exception;
            throw;
        }
        finally
        {
            // Completes the record for the eight-argument call whether the call returned a stream,
            // returned null or threw.
            data.Finish();
        }
    }
    #endregion ExChangeCall
}
