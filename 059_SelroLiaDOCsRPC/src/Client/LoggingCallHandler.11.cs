using System;
using System.Threading.Tasks;

using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.RPC.Client
{
	/// <summary>
	/// Удаленный вызов, который ведет запись действий в лог.
	/// </summary>
	public partial class LoggingCallHandler : RetryCallHandler
	{
#pragma warning disable IDE0007 // Использовать неявные типы
#pragma warning disable CS1573
		#region Call

		/// <summary>
		/// Вызов метода с указанным обработчиком.
		/// </summary>
		/// <typeparam name="T1">Тип первого параметра метода.</typeparam>
		/// <param name="param1">Первый параметр метода.</param>
		/// <param name="param2">Второй параметр метода.</param>
		/// <param name="param3">Третий параметр метода.</param>
		/// <param name="param4">Четвертый параметр метода.</param>
		/// <param name="param5">Пятый параметр метода.</param>
		/// <param name="param6">Шестой параметр метода.</param>
		/// <param name="param7">Седьмой параметр метода.</param>
		/// <param name="param8">Восьмой параметр метода.</param>
		/// <param name="param9">Девятый параметр метода.</param>
		/// <param name="param10">Десятый параметр метода.</param>
		/// <param name="param11">Одиннадцатый параметр метода.</param>
		/// <param name="param12">Двенадцатый параметр метода.</param>
		/// <param name="request">Метод вызова.</param>
		/// <param name="context">Контекст вызова метода.</param>
		/// <returns>Результат вызова.</returns>
		public async override ValueTask Call<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12>(
			Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, ClientCallContext, ValueTask> request,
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
			T12 param12,
			ClientCallContext context
		)
		{
			// Arguments are turned into strings before the base call runs, so the log holds their
			// values as they were passed; a null argument is recorded as null instead of throwing,
			// because of the ?. operator.
			LogData data = new LogData(base.Provider.Logger, context, param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString(), param5?.ToString(), param6?.ToString(), param7?.ToString(), param8?.ToString(), param9?.ToString(), param10?.ToString(), param11?.ToString(), param12?.ToString());
			try
			{
				// The base call does the retrying, so the whole retry sequence sits inside this
				// one try block and produces exactly one log entry, not one per attempt.
				await base.Call(request, param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11, param12, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				// The exception is stored only when the base call gives up and rethrows; failures
				// that a later retry recovers from are never seen here.
				data.Exception = e;
				// A bare throw keeps the original stack trace, and the caller receives the same
				// exception it would get without logging.
				throw;
			}
			finally
			{
				// Finish runs on success and on failure alike, so every call that got past the
				// constructor ends with exactly one completed log record; on failure Exception is
				// already set by this point.
				data.Finish();
			}
		}

		#endregion
		#region CallForResult

		/// <summary>
		/// Вызов метода с указанным обработчиком.
		/// </summary>
		/// <typeparam name="T1">Тип первого параметра метода.</typeparam>
		/// <typeparam name="TResult">Тип результата метода.</typeparam>
		/// <param name="param1">Первый параметр метода.</param>
		/// <param name="request">Метод вызова.</param>
		/// <param name="context">Контекст вызова метода.</param>
		/// <returns>Результат вызова.</returns>
		public async override ValueTask<Message<TResult>> CallForResult<T1, TResult>(
			Func<T1, ClientCallContext, ValueTask<Message<TResult>>> request,
			T1 param1,
			ClientCallContext context
		)
		{
			// The same pattern as Call, with one argument string passed to the log record.
			LogData data = new LogData(base.Provider.Logger, context, param1?.ToString());
			try
			{
				// The result is returned from inside try, so finally still runs Finish before the
				// caller receives the Message.
				return await base.CallForResult(request, param1, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				// If the base call throws, no Message is produced, and the log record holds only
				// the arguments and the exception.
				data.Exception = e;
				throw;
			}
			finally
			{
				data.Finish();
			}
		}

		/// <summary>
		/// Вызов метода с указанным обработчиком.
		/// </summary>
		/// <typeparam name="T1">Тип первого параметра метода.</typeparam>
		/// <typeparam name="T2">Тип второго параметра метода.</typeparam>
		/// <typeparam name="TResult">Тип результата метода.</typeparam>
		/// <param name="param1">Первый параметр метода.</param>
		/// <param name="param2">Второй параметр метода.</param>
		/// <param name="request">Метод вызова.</param>
		/// <param name="context">Контекст вызова метода.</param>
		/// <returns>Результат вызова.</returns>
		public async override ValueTask<Message<TResult>> CallForResult<T1, T2, TResult>(
			Func<T1, T2, ClientCallContext, ValueTask<Message<TResult>>> request,
			T1 param1,
			T2 param2,
			ClientCallContext context
		)
		{
			// Arguments are logged in the same order as they are passed to the request, so the
			// position in the log matches the parameter.
			LogData data = new LogData(base.Provider.Logger, context, param1?.ToString(), param2?.ToString());
			try
			{
				// The overload picked on the base matches this arity, which keeps the retry logic
				// for two-argument calls.
				return await base.CallForResult(request, param1, param2, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				data.Exception = e;
				throw;
			}
			finally
			{
				data.Finish();
			}
		}

		/// <summary>
		/// Вызов метода с указанным обработчиком.
		/// </summary>
		/// <typeparam name="T1">Тип первого параметра метода.</typeparam>
		/// <typeparam name="T2">Тип второго параметра метода.</typeparam>
		/// <typeparam name="T3">Тип третьего параметра метода.</typeparam>
		/// <typeparam name="TResult">Тип результата метода.</typeparam>
		/// <param name="param1">Первый параметр метода.</param>
		/// <param name="param2">Второй параметр метода.</param>
		/// <param name="param3">Третий параметр метода.</param>
		/// <param name="request">Метод вызова.</param>
		/// <param name="context">Контекст вызова метода.</param>
		/// <returns>Результат вызова.</returns>
		public async override ValueTask<Message<TResult>> CallForResult<T1, T2, T3, TResult>(
			Func<T1, T2, T3, ClientCallContext, ValueTask<Message<TResult>>> request,
			T1 param1,
			T2 param2,
			T3 param3,
			ClientCallContext context
		)
		{
			// Each CallForResult overload differs only in arity; a change to the logging steps has
			// to be made in all of them and in Call.
			LogData data = new LogData(base.Provider.Logger, context, param1?.ToString(), param2?.ToString(), param3?.ToString());
			try
			{
				// Awaiting here rather than returning the ValueTask directly keeps the try, catch
				// and finally around the whole asynchronous call.
				return await base.CallForResult(request, param1, param2, param3, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				data.Exception = e;
				throw;
			}
			finally
			{
				data.Finish();
			}
		}

		/// <summary>
		/// Вызов метода с указанным обработчиком.
		/// </summary>
		/// <typeparam name="T1">Тип первого параметра метода.</typeparam>
		/// <typeparam name="T2">Тип второго параметра метода.</typeparam>
		/// <typeparam name="T3">Тип третьего параметра метода.</typeparam>
		/// <typeparam name="T4">Тип четвертого параметра метода.</typeparam>
		/// <typeparam name="TResult">Тип результата метода.</typeparam>
		/// <param name="param1">Первый параметр метода.</param>
		/// <param name="param2">Второй параметр метода.</param>
		/// <param name="param3">Третий параметр метода.</param>
		/// <param name="param4">Четвертый параметр метода.</param>
		/// <param name="request">Метод вызова.</param>
		/// <param name="context">Контекст вызова метода.</param>
		/// <returns>Результат вызова.</returns>
		public async override ValueTask<Message<TResult>> CallForResult<T1, T2, T3, T4, TResult>(
			Func<T1, T2, T3, T4, ClientCallContext, ValueTask<Message<TResult>>> request,
			T1 param1,
			T2 param2,
			T3 param3,
			T4 param4,
			ClientCallContext context
		)
		{
			// A ToString override that throws would fail here, before the remote call is made and
			// before any log record exists.
			LogData data = new LogData(base.Provider.Logger, context, param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString());
			try
			{
				return await base.CallForResult(request, param1, param2, param3, param4, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				data.Exception = e;
				throw;
			}
			finally
			{
				data.Finish();
			}
		}

		/// <summary>
		/// Вызов метода с указанным обработчиком.
		/// </summary>
		/// <typeparam name="T1">Тип первого параметра метода.</typeparam>
		/// <typeparam name="T2">Тип второго параметра метода.</typeparam>
		/// <typeparam name="T3">Тип третьего параметра метода.</typeparam>
		/// <typeparam name="T4">Тип четвертого параметра метода.</typeparam>
		/// <typeparam name="T5">Тип пятого параметра метода.</typeparam>
		/// <typeparam name="TResult">Тип результата метода.</typeparam>
		/// <param name="param1">Первый параметр метода.</param>
		/// <param name="param2">Второй параметр метода.</param>
		/// <param name="param3">Третий параметр метода.</param>
		/// <param name="param4">Четвертый параметр метода.</param>
		/// <param name="param5">Пятый параметр метода.</param>
		/// <param name="request">Метод вызова.</param>
		/// <param name="context">Контекст вызова метода.</param>
		/// <returns>Результат вызова.</returns>
		public async override ValueTask<Message<TResult>> CallForResult<T1, T2, T3, T4, T5, TResult>(
			Func<T1, T2, T3, T4, T5, ClientCallContext, ValueTask<Message<TResult>>> request,
			T1 param1,
			T2 param2,
			T3 param3,
			T4 param4,
			T5 param5,
			ClientCallContext context
		)
		{
			// Five string values plus the context are passed, in the same way as the smaller
			// overloads.
			LogData data = new LogData(base.Provider.Logger, context, param1?.ToString(), param2?.ToString(), param3?.ToString(), param4?.ToString(), param5?.ToString());
			try
			{
				// The same request delegate is handed on to the base, which may invoke it several
				// times if it retries.
				return await base.CallForResult(request, param1, param2, param3, param4, param5, context).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				data.Exception = e;
				throw;
			}
			finally
			{
				data.Finish();
			}
		}

		#endregion
#pragma warning restore CS1573
#pragma warning restore IDE0007 // Использовать неявные типы
	}
}
