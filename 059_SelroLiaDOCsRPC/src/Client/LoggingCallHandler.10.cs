/*
 * Wraps every RequestAsync overload of the base handler, for Task and ValueTask delegates taking
 * zero to eleven arguments, in one LogData record per call. Each override reads the logger from
 * Provider and turns its arguments into a string array in parameter order. It then creates the
 * LogData before calling the base, and awaits the base call once. A failure is stored on the
 * record and rethrown unchanged, and Finish runs in a finally block, so every call that reaches
 * the try ends with exactly one Finish, whether it completes or throws. The overrides differ only
 * in arity, return type, and whether the delegate itself receives the ClientCallContext.
 */
using System;
using System.Threading.Tasks;

namespace SelroLia.DOCs.RPC.Client
{
	/// <summary>
	/// Подкласс обработчика, выполняющий отправку сообщений в журнал для CallHandlerLogger.
	/// </summary>
	public partial class LoggingCallHandler : RetryCallHandler
	{
		#region
		/// <summary>
		/// Zero-argument form. No parameter array is built, so LogData is created with only the
		/// logger and the context.
		/// </summary>
		public override async Task RequestAsync
		(
			Func<ClientCallContext, Task> request,
			ClientCallContext context
		)
		{
			// The logger reference is copied into a local once, so the code before and after the
			// await works with the same instance even if Provider.Logger is changed meanwhile.
			var logger = Provider.Logger;
			// The record is created before the base call starts, so whatever its constructor
			// captures comes before the request. If the constructor throws, the request is never
			// made and the finally below does not run.
			var log = new LogData(logger, context);
			try
			{
				// ConfigureAwait(false) lets the catch and finally blocks resume without the
				// caller's synchronization context, so Finish may run on a thread-pool thread.
				await base.RequestAsync(request, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				// Every exception type lands here, including an OperationCanceledException from a
				// cancelled call, so cancellation is stored on the record the same way as any
				// other failure.
				log.Exception = exception;
				// A bare throw rethrows the same exception object with its original stack trace,
				// so callers see the base handler's failure exactly as if no logging wrapper stood
				// in between.
				throw;
			}
			finally
			{
				// Runs on success and failure alike. On failure it runs after Exception has been
				// assigned, so Finish sees the stored exception. On success, Exception keeps
				// whatever value LogData had after construction.
				log.Finish();
			}
		}

		/// <summary>
		/// One-argument form. The parameters array always has exactly one entry, matching the
		/// single argument.
		/// </summary>
		public override async Task RequestAsync<T1>
		(
			Func<T1, ClientCallContext, Task> request,
			T1 param1,
			ClientCallContext context
		)
		{
			var logger = Provider.Logger;
			// Each argument goes through ?.ToString(), so a null reference argument yields a null
			// entry instead of a NullReferenceException. The strings are taken before the request
			// runs, so they reflect argument state at call time. A ToString that throws stops the
			// call before LogData exists and before the request is sent.
			var parameters = new[]
			{
				param1?.ToString (),
			};
			// Unlike the zero-argument form, the parameter strings are handed to the LogData
			// constructor together with the logger and context.
			var log = new LogData(logger, context, parameters);
			try
			{
				// The base receives the original typed argument, not its string form; the strings
				// serve only the log record.
				await base.RequestAsync(request, param1, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				log.Exception = exception;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		/// <summary>
		/// Two-argument form. Array order follows parameter order; for example, arguments (5, null)
		/// give the entries "5" and null, in that order.
		/// </summary>
		public override async Task RequestAsync<T1, T2>
		(
			Func<T1, T2, ClientCallContext, Task> request,
			T1 param1,
			T2 param2,
			ClientCallContext context
		)
		{
			var logger = Provider.Logger;
			var parameters = new[]
			{
				param1?.ToString (),
				param2?.ToString (),
			};
			var log = new LogData(logger, context, parameters);
			try
			{
				// The whole base call, whatever work it does before its task completes, is covered
				// by this single LogData record.
				await base.RequestAsync(request, param1, param2, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				log.Exception = exception;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		/// <summary>
		/// Three-argument form. The array length always equals the arity, here 3, and null entries
		/// stay in place, so positions remain aligned with the arguments.
		/// </summary>
		public override async Task RequestAsync<T1, T2, T3>
		(
			Func<T1, T2, T3, ClientCallContext, Task> request,
			T1 param1,
			T2 param2,
			T3 param3,
			ClientCallContext context
		)
		{
			var logger = Provider.Logger;
			var parameters = new[]
			{
				param1?.ToString (),
				param2?.ToString (),
				param3?.ToString (),
			};
			var log = new LogData(logger, context, parameters);
			try
			{
				// Only an exception that surfaces from this awaited task is recorded; anything the
				// base handles internally never reaches the catch below.
				await base.RequestAsync (request, param1, param2, param3, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				log.Exception = exception;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		/// <summary>
		/// Four-argument form. Apart from arity it matches the others line for line, so a change to
		/// the logging steps has to be repeated in every override of both regions.
		/// </summary>
		public override async Task RequestAsync<T1, T2, T3, T4>
		(
			Func<T1, T2, T3, T4, ClientCallContext, Task> request,
			T1 param1,
			T2 param2,
			T3 param3,
			T4 param4,
			ClientCallContext context
		)
		{
			var logger = Provider.Logger;
			var parameters = new[]
			{
				param1?.ToString (),
				param2?.ToString (),
				param3?.ToString (),
				param4?.ToString (),
			};
			var log = new LogData(logger, context, parameters);
			try
			{
				// All four arguments and the context are passed through in their original order,
				// so the delegate receives exactly what the caller supplied.
				await base.RequestAsync(request, param1, param2, param3, param4, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				log.Exception = exception;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		/// <summary>
		/// Five-argument form, built from the same steps: logger, string array, LogData, awaited
		/// base call, recorded exception, Finish.
		/// </summary>
		public override async Task RequestAsync<T1, T2, T3, T4, T5>
		(
			Func<T1, T2, T3, T4, T5, ClientCallContext, Task> request,
			T1 param1,
			T2 param2,
			T3 param3,
			T4 param4,
			T5 param5,
			ClientCallContext context
		)
		{
			var logger = Provider.Logger;
			var parameters = new[]
			{
				param1?.ToString (),
				param2?.ToString (),
				param3?.ToString (),
				param4?.ToString (),
				param5?.ToString (),
			};
			var log = new LogData(logger, context, parameters);
			try
			{
				await base.RequestAsync(request, param1, param2, param3, param4, param5, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				log.Exception = exception;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		/// <summary>
		/// Six-argument form. The array literal carries six entries in parameter order.
		/// </summary>
		public override async Task RequestAsync<T1, T2, T3, T4, T5, T6>
		(
			Func<T1, T2, T3, T4, T5, T6, ClientCallContext, Task> request,
			T1 param1,
			T2 param2,
			T3 param3,
			T4 param4,
			T5 param5,
			T6 param6,
			ClientCallContext context
		)
		{
			var logger = Provider.Logger;
			var parameters = new[]
			{
				param1?.ToString (),
				param2?.ToString (),
				param3?.ToString (),
				param4?.ToString (),
				param5?.ToString (),
				param6?.ToString (),
			};
			var log = new LogData(logger, context, parameters);
			try
			{
				await base.RequestAsync(request, param1, param2, param3, param4, param5, param6, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				// The exception is stored before being rethrown, so the finally block that follows
				// already sees it.
				log.Exception = exception;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		/// <summary>
		/// Seven-argument form, following the same sequence as the shorter overloads.
		/// </summary>
		public override async Task RequestAsync<T1, T2, T3, T4, T5, T6, T7>
		(
			Func<T1, T2, T3, T4, T5, T6, T7, ClientCallContext, Task> request,
			T1 param1,
			T2 param2,
			T3 param3,
			T4 param4,
			T5 param5,
			T6 param6,
			T7 param7,
			ClientCallContext context
		)
		{
			var logger = Provider.Logger;
			var parameters = new[]
			{
				param1?.ToString (),
				param2?.ToString (),
				param3?.ToString (),
				param4?.ToString (),
				param5?.ToString (),
				param6?.ToString (),
				param7?.ToString (),
			};
			var log = new LogData(logger, context, parameters);
			try
			{
				await base.RequestAsync(request, param1, param2, param3, param4, param5, param6, param7, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				log.Exception = exception;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		/// <summary>
		/// Eight-argument form. The eight strings are built eagerly, even when the call later
		/// fails, because the array exists before the try starts.
		/// </summary>
		public override async Task RequestAsync<T1, T2, T3, T4, T5, T6, T7, T8>
		(
			Func<T1, T2, T3, T4, T5, T6, T7, T8, ClientCallContext, Task> request,
			T1 param1,
			T2 param2,
			T3 param3,
			T4 param4,
			T5 param5,
			T6 param6,
			T7 param7,
			T8 param8,
			ClientCallContext context
		)
		{
			var logger = Provider.Logger;
			var parameters = new[]
			{
				param1?.ToString (),
				param2?.ToString (),
				param3?.ToString (),
				param4?.ToString (),
				param5?.ToString (),
				param6?.ToString (),
				param7?.ToString (),
				param8?.ToString (),
			};
			var log = new LogData(logger, context, parameters);
			try
			{
				await base.RequestAsync(request, param1, param2, param3, param4, param5, param6, param7, param8, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				log.Exception = exception;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		/// <summary>
		/// Nine-argument form; nine ToString calls run before the request begins.
		/// </summary>
		public override async Task RequestAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9>
		(
			Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, ClientCallContext, Task> request,
			T1 param1,
			T2 param2,
			T3 param3,
			T4 param4,
			T5 param5,
			T6 param6,
			T7 param7,
			T8 param8,
			T9 param9,
			ClientCallContext context
		)
		{
			var logger = Provider.Logger;
			var parameters = new[]
			{
				param1?.ToString (),
				param2?.ToString (),
				param3?.ToString (),
				param4?.ToString (),
				param5?.ToString (),
				param6?.ToString (),
				param7?.ToString (),
				param8?.ToString (),
				param9?.ToString (),
			};
			var log = new LogData(logger, context, parameters);
			try
			{
				await base.RequestAsync(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				log.Exception = exception;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		/// <summary>
		/// Ten-argument form whose delegate takes the ClientCallContext as its final parameter.
		/// </summary>
		public override async Task RequestAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>
		(
			Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, ClientCallContext, Task> request,
			T1 param1,
			T2 param2,
			T3 param3,
			T4 param4,
			T5 param5,
			T6 param6,
			T7 param7,
			T8 param8,
			T9 param9,
			T10 param10,
			ClientCallContext context
		)
		{
			var logger = Provider.Logger;
			var parameters = new[]
			{
				param1?.ToString (),
				param2?.ToString (),
				param3?.ToString (),
				param4?.ToString (),
				param5?.ToString (),
				param6?.ToString (),
				param7?.ToString (),
				param8?.ToString (),
				param9?.ToString (),
				param10?.ToString (),
			};
			var log = new LogData(logger, context, parameters);
			try
			{
				await base.RequestAsync(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				log.Exception = exception;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		/// <summary>
		/// Ten-argument form whose delegate does not take the ClientCallContext. The context is
		/// still given to LogData and to the base call, so logging sees the same context as in the
		/// overload above.
		/// </summary>
		public override async Task RequestAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>
		(
			Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, Task> request,
			T1 param1,
			T2 param2,
			T3 param3,
			T4 param4,
			T5 param5,
			T6 param6,
			T7 param7,
			T8 param8,
			T9 param9,
			T10 param10,
			ClientCallContext context
		)
		{
			var logger = Provider.Logger;
			var parameters = new[]
			{
				param1?.ToString (),
				param2?.ToString (),
				param3?.ToString (),
				param4?.ToString (),
				param5?.ToString (),
				param6?.ToString (),
				param7?.ToString (),
				param8?.ToString (),
				param9?.ToString (),
				param10?.ToString (),
			};
			var log = new LogData(logger, context, parameters);
			try
			{
				// The context is forwarded here even though the delegate cannot receive it, which
				// keeps this overload's base call shaped like the context-taking one.
				await base.RequestAsync(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				log.Exception = exception;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		/// <summary>
		/// Eleven-argument form with the context passed to the delegate. Eleven is the largest
		/// arity in this file.
		/// </summary>
		public override async Task RequestAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>
		(
			Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, ClientCallContext, Task> request,
			T1 param1,
			T2 param2,
			T3 param3,
			T4 param4,
			T5 param5,
			T6 param6,
			T7 param7,
			T8 param8,
			T9 param9,
			T10 param10,
			T11 param11,
			ClientCallContext context
		)
		{
			var logger = Provider.Logger;
			var parameters = new[]
			{
				param1?.ToString (),
				param2?.ToString (),
				param3?.ToString (),
				param4?.ToString (),
				param5?.ToString (),
				param6?.ToString (),
				param7?.ToString (),
				param8?.ToString (),
				param9?.ToString (),
				param10?.ToString (),
				param11?.ToString (),
			};
			var log = new LogData(logger, context, parameters);
			try
			{
				await base.RequestAsync(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				log.Exception = exception;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		/// <summary>
		/// Eleven-argument form whose delegate omits the ClientCallContext. Logging and the base
		/// call still receive the context.
		/// </summary>
		public override async Task RequestAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>
		(
			Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, Task> request,
			T1 param1,
			T2 param2,
			T3 param3,
			T4 param4,
			T5 param5,
			T6 param6,
			T7 param7,
			T8 param8,
			T9 param9,
			T10 param10,
			T11 param11,
			ClientCallContext context
		)
		{
			var logger = Provider.Logger;
			var parameters = new[]
			{
				param1?.ToString (),
				param2?.ToString (),
				param3?.ToString (),
				param4?.ToString (),
				param5?.ToString (),
				param6?.ToString (),
				param7?.ToString (),
				param8?.ToString (),
				param9?.ToString (),
				param10?.ToString (),
				param11?.ToString (),
			};
			var log = new LogData(logger, context, parameters);
			try
			{
				await base.RequestAsync(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				log.Exception = exception;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}
		#endregion

		#region
		/// <summary>
		/// Zero-argument ValueTask counterpart of the first Task override, with the same order of
		/// steps. Being async, it returns its own ValueTask and awaits the base one exactly once,
		/// which a ValueTask requires.
		/// </summary>
		public override async ValueTask RequestAsync
		(
			Func<ClientCallContext, ValueTask> request,
			ClientCallContext context
		)
		{
			var logger = Provider.Logger;
			var log = new LogData(logger, context);
			try
			{
				// A ValueTask that the base returns already completed is continued synchronously;
				// ConfigureAwait(false) only matters when it completes later.
				await base.RequestAsync(request, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				log.Exception = exception;
				// As in the Task region, the bare throw keeps the original exception and stack
				// trace, and it surfaces to the caller through the returned ValueTask.
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		/// <summary>
		/// One-argument ValueTask form. The single argument becomes the single array entry.
		/// </summary>
		public override async ValueTask RequestAsync<T1>
		(
			Func<T1, ClientCallContext, ValueTask> request,
			T1 param1,
			ClientCallContext context
		)
		{
			var logger = Provider.Logger;
			var parameters = new[]
			{
				param1?.ToString (),
			};
			// LogData is built before the try, as in the Task overloads, so a failing constructor
			// skips both the request and Finish.
			var log = new LogData(logger, context, parameters);
			try
			{
				await base.RequestAsync(request, param1, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				log.Exception = exception;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		/// <summary>
		/// Two-argument ValueTask form; entries keep parameter order, and null arguments give null
		/// entries.
		/// </summary>
		public override async ValueTask RequestAsync<T1, T2>
		(
			Func<T1, T2, ClientCallContext, ValueTask> request,
			T1 param1,
			T2 param2,
			ClientCallContext context
		)
		{
			var logger = Provider.Logger;
			var parameters = new[]
			{
				param1?.ToString (),
				param2?.ToString (),
			};
			var log = new LogData(logger, context, parameters);
			try
			{
				await base.RequestAsync(request, param1, param2, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				log.Exception = exception;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		/// <summary>
		/// Three-argument ValueTask form, identical in steps to its Task counterpart apart from the
		/// awaited type.
		/// </summary>
		public override async ValueTask RequestAsync<T1, T2, T3>
		(
			Func<T1, T2, T3, ClientCallContext, ValueTask> request,
			T1 param1,
			T2 param2,
			T3 param3,
			ClientCallContext context
		)
		{
			var logger = Provider.Logger;
			var parameters = new[]
			{
				param1?.ToString (),
				param2?.ToString (),
				param3?.ToString (),
			};
			var log = new LogData(logger, context, parameters);
			try
			{
				await base.RequestAsync (request, param1, param2, param3, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				log.Exception = exception;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		/// <summary>
		/// Four-argument ValueTask form.
		/// </summary>
		public override async ValueTask RequestAsync<T1, T2, T3, T4>
		(
			Func<T1, T2, T3, T4, ClientCallContext, ValueTask> request,
			T1 param1,
			T2 param2,
			T3 param3,
			T4 param4,
			ClientCallContext context
		)
		{
			var logger = Provider.Logger;
			var parameters = new[]
			{
				param1?.ToString (),
				param2?.ToString (),
				param3?.ToString (),
				param4?.ToString (),
			};
			var log = new LogData(logger, context, parameters);
			try
			{
				await base.RequestAsync(request, param1, param2, param3, param4, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				log.Exception = exception;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		/// <summary>
		/// Five-argument ValueTask form. Five strings are built before the base call.
		/// </summary>
		public override async ValueTask RequestAsync<T1, T2, T3, T4, T5>
		(
			Func<T1, T2, T3, T4, T5, ClientCallContext, ValueTask> request,
			T1 param1,
			T2 param2,
			T3 param3,
			T4 param4,
			T5 param5,
			ClientCallContext context
		)
		{
			var logger = Provider.Logger;
			var parameters = new[]
			{
				param1?.ToString (),
				param2?.ToString (),
				param3?.ToString (),
				param4?.ToString (),
				param5?.ToString (),
			};
			var log = new LogData(logger, context, parameters);
			try
			{
				await base.RequestAsync(request, param1, param2, param3, param4, param5, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				log.Exception = exception;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		/// <summary>
		/// Six-argument ValueTask form.
		/// </summary>
		public override async ValueTask RequestAsync<T1, T2, T3, T4, T5, T6>
		(
			Func<T1, T2, T3, T4, T5, T6, ClientCallContext, ValueTask> request,
			T1 param1,
			T2 param2,
			T3 param3,
			T4 param4,
			T5 param5,
			T6 param6,
			ClientCallContext context
		)
		{
			var logger = Provider.Logger;
			var parameters = new[]
			{
				param1?.ToString (),
				param2?.ToString (),
				param3?.ToString (),
				param4?.ToString (),
				param5?.ToString (),
				param6?.ToString (),
			};
			var log = new LogData(logger, context, parameters);
			try
			{
				await base.RequestAsync(request, param1, param2, param3, param4, param5, param6, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				// Any exception type, cancellation included, is stored before rethrowing, so
				// Finish always runs after the assignment on the failure path.
				log.Exception = exception;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		/// <summary>
		/// Seven-argument ValueTask form.
		/// </summary>
		public override async ValueTask RequestAsync<T1, T2, T3, T4, T5, T6, T7>
		(
			Func<T1, T2, T3, T4, T5, T6, T7, ClientCallContext, ValueTask> request,
			T1 param1,
			T2 param2,
			T3 param3,
			T4 param4,
			T5 param5,
			T6 param6,
			T7 param7,
			ClientCallContext context
		)
		{
			var logger = Provider.Logger;
			var parameters = new[]
			{
				param1?.ToString (),
				param2?.ToString (),
				param3?.ToString (),
				param4?.ToString (),
				param5?.ToString (),
				param6?.ToString (),
				param7?.ToString (),
			};
			var log = new LogData(logger, context, parameters);
			try
			{
				await base.RequestAsync(request, param1, param2, param3, param4, param5, param6, param7, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				log.Exception = exception;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		/// <summary>
		/// Eight-argument ValueTask form.
		/// </summary>
		public override async ValueTask RequestAsync<T1, T2, T3, T4, T5, T6, T7, T8>
		(
			Func<T1, T2, T3, T4, T5, T6, T7, T8, ClientCallContext, ValueTask> request,
			T1 param1,
			T2 param2,
			T3 param3,
			T4 param4,
			T5 param5,
			T6 param6,
			T7 param7,
			T8 param8,
			ClientCallContext context
		)
		{
			var logger = Provider.Logger;
			var parameters = new[]
			{
				param1?.ToString (),
				param2?.ToString (),
				param3?.ToString (),
				param4?.ToString (),
				param5?.ToString (),
				param6?.ToString (),
				param7?.ToString (),
				param8?.ToString (),
			};
			var log = new LogData(logger, context, parameters);
			try
			{
				await base.RequestAsync(request, param1, param2, param3, param4, param5, param6, param7, param8, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				log.Exception = exception;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		/// <summary>
		/// Nine-argument ValueTask form.
		/// </summary>
		public override async ValueTask RequestAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9>
		(
			Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, ClientCallContext, ValueTask> request,
			T1 param1,
			T2 param2,
			T3 param3,
			T4 param4,
			T5 param5,
			T6 param6,
			T7 param7,
			T8 param8,
			T9 param9,
			ClientCallContext context
		)
		{
			var logger = Provider.Logger;
			var parameters = new[]
			{
				param1?.ToString (),
				param2?.ToString (),
				param3?.ToString (),
				param4?.ToString (),
				param5?.ToString (),
				param6?.ToString (),
				param7?.ToString (),
				param8?.ToString (),
				param9?.ToString (),
			};
			var log = new LogData(logger, context, parameters);
			try
			{
				await base.RequestAsync(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				log.Exception = exception;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		/// <summary>
		/// Ten-argument ValueTask form whose delegate receives the ClientCallContext.
		/// </summary>
		public override async ValueTask RequestAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>
		(
			Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, ClientCallContext, ValueTask> request,
			T1 param1,
			T2 param2,
			T3 param3,
			T4 param4,
			T5 param5,
			T6 param6,
			T7 param7,
			T8 param8,
			T9 param9,
			T10 param10,
			ClientCallContext context
		)
		{
			var logger = Provider.Logger;
			var parameters = new[]
			{
				param1?.ToString (),
				param2?.ToString (),
				param3?.ToString (),
				param4?.ToString (),
				param5?.ToString (),
				param6?.ToString (),
				param7?.ToString (),
				param8?.ToString (),
				param9?.ToString (),
				param10?.ToString (),
			};
			var log = new LogData(logger, context, parameters);
			try
			{
				await base.RequestAsync(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				log.Exception = exception;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		/// <summary>
		/// Ten-argument ValueTask form whose delegate omits the context. LogData and the base call
		/// still receive it.
		/// </summary>
		public override async ValueTask RequestAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>
		(
			Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, ValueTask> request,
			T1 param1,
			T2 param2,
			T3 param3,
			T4 param4,
			T5 param5,
			T6 param6,
			T7 param7,
			T8 param8,
			T9 param9,
			T10 param10,
			ClientCallContext context
		)
		{
			var logger = Provider.Logger;
			var parameters = new[]
			{
				param1?.ToString (),
				param2?.ToString (),
				param3?.ToString (),
				param4?.ToString (),
				param5?.ToString (),
				param6?.ToString (),
				param7?.ToString (),
				param8?.ToString (),
				param9?.ToString (),
				param10?.ToString (),
			};
			var log = new LogData(logger, context, parameters);
			try
			{
				await base.RequestAsync(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				log.Exception = exception;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		/// <summary>
		/// Eleven-argument ValueTask form, the largest arity, with the context passed to the
		/// delegate.
		/// </summary>
		public override async ValueTask RequestAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>
		(
			Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, ClientCallContext, ValueTask> request,
			T1 param1,
			T2 param2,
			T3 param3,
			T4 param4,
			T5 param5,
			T6 param6,
			T7 param7,
			T8 param8,
			T9 param9,
			T10 param10,
			T11 param11,
			ClientCallContext context
		)
		{
			var logger = Provider.Logger;
			var parameters = new[]
			{
				param1?.ToString (),
				param2?.ToString (),
				param3?.ToString (),
				param4?.ToString (),
				param5?.ToString (),
				param6?.ToString (),
				param7?.ToString (),
				param8?.ToString (),
				param9?.ToString (),
				param10?.ToString (),
				param11?.ToString (),
			};
			var log = new LogData(logger, context, parameters);
			try
			{
				await base.RequestAsync(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				log.Exception = exception;
				throw;
			}
			finally
			{
				log.Finish();
			}
		}

		/// <summary>
		/// Eleven-argument ValueTask form whose delegate omits the context, mirroring the last Task
		/// overload.
		/// </summary>
		public override async ValueTask RequestAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>
		(
			Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, ValueTask> request,
			T1 param1,
			T2 param2,
			T3 param3,
			T4 param4,
			T5 param5,
			T6 param6,
			T7 param7,
			T8 param8,
			T9 param9,
			T10 param10,
			T11 param11,
			ClientCallContext context
		)
		{
			var logger = Provider.Logger;
			var parameters = new[]
			{
				param1?.ToString (),
				param2?.ToString (),
				param3?.ToString (),
				param4?.ToString (),
				param5?.ToString (),
				param6?.ToString (),
				param7?.ToString (),
				param8?.ToString (),
				param9?.ToString (),
				param10?.ToString (),
				param11?.ToString (),
			};
			var log = new LogData(logger, context, parameters);
			try
			{
				await base.RequestAsync(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11, context).ConfigureAwait(false);
			}
			catch (Exception exception)
			{
				log.Exception = exception;
				throw;
			}
			finally
			{
				// The last Finish in the file follows the same rule as every other: it runs once
				// per call that reached the try, on either outcome.
				log.Finish();
			}
		}
		#endregion
	}
}
