using System;

namespace SelroLia.DOCs.Database
{
	/// <summary>
	/// Defines a handler of data retrieval operations in the database.
	/// </summary>
	public sealed class RequestHandler
	{
		private RequestHandler(DatabaseGateway database)
		{
			this.Database = database ?? throw new ArgumentNullException(nameof(database));
		}

		/// <summary>
		/// Creates a new instance of a request handler with try repeat support.
		/// </summary>
		/// <param name="database">The database session.</param>
		/// <param name="maxAttemps">Maximum number of attempts to retry the request. At least 1 attempt. Default value: 4.</param>
		/// <param name="waitTime">Request outage time in milliseconds. If the value is less than 1,000, then 1,000 is assumed. Default value: 4,000.</param>
		/// <returns>The configured instance of a request handler with try repeat support.</returns>
		public static RequestHandler Retry(DatabaseGateway database, int maxAttemps = 4, int waitTime = 4000)
		{
			// Values are stored as given; the lower limits are applied later in
			// RequestHandlerSettings.
			return new RequestHandler(database)
			{
				MaxAttemps = maxAttemps,
				WaitTime = waitTime,
			};
		}

		public int MaxAttemps { get; private set; }

		public int WaitTime { get; private set; }

		public DatabaseGateway Database { get; }

		internal static RequestHandlerSettings GetSettings(RequestHandler handler)
			=> handler != null ? new RequestHandlerSettings(handler) : null;

		internal sealed class RequestHandlerSettings
		{
			private readonly RequestHandler _handler;
			private readonly int _minWaitTime;
			private readonly int _maxWaitTime;
			private int _attemps;

			public RequestHandlerSettings(RequestHandler handler)
			{
				_handler = handler;
				// Example: WaitTime 4000 waits 1000 to 3999 ms; WaitTime 200 is raised to 1000 and
				// waits 250 to 999 ms.
				_maxWaitTime = Math.Max(handler.WaitTime, 1000);
				_minWaitTime = (int)(_maxWaitTime * 0.25);
				// With a value below 1 there is still one attempt.
				_attemps = Math.Max(handler.MaxAttemps, 1);
			}

			public bool CanRetry => _attemps > 0;

			/// <summary>
			/// Only deadlocks are retried. Each deadlock uses up one attempt; once none remain it
			/// returns false with isDeadlock set, so the caller can throw.
			/// </summary>
			public bool Handle(Exception exception, out bool isDeadlock)
			{
				if (DatabaseGateway.GetErrorType(_handler.Database.DatabaseServer, exception) == SelroLia.DOCs.Data.DatabaseErrorType.Deadlock)
				{
					isDeadlock = true;

					_attemps -= 1;
					if (_attemps == 0)
					{
						return false;
					}

					// The random pause spreads retries apart so that competing requests are less
					// likely to deadlock again. This blocks the calling thread.
					System.Threading.Thread.Sleep(new Random().Next(_minWaitTime, _maxWaitTime));

					return true;
				}

				isDeadlock = false;
				return false;
			}
		}
	}
}
