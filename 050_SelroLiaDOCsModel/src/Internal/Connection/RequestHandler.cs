using System;
using System.Threading;
using System.ServiceModel;
using SelroLia.DOCs.Model.Internal;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Model.Internal.Connection
{
	/// <summary>
	/// Обработчик запросов к серверу. Дополнительные параметры выполнения.
	/// </summary>
	public sealed class RequestHandler
	{
		private RequestHandler()
		{
		}

		#region public

        /// <summary>
        /// Включить механизм переповтора запросов к серверу
        /// </summary>
        /// <param name="maxAttemps">Максимальное количество попыток выполнить запрос. По умолчанию 3</param>
        /// <param name="waitTime">Время ожидания перед повторной попыткой выполнить запрос, в мсек. По умолчанию 50 мсек</param>
        /// <returns>Новый экземпляр обработчика запросов</returns>
		public static RequestHandler Retry(int maxAttemps = 3, int waitTime = 50)
		{
			return new RequestHandler {MaxAttemps = maxAttemps, WaitTime = waitTime};
		}

		/// <summary>
		/// Максимальное количество попыток выполнить запрос. По умолчанию 3
		/// </summary>
		public int MaxAttemps { get; private set; }
		/// <summary>
		/// Время ожидания перед повторной попыткой выполнить запрос, в мсек. По умолчанию 50 мсек
		/// </summary>
		public int WaitTime { get; private set; }

		#endregion

		#region Internal typed

		internal class RequestHandlerSettings
		{
			private int _attemps;
			private int _waitTime;

			public RequestHandlerSettings(RequestHandler handle)
			{
				// Even with maxAttemps at 0 or below, at least one retry is allowed, because
				// Handle decrements before it checks.
				_attemps = Math.Max(handle.MaxAttemps, 1); // выполнять запрос хотя бы 1-н раз
				// Waits shorter than 5 ms are raised to 5 ms so that retries do not spin against a
				// database that has just dropped.
				_waitTime = Math.Max(handle.WaitTime, 5); // ожидать не менее 5 мсек.
			}

			public bool CanRetry
			{
				get { return _attemps > 0; }
			}

			/// <summary>
			/// Returns true, after sleeping, only for a database connection fault while attempts
			/// remain. With MaxAttemps set to 3, the first three connection faults are retried and
			/// the fourth returns false, so the request is sent up to four times in total.
			/// </summary>
			public bool Handle(FaultException exception)
			{
				var details = exception as FaultException<InternalErrorData>;
				if (details != null)
				{
					var error = details.Detail;
					if (error != null)
					{
						if (error.DatabaseErrorType == DatabaseErrorType.ConnectionError)
						{
							_attemps--;
							if (_attemps < 0)
								return false; // количество попыток исчерпано

							Thread.Sleep(_waitTime);
							return true;
						}
					}
				}

				return false;
			}
		}

		#endregion

		#region Internal static

		/// <summary>
		/// A null handle gives null settings, which callers read as "do not retry".
		/// </summary>
		internal static RequestHandlerSettings GetSettings(RequestHandler handle)
		{
			return (handle != null) ? new RequestHandlerSettings(handle) : null;
		}
		
		#endregion
	}
}
