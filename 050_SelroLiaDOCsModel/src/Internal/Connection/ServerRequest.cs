/*
 * Wraps calls to the application server in three shapes: Process checks an IRequestResult for an
 * attached error, Invoke runs an action, and Send returns a value. Every wrapper either calls the
 * delegate directly or, when the shared static PreventPaint flag is set, starts it on a pool
 * thread with BeginInvoke and blocks in NoPaintWait before calling EndInvoke. Communication and
 * timeout failures are rewrapped as CommunicationErrorException, while Invoke and Send hand server
 * faults to ServerConnection.OnError. A few Invoke and Send overloads take a RequestHandler and
 * loop, retrying a request whose fault the handler's settings accept.
 */
using System;
using System.Threading;
using System.ServiceModel;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Internal;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Diagnostics;

namespace SelroLia.DOCs.Model.Internal.Connection
{
	internal static class ServerRequest
	{
		#region Предотвращение перерисовки интерфейса

		/// <summary>
		/// Raw Win32 wait on a kernel handle that returns 0 when the handle is signalled; unlike a
		/// managed wait on an STA thread, it dispatches no messages on the calling thread while
		/// blocked.
		/// </summary>
		[DllImport("kernel32", SetLastError = true, ExactSpelling = true)]
		private static extern Int32 WaitForSingleObject(SafeWaitHandle handle, Int32 milliseconds);
		/// <summary>
		/// Waits for waitHandle and returns true if it was signalled. A null timeout means wait
		/// forever: WaitOne() on the managed path and -1 (INFINITE) on the Win32 path. A timeout is
		/// rounded to whole milliseconds, so 1.5 s becomes 1500, while 0.4 ms becomes 0, which
		/// makes the Win32 call only test the handle once.
		/// </summary>
		public static Boolean NoPaintWait(WaitHandle waitHandle, TimeSpan? timeout = null)
		{
			if (!PreventPaint)
			{
				return timeout != null ? waitHandle.WaitOne(timeout.Value) : waitHandle.WaitOne();
			}
			// Any result other than zero, such as a timeout or a failed wait, is reported as
			// false.
			return (WaitForSingleObject(waitHandle.SafeWaitHandle, timeout != null ? Convert.ToInt32(timeout.Value.TotalMilliseconds) : -1) == 0 /* WAIT_OBJECT_0 */);
		}

		private static Boolean _preventPaint;
		/// <summary>
		/// Process-wide switch read by every wrapper at the start of each call, so changing it
		/// affects later requests and not those already waiting.
		/// </summary>
		public static Boolean PreventPaint { get { return _preventPaint; } set { _preventPaint = value; } }

		#endregion

		/// <summary>
		/// Called first by HandleError; returning true means the caller has dealt with the error,
		/// so nothing is thrown and Process returns null.
		/// </summary>
		public delegate Boolean RequestErrorHandler(IRequestResultError error);

		#region Process

		/// <summary>
		/// Returns the request's result, or null when the server returned null or when the result
		/// carries an error that errorHandler accepted; an error it does not accept makes
		/// HandleError throw. The other Process overloads repeat this with one to four arguments
		/// forwarded to the request on both paths.
		/// </summary>
		public static TResult Process<TResult>(Func<TResult> request, RequestErrorHandler errorHandler = null)
			where TResult : class, IRequestResult
		{
			try
			{
				TResult result;
				if (PreventPaint)
				{
					// BeginInvoke runs the request on a thread pool thread so this thread can
					// block in NoPaintWait; EndInvoke then returns the value and rethrows any
					// exception the request raised, so the catch clauses below see the same
					// exceptions as on the direct path.
					var waitHandle = request.BeginInvoke(null, null);
					// No timeout is passed, so this blocks until the request has finished and its
					// result is ignored.
					ServerRequest.NoPaintWait(waitHandle.AsyncWaitHandle);
					result = request.EndInvoke(waitHandle);
				}
				else
					result = request.Invoke();

				var error = (result != null) ? result.Error : null;
				if (error != null)
				{
					// HandleError returns only when errorHandler accepted the error and throws
					// otherwise, so the null below is reached just for handled errors.
					HandleError(errorHandler, error);
					return null;
				}

				return result;
			}
			catch (CommunicationException e)
			{
				// FaultException derives from CommunicationException and Process has no separate
				// clause for it, so server faults end up here and are wrapped rather than passed
				// to OnError.
				throw new CommunicationErrorException(e);
			}
			catch (TimeoutException e)
			{
				// TimeoutException is not a CommunicationException, so it needs its own clause;
				// both reach callers as the same wrapper type.
				throw new CommunicationErrorException(e);
			}
		}

		public static TResult Process<TParam1, TResult>(Func<TParam1, TResult> request, TParam1 param1, RequestErrorHandler errorHandler = null)
			where TResult : class, IRequestResult
		{
			try
			{
				TResult result;
				if (PreventPaint)
				{
					var waitHandle = request.BeginInvoke(param1, null, null);
					ServerRequest.NoPaintWait(waitHandle.AsyncWaitHandle);
					result = request.EndInvoke(waitHandle);
				}
				else
					result = request.Invoke(param1);

				var error = (result != null) ? result.Error : null;
				if (error != null)
				{
					HandleError(errorHandler, error);
					return null;
				}

				return result;
			}
			catch (CommunicationException e)
			{
				throw new CommunicationErrorException(e);
			}
			catch (TimeoutException e)
			{
				throw new CommunicationErrorException(e);
			}
		}

		public static TResult Process<TParam1, TParam2, TResult>(Func<TParam1, TParam2, TResult> request, TParam1 param1, TParam2 param2, RequestErrorHandler errorHandler = null)
			where TResult : class, IRequestResult
		{
			try
			{
				TResult result;
				if (PreventPaint)
				{
					var waitHandle = request.BeginInvoke(param1, param2, null, null);
					ServerRequest.NoPaintWait(waitHandle.AsyncWaitHandle);
					result = request.EndInvoke(waitHandle);
				}
				else
					result = request.Invoke(param1, param2);

				var error = (result != null) ? result.Error : null;
				if (error != null)
				{
					HandleError(errorHandler, error);
					return null;
				}

				return result;
			}
			catch (CommunicationException e)
			{
				throw new CommunicationErrorException(e);
			}
			catch (TimeoutException e)
			{
				throw new CommunicationErrorException(e);
			}
		}

		public static TResult Process<TParam1, TParam2, TParam3, TParam4, TResult>(Func<TParam1, TParam2, TParam3, TParam4, TResult> request,
			TParam1 param1, TParam2 param2, TParam3 param3, TParam4 param4, RequestErrorHandler errorHandler = null)
			where TResult : class, IRequestResult
		{
			try
			{
				TResult result;
				if (PreventPaint)
				{
					var waitHandle = request.BeginInvoke(param1, param2, param3, param4, null, null);
					ServerRequest.NoPaintWait(waitHandle.AsyncWaitHandle);
					result = request.EndInvoke(waitHandle);
				}
				else
					result = request.Invoke(param1, param2, param3, param4);

				var error = (result != null) ? result.Error : null;
				if (error != null)
				{
					HandleError(errorHandler, error);
					return null;
				}

				return result;
			}
			catch (CommunicationException e)
			{
				throw new CommunicationErrorException(e);
			}
			catch (TimeoutException e)
			{
				throw new CommunicationErrorException(e);
			}
		}

		public static TResult Process<TParam1, TParam2, TParam3, TResult>(Func<TParam1, TParam2, TParam3, TResult> request,
			TParam1 param1, TParam2 param2, TParam3 param3, RequestErrorHandler errorHandler = null)
			where TResult : class, IRequestResult
		{
			try
			{
				TResult result;
				if (PreventPaint)
				{
					var waitHandle = request.BeginInvoke(param1, param2, param3, null, null);
					ServerRequest.NoPaintWait(waitHandle.AsyncWaitHandle);
					result = request.EndInvoke(waitHandle);
				}
				else
					result = request.Invoke(param1, param2, param3);

				var error = (result != null) ? result.Error : null;
				if (error != null)
				{
					HandleError(errorHandler, error);
					return null;
				}

				return result;
			}
			catch (CommunicationException e)
			{
				throw new CommunicationErrorException(e);
			}
			catch (TimeoutException e)
			{
				throw new CommunicationErrorException(e);
			}
		}

		#endregion

		#region Invokes

		/// <summary>
		/// Runs an action with optional retry. A null handler gives null settings, so the loop runs
		/// once. Settings are built anew on each call, so the attempt counter belongs to this call.
		/// With Retry() defaults (3 attempts, 50 ms) a request that keeps failing with a
		/// connection-type database fault runs four times: Handle returns true as the counter goes
		/// 3→2, 2→1, 1→0, sleeping before each retry, and false at 0→-1.
		/// </summary>
		public static void Invoke(Action request, FaultTypeCallback callback = null, RequestHandler handler = null)
		{
			var settings = RequestHandler.GetSettings(handler);
		    while (true)
		    {
		        try
		        {
		            if (PreventPaint)
		            {
		                var waitHandle = request.BeginInvoke(null, null);
		                ServerRequest.NoPaintWait(waitHandle.AsyncWaitHandle);
		                request.EndInvoke(waitHandle);
		            }
		            else
		                request.Invoke();
		            // Success leaves the loop; only a retried fault goes round again.
		            break;
		        }
		        catch (FaultException e)
		        {
		            // Handle accepts only a FaultException<InternalErrorData> whose detail reports
		            // a connection error while attempts remain, and sleeps before returning true;
		            // any other fault falls through to OnError.
		            if (settings != null && settings.Handle(e))
		                continue;
		            // A fault that is not retried goes to OnError with the caller's callback and
		            // the loop ends, so the method returns normally unless OnError throws.
		            ServerConnection.OnError(e, callback);
		            break;
		        }
		        catch (CommunicationException e)
		        {
		            // Reached only for non-fault communication failures, because the
		            // FaultException clause comes first; C# requires that order since
		            // FaultException derives from CommunicationException. These failures are never
		            // retried.
		            throw new CommunicationErrorException(e);
		        }
		        catch (TimeoutException e)
		        {
		            throw new CommunicationErrorException(e);
		        }
		    }
		    
		}

		/// <summary>
		/// Single-argument form of the retrying Invoke; it behaves like the parameterless one,
		/// resending the same param1 on each retry.
		/// </summary>
		public static void Invoke<T1>(Action<T1> request, T1 param1, FaultTypeCallback callback = null, RequestHandler handler = null)
		{
			var settings = RequestHandler.GetSettings(handler);
		    while (true)
		    {
		        try
		        {
		            if (PreventPaint)
		            {
		                var waitHandle = request.BeginInvoke(param1, null, null);
		                ServerRequest.NoPaintWait(waitHandle.AsyncWaitHandle);
		                request.EndInvoke(waitHandle);
		            }
		            else
		                request.Invoke(param1);
		            break;
		        }
		        catch (FaultException e)
		        {
		            if (settings!=null && settings.Handle(e))
		                continue;
		            ServerConnection.OnError(e, callback);
		            break;
		        }
		        catch (CommunicationException e)
		        {
		            throw new CommunicationErrorException(e);
		        }
		        catch (TimeoutException e)
		        {
		            throw new CommunicationErrorException(e);
		        }
		    }
		    
		}

		/// <summary>
		/// Has no RequestHandler parameter, so a fault goes to OnError after a single attempt; the
		/// three-, four- and six-argument Invoke overloads work the same way.
		/// </summary>
		public static void Invoke<T1, T2>(Action<T1, T2> request, T1 param1, T2 param2, FaultTypeCallback callback = null)
		{
			try
			{
				if (PreventPaint)
				{
					var waitHandle = request.BeginInvoke(param1, param2, null, null);
					ServerRequest.NoPaintWait(waitHandle.AsyncWaitHandle);
					request.EndInvoke(waitHandle);
				}
				else
					request.Invoke(param1, param2);
			}
			catch (FaultException e)
			{
				// After OnError the method returns normally unless OnError throws.
				ServerConnection.OnError(e, callback);
			}
			catch (CommunicationException e)
			{
				throw new CommunicationErrorException(e);
			}
			catch (TimeoutException e)
			{
				throw new CommunicationErrorException(e);
			}
		}

		public static void Invoke<T1, T2, T3>(Action<T1, T2, T3> request, T1 param1, T2 param2, T3 param3, FaultTypeCallback callback = null)
		{
			try
			{
				if (PreventPaint)
				{
					var waitHandle = request.BeginInvoke(param1, param2, param3, null, null);
					ServerRequest.NoPaintWait(waitHandle.AsyncWaitHandle);
					request.EndInvoke(waitHandle);
				}
				else
					request.Invoke(param1, param2, param3);
			}
			catch (FaultException e)
			{
				ServerConnection.OnError(e, callback);
			}
			catch (CommunicationException e)
			{
				throw new CommunicationErrorException(e);
			}
			catch (TimeoutException e)
			{
				throw new CommunicationErrorException(e);
			}
		}

		public static void Invoke<T1, T2, T3, T4>(Action<T1, T2, T3, T4> request, T1 param1, T2 param2, T3 param3, T4 param4, FaultTypeCallback callback = null)
		{
			try
			{
				if (PreventPaint)
				{
					var waitHandle = request.BeginInvoke(param1, param2, param3, param4, null, null);
					ServerRequest.NoPaintWait(waitHandle.AsyncWaitHandle);
					request.EndInvoke(waitHandle);
				}
				else
					request.Invoke(param1, param2, param3, param4);
			}
			catch (FaultException e)
			{
				ServerConnection.OnError(e, callback);
			}
			catch (CommunicationException e)
			{
				throw new CommunicationErrorException(e);
			}
			catch (TimeoutException e)
			{
				throw new CommunicationErrorException(e);
			}
		}

		public static void Invoke<T1, T2, T3, T4, T5, T6>(Action<T1, T2, T3, T4, T5, T6> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, FaultTypeCallback callback = null)
		{
			try
			{
				if (PreventPaint)
				{
					var waitHandle = request.BeginInvoke(param1, param2, param3, param4, param5, param6, null, null);
					ServerRequest.NoPaintWait(waitHandle.AsyncWaitHandle);
					request.EndInvoke(waitHandle);
				}
				else
					request.Invoke(param1, param2, param3, param4, param5, param6);
			}
			catch (FaultException e)
			{
				ServerConnection.OnError(e, callback);
			}
			catch (CommunicationException e)
			{
				throw new CommunicationErrorException(e);
			}
			catch (TimeoutException e)
			{
				throw new CommunicationErrorException(e);
			}
		}

		#endregion

		#region Send

		/// <summary>
		/// Returns the request's value, or default(TResult) when a fault was passed to OnError.
		/// That default is null for reference types and zero or false for value types, which
		/// callers cannot tell apart from a real result with that value. This overload offers no
		/// retry.
		/// </summary>
		public static TResult Send<TResult>(Func<TResult> request, FaultTypeCallback callback = null)
		{
			try
			{
				if (PreventPaint)
				{
					var waitHandle = request.BeginInvoke(null, null);
					ServerRequest.NoPaintWait(waitHandle.AsyncWaitHandle);
					return request.EndInvoke(waitHandle);
				}
				else
					return request.Invoke();
			}
			catch (FaultException e)
			{
				ServerConnection.OnError(e, callback);
				return default(TResult);
			}
			catch (CommunicationException e)
			{
				throw new CommunicationErrorException(e);
			}
			catch (TimeoutException e)
			{
				throw new CommunicationErrorException(e);
			}
		}

		/// <summary>
		/// Retrying form of Send. As in Invoke, a null handler means a single attempt, and the
		/// return inside the try ends the loop on success.
		/// </summary>
		public static TResult Send<T1, TResult>(Func<T1, TResult> request, T1 param1, FaultTypeCallback callback = null, RequestHandler handler = null)
		{
			var settings = RequestHandler.GetSettings(handler);
		    while (true)
		    {
		        try
		        {
		            if (PreventPaint)
		            {
		                var waitHandle = request.BeginInvoke(param1, null, null);
		                ServerRequest.NoPaintWait(waitHandle.AsyncWaitHandle);
		                return request.EndInvoke(waitHandle);
		            }
		            return request.Invoke(param1);
		        }
		        catch (FaultException e)
		        {
		            // A retried fault restarts the loop with the same param1, so the request must
		            // be safe to send again.
		            if (settings != null && settings.Handle(e))
		                continue;
		            ServerConnection.OnError(e, callback);
		            return default(TResult);
		        }
		        catch (CommunicationException e)
		        {
		            throw new CommunicationErrorException(e);
		        }
		        catch (TimeoutException e)
		        {
		            throw new CommunicationErrorException(e);
		        }
		    }
		    
		}

		/// <summary>
		/// Non-retrying two-argument Send; LoadIcon goes through this overload.
		/// </summary>
		public static TResult Send<T1, T2, TResult>(Func<T1, T2, TResult> request, T1 param1, T2 param2, FaultTypeCallback callback = null)
		{
			try
			{
				if (PreventPaint)
				{
					var waitHandle = request.BeginInvoke(param1, param2, null, null);
					ServerRequest.NoPaintWait(waitHandle.AsyncWaitHandle);
					return request.EndInvoke(waitHandle);
				}
				else
					return request.Invoke(param1, param2);
			}
			catch (FaultException e)
			{
				ServerConnection.OnError(e, callback);
				return default(TResult);
			}
			catch (CommunicationException e)
			{
				throw new CommunicationErrorException(e);
			}
			catch (TimeoutException e)
			{
				throw new CommunicationErrorException(e);
			}
		}

		public static TResult Send<T1, T2, T3, TResult>(Func<T1, T2, T3, TResult> request, T1 param1, T2 param2, T3 param3, FaultTypeCallback callback = null)
		{
			try
			{
				if (PreventPaint)
				{
					var waitHandle = request.BeginInvoke(param1, param2, param3, null, null);
					ServerRequest.NoPaintWait(waitHandle.AsyncWaitHandle);
					return request.EndInvoke(waitHandle);
				}
				else
					return request.Invoke(param1, param2, param3);
			}
			catch (FaultException e)
			{
				ServerConnection.OnError(e, callback);
				return default(TResult);
			}
			catch (CommunicationException e)
			{
				throw new CommunicationErrorException(e);
			}
			catch (TimeoutException e)
			{
				throw new CommunicationErrorException(e);
			}
		}

		/// <summary>
		/// Retrying four-argument Send, the only retrying overload that takes more than one
		/// argument; retries resend all four arguments unchanged.
		/// </summary>
		public static TResult Send<T1, T2, T3, T4, TResult>(Func<T1, T2, T3, T4, TResult> request, T1 param1, T2 param2, T3 param3, T4 param4, FaultTypeCallback callback = null, RequestHandler handler = null)
		{
			var settings = RequestHandler.GetSettings(handler);
		    while (true)
		    {
		        try
		        {
		            if (PreventPaint)
		            {
		                var waitHandle = request.BeginInvoke(param1, param2, param3, param4, null, null);
		                ServerRequest.NoPaintWait(waitHandle.AsyncWaitHandle);
		                return request.EndInvoke(waitHandle);
		            }
		            return request.Invoke(param1, param2, param3, param4);
		        }
		        catch (FaultException e)
		        {
		            if (settings != null && settings.Handle(e))
		                continue;
		            ServerConnection.OnError(e, callback);
		            return default(TResult);
		        }
		        catch (CommunicationException e)
		        {
		            throw new CommunicationErrorException(e);
		        }
		        catch (TimeoutException e)
		        {
		            throw new CommunicationErrorException(e);
		        }
		    }
		    
		}

		/// <summary>
		/// The five-, six- and seven-argument Send overloads follow the non-retrying pattern and
		/// return default(TResult) after OnError.
		/// </summary>
		public static TResult Send<T1, T2, T3, T4, T5, TResult>(Func<T1, T2, T3, T4, T5, TResult> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, FaultTypeCallback callback = null)
		{
			try
			{
				if (PreventPaint)
				{
					var waitHandle = request.BeginInvoke(param1, param2, param3, param4, param5, null, null);
					ServerRequest.NoPaintWait(waitHandle.AsyncWaitHandle);
					return request.EndInvoke(waitHandle);
				}
				else
					return request.Invoke(param1, param2, param3, param4, param5);
			}
			catch (FaultException e)
			{
				ServerConnection.OnError(e, callback);
				return default(TResult);
			}
			catch (CommunicationException e)
			{
				throw new CommunicationErrorException(e);
			}
			catch (TimeoutException e)
			{
				throw new CommunicationErrorException(e);
			}
		}

		public static TResult Send<T1, T2, T3, T4, T5, T6, TResult>(Func<T1, T2, T3, T4, T5, T6, TResult> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, FaultTypeCallback callback = null)
		{
			try
			{
				if (PreventPaint)
				{
					var waitHandle = request.BeginInvoke(param1, param2, param3, param4, param5, param6, null, null);
					ServerRequest.NoPaintWait(waitHandle.AsyncWaitHandle);
					return request.EndInvoke(waitHandle);
				}
				else
					return request.Invoke(param1, param2, param3, param4, param5, param6);
			}
			catch (FaultException e)
			{
				ServerConnection.OnError(e, callback);
				return default(TResult);
			}
			catch (CommunicationException e)
			{
				throw new CommunicationErrorException(e);
			}
			catch (TimeoutException e)
			{
				throw new CommunicationErrorException(e);
			}
		}

		public static TResult Send<T1, T2, T3, T4, T5, T6, T7, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, TResult> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, FaultTypeCallback callback = null)
		{
			try
			{
				if (PreventPaint)
				{
					var waitHandle = request.BeginInvoke(param1, param2, param3, param4, param5, param6, param7, null, null);
					ServerRequest.NoPaintWait(waitHandle.AsyncWaitHandle);
					return request.EndInvoke(waitHandle);
				}
				else
					return request.Invoke(param1, param2, param3, param4, param5, param6, param7);
			}
			catch (FaultException e)
			{
				ServerConnection.OnError(e, callback);
				return default(TResult);
			}
			catch (CommunicationException e)
			{
				throw new CommunicationErrorException(e);
			}
			catch (TimeoutException e)
			{
				throw new CommunicationErrorException(e);
			}
		}

		#endregion

		#region Другое

		/// <summary>
		/// Fetches an icon through GetIcon on the connection's server proxy. An id below 1, for
		/// example 0, returns null without contacting the server; a fault goes to OnError with no
		/// callback and also yields null.
		/// </summary>
		public static Byte[] LoadIcon(ServerConnection connection, IconType type, Int32 objectId)
		{
			return (objectId >= 1) ? Send(connection.Server.GetIcon, type, objectId) : null;
		}

		/// <summary>
		/// Lets errorHandler claim the error first, then throws an exception chosen by the error
		/// kind. The database flag is checked before the internal one, so if both are set the
		/// database exception wins. The method returns normally only when errorHandler returns
		/// true.
		/// </summary>
		public static void HandleError(RequestErrorHandler errorHandler, IRequestResultError error)
		{
			if ((errorHandler != null) && errorHandler(error))
				return;

			if (error.IsDatabaseError)
			{
				// Database errors must carry three StringErrorData entries in the order provider,
				// message, command; any other shape makes a cast or an index fail here.
				var provider = ((StringErrorData)error.Data[0]).Message;
				var message = ((StringErrorData)error.Data[1]).Message;
				var command = ((StringErrorData)error.Data[2]).Message;
				throw new DatabaseServerErrorException(provider, message, command);
			}

			if (error.IsInternalError)
			{
				var message = ((StringErrorData)error.Data[0]).Message;
				// Internal errors carry a StringErrorData message first and the InternalErrorData
				// detail second.
				var errorData = (InternalErrorData)error.Data[1];
				throw new InternalServerErrorException(message, errorData);
			}

			// An error of neither kind is reported as a communication error with no inner
			// exception.
			throw new CommunicationErrorException(null);
		}
		#endregion
	}
}
