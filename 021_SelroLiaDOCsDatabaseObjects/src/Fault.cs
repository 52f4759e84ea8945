namespace SelroLia.DOCs.DatabaseObjects
{
	using System;
	using Common;
	using Common.Errors;
	using Common.Extensions;
	using Data;
	using Database;
	using RPC.Exceptions;

	/// <summary>
	/// Класс, обрабатывающий ошибки возникшие в процессе работы.
	/// </summary>
	/// <remarks>
	/// На данный момент класс обрабатывает исключения из групп QueryExecuteException и InternalExceptions.
	/// Для изменения поведения нужно использовать события Fault.QueryExecuteError и Fault.Error.
	/// </remarks>
	public static class Fault
	{
		public delegate void ErrorHandler(Exception exception);

		public delegate void QueryExecuteErrorHandler(string message);

		/// <summary>
		/// Subscribers receive only the message text, never the exception object.
		/// </summary>
		public static event QueryExecuteErrorHandler QueryExecuteError;

		public static event ErrorHandler Error;

		/// <summary>
		/// Сообщает об ошибке подписчикам события Error.
		/// </summary>
		/// <param name="exception">Ошибка.</param>
		public static void LogError(Exception exception)
		{
			// With no subscribers the error is dropped silently.
			Error?.Invoke(exception);
		}

		/// <summary>
		/// Сообщает об ошибке выполнения запроса подписчикам события QueryExecuteError.
		/// </summary>
		/// <param name="exception">Ошибка.</param>
		public static void LogQueryExecuteError(QueryExecuteException exception)
		{
			// Only one level is unwrapped. The inner message is preferred when present, otherwise
			// the wrapper's own message is used.
			string message = exception.InnerException != null ? exception.InnerException.Message : exception.Message;
			QueryExecuteError?.Invoke(message);
		}

		/// <summary>
		/// Создаёт сообщение об ошибке с внутренним кодом на основе внутренней ошибки.
		/// Сам кода на основе внутренней ошибки создаётся в методе Build(string,Exception).
		/// </summary>
		/// <param name="internalError">Внутренняя ошибка.</param>
		/// <param name="exception">Исключение.</param>
		/// <returns>Созданное исключение.</returns>
		public static ServiceDetailException Build(InernalError internalError, Exception exception)
		{
			// The enum becomes its numeric value as text, so a member whose value is 12 gives
			// subCode "12".
			return Build(((int)internalError).ToString(), exception);
		}

		/// <summary>
		/// Создаёт сообщение об ошибке с внутренним кодом.
		/// </summary>
		/// <param name="subCode">Внутренний код ошибки.</param>
		/// <param name="exception">Исключение.</param>
		/// <returns>Созданное исключение.</returns>
		public static ServiceDetailException Build(string subCode, Exception exception)
		{
			InternalErrorData errorData = null;
			FaultType type = FaultType.InternalServerError;
			// These defaults apply to any exception that is not a QueryExecuteException, and also
			// when the exception is null.
			DatabaseErrorType subSubCode = DatabaseErrorType.Unknown;

			if (exception != null)
			{
				if (exception is QueryExecuteException queryExecuteException)
				{
					// Building the fault also raises QueryExecuteError. Calling Build twice for
					// the same exception notifies subscribers twice.
					LogQueryExecuteError(queryExecuteException);
					type = FaultType.DatabaseError;
					subSubCode = queryExecuteException.DatabaseErrorType;
				}

				// With a null exception errorData stays null, and the fault carries no detail.
				errorData = new InternalErrorData(exception, subSubCode);
			}

			// Legacy is left false here, so this always takes the non-legacy path.
			return Build(type, subCode, errorData, exception);
		}

		/// <summary>
		/// Создаёт сообщение об ошибке.
		/// </summary>
		/// <param name="type">Тип ошибки.</param>
		/// <param name="exception">Исключение.</param>
		/// <returns>Созданное исключение.</returns>
		public static ServiceDetailException Build(FaultType type, Exception exception = null)
		{
			// No subCode and no detail. Only the type and the exception reach the fault.
			return Build<object>(type, null, null, exception);
		}

		/// <summary>
		/// Создаёт сообщение об ошибке.
		/// </summary>
		/// <param name="type">Тип ошибки.</param>
		/// <param name="code">Код ошибки.</param>
		/// <param name="exception">Исключение.</param>
		/// <returns>Созданное исключение.</returns>
		public static ServiceDetailException Build(FaultType type, int code, Exception exception = null)
		{
			// The code becomes decimal text, so 404 gives subCode "404".
			return Build<object>(type, code.ToString(), null, exception);
		}

		/// <summary>
		/// Создаёт сообщение об ошибке.
		/// </summary>
		/// <typeparam name="T">Тип данных детализации ошибки.</typeparam>
		/// <param name="type">Тип ошибки.</param>
		/// <param name="detail">Данные детализации ошибки.</param>
		/// <param name="exception">Исключение.</param>
		/// <returns>Созданное исключение.</returns>
		public static ServiceDetailException Build<T>(FaultType type, T detail, Exception exception = null)
		{
			return Build(type, null, detail, exception);
		}

		/// <summary>
		/// Создаёт сообщение об ошибке.
		/// </summary>
		/// <typeparam name="T">Тип детализации ошибки.</typeparam>
		/// <param name="type">Тип ошибки.</param>
		/// <param name="subCode">Внутренний код ошибки.</param>
		/// <param name="detail">Данные детализации ошибки.</param>
		/// <param name="exception">Исключение.</param>
		/// <param name="legacy">Использовать ли устаревший формат данных детализации ошибки.</param>
		/// <returns>Созданное исключение.</returns>
		public static ServiceDetailException Build<T>(FaultType type, string subCode, T detail, Exception exception = null, bool legacy = false)
		{
			// The legacy mapping mirrors the non-legacy one below with the older data types. A new
			// case added to one must be added to the other.
			if (legacy)
			{
				ErrorDataLegacy errorData;

				switch (detail)
				{
					case ErrorDataLegacy errorDataLegacy:
						errorData = errorDataLegacy;
						break;

					case string str:
						errorData = new StringErrorDataLegacy(str);
						break;

					case string[] strArray:
						errorData = new StringArrayErrorDataLegacy(strArray);
						break;

					case System.Enum enumValue:
						errorData = new StringErrorDataLegacy(enumValue.EnumToString());
						break;

					case null:
						errorData = null;
						break;

					default:
						// Any other detail is flattened to its full type name and its ToString
						// text. For example, an int 5 gives "System.Int32: 5".
						errorData = new StringErrorDataLegacy($"{detail.GetType().FullName}: {detail}");
						break;
				}

				return new ServiceDetailException(type.EnumToString(), subCode, errorData, exception);
			}

			// ErrorData is checked first, so detail that is already built passes through
			// unchanged.
			ErrorData errorData2 = detail switch
			{
				ErrorData errorData3 => errorData3,
				string str => new StringErrorData(str),
				string[] strArray => new StringArrayErrorData(strArray),
				System.Enum enumValue => new StringErrorData(enumValue.EnumToString()),
				null => null,
				_ => new StringErrorData($"{detail.GetType().FullName}: {detail}"),
			};
			return new ServiceDetailException(type.EnumToString(), subCode, errorData2, exception);
		}
	}
}
