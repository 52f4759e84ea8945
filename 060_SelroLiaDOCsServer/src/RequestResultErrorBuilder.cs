/*
 * Creates RequestResultError objects, one overload per constructor shape: a code alone, a code
 * with a string, int or ErrorData payload, a failed database query, or a request method with an
 * exception. Every overload logs the error before returning it, so callers get back the same
 * object that was written to the log. Logging adds the current call stack, which records where the
 * error was built even when no exception exists.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Common.Errors;
using SelroLia.DOCs.Data.Mail;

namespace SelroLia.DOCs.Server;

internal static class RequestResultErrorBuilder
{
    public static RequestResultError Build(RequestErrorCode code)
    {
        var requestResultError = new RequestResultError(code);
        LogRequestResultError(requestResultError);
        return requestResultError;
    }

    public static RequestResultError Build(RequestErrorCode code, string data)
    {
        var requestResultError = new RequestResultError(code, data);
        LogRequestResultError(requestResultError);
        return requestResultError;
    }

    public static RequestResultError Build(RequestErrorCode code, int data)
    {
        var requestResultError = new RequestResultError(code, data);
        LogRequestResultError(requestResultError);
        return requestResultError;
    }

    /// <summary>
    /// With params, a call that passes only a code and no data sends an empty ErrorData array to
    /// the constructor.
    /// </summary>
    public static RequestResultError Build(RequestErrorCode code, params ErrorData[] data)
    {
        var requestResultError = new RequestResultError(code, data);
        LogRequestResultError(requestResultError);
        return requestResultError;
    }

    /// <summary>
    /// Describes a failed database call by method name, query text, message and DatabaseErrorType.
    /// </summary>
    public static RequestResultError Build(
        string requestMethod,
        string query,
        string errorMessage,
        DatabaseErrorType databaseErrorType)
    {
        var requestResultError = new RequestResultError(requestMethod, query, errorMessage, databaseErrorType);
        LogRequestResultError(requestResultError);
        return requestResultError;
    }

    public static RequestResultError Build(string requestMethod, Exception e)
    {
        var requestResultError = new RequestResultError(requestMethod, e);
        LogRequestResultError(requestResultError);
        return requestResultError;
    }

    #region Логи

    /// <summary>
    /// All Build overloads funnel through here, so log format and level are the same for every kind
    /// of error.
    /// </summary>
    private static void LogRequestResultError(RequestResultError resultError)
    {
        var requestErrorMessage = resultError.GetErrorMessage();
        // The trace is captured at this point, so its top frames are this method and the Build
        // overload, followed by the caller that produced the error.
        var stackTrace = new System.Diagnostics.StackTrace();
        // Message, then a "Stack trace:" line, then the frames, separated by Environment.NewLine.
        requestErrorMessage += Environment.NewLine + "Stack trace:" + Environment.NewLine + stackTrace.ToString();
        _logger.Error(requestErrorMessage);
    }

    #endregion

    #region Static Fields

    /// <summary>
    /// One static logger shared by all overloads.
    /// </summary>
    private static readonly global::NLog.Logger _logger = NLog.Extensions.NLogHelper.Log;

    #endregion
}
