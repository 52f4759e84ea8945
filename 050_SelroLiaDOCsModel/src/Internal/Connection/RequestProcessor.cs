/*
 * Checks server request results. A result with no error is returned; otherwise a caller handler
 * may absorb the error, or it becomes a typed exception. It also runs requests through a retry
 * handler built on a session call handler provider.
 */
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Errors;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Diagnostics;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.Model.Internal.Connection
{
  internal static class RequestProcessor
  {
    /// <summary>
    /// A null result passes through as null. An error that errorHandler accepts by returning true
    /// also gives null, so callers must check for null.
    /// </summary>
    public static TResult Handle<TResult>(TResult requestResult, RequestErrorHandler errorHandler = null) where TResult : class, IRequestResult
    {
      IRequestResultError error = requestResult?.Error;

      if (error == null)
      {
        return requestResult;
      }

      if (errorHandler != null && errorHandler(error))
      {
        return null;
      }

      if (error.IsDatabaseError)
      {
        // Database errors carry three string entries in this order: database name, message and
        // debug info.
        string databaseName = ((StringErrorData)error.Data[0]).Message;
        string message = ((StringErrorData)error.Data[1]).Message;
        string debugInfo = ((StringErrorData)error.Data[2]).Message;

        throw new DatabaseServerErrorException(databaseName, message, debugInfo);
      }

      if (error.IsInternalError)
      {
        string message = ((StringErrorData)error.Data[0]).Message;
        InternalErrorData data = (InternalErrorData)error.Data[1];

        throw new InternalServerErrorException(message, data);
      }

      // Any other error becomes a CommunicationErrorException.
      throw new CommunicationErrorException(null);
    }

    public static Message<TResult> Handle<TResult>(Message<TResult> requestResult, RequestErrorHandler errorHandler = null) where TResult : class, IRequestResult
    {
      // A null from an absorbed error is discarded here, so the whole message is returned even
      // then.
      Handle(requestResult.GetData(), errorHandler);

      return requestResult;
    }

    public static TResult HandleRequestWithRetry<TResult>(System.Func<TResult> request)
    {
      // Each call gets a fresh context with tracing off and a RequestHandler built from 3 and 50.
      return new RetryCallHandler(new SessionCallHandlerProvider()).Handle(request, new ModelCallContext
      {
        RequestHandler = new RequestHandler(3, 50),
        Trace = false
      });
    }

    public static async ValueTask<TResult> HandleRequestWithRetryAsync<TResult>(System.Func<ValueTask<TResult>> request)
    {
      return await new RetryCallHandler(new SessionCallHandlerProvider()).HandleAsync(request, new ModelCallContext
      {
        RequestHandler = new RequestHandler(3, 50),
        Trace = false
      }).ConfigureAwait(false);
    }
  }
}
