using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.SqlMapper.Databases
{
	/// <summary>
	/// Represents the information about executed database query. Log of database queries.
	/// </summary>
    public sealed class QueryLog
    {
        /// <summary>
        /// Set to null by Clear once the log is queued, so a queued log no longer refers back to
        /// the logger collection.
        /// </summary>
        private QueryLoggers _loggers;
        /// <summary>
        /// A null stopwatch means Start was never called or the log was already queued; Finish then
        /// does nothing.
        /// </summary>
        private Stopwatch _stopwatch;

		/// <summary>
		/// The description of database query.
		/// </summary>
		public string Description { get; }

		/// <summary>
		/// The described query in SQL syntax.
		/// </summary>
		public string SqlText { get; internal set; }

		/// <summary>
		/// The parameters of query description in SQL syntax.
		/// </summary>
		public SqlParameter[] SqlParameters { get; internal set; }

		/// <summary>
		/// Returns the number of subqueries in <see cref="SqlText"/> when used <see cref="SupportsMultipleParameterSets"/>.
		/// </summary>
		public int SubQueriesCount { get; internal set; }

		/// <summary>
		/// The start date and time of executing database query.
		/// </summary>
		public DateTime StartTime { get; internal set; }

		/// <summary>
		/// The duration of database query.
		/// </summary>
		public TimeSpan Duration { get; internal set; }

		/// <summary>
		/// Gets the command time-out value. The default value is <see cref="Database.DefaultCommandExecutionTimeout"/>.
		/// 0 indicates that the command attempts to execute with no time-out.
		/// </summary>
		public int CommandTimeout { get; internal set; }

		/// <summary>
		/// The exception occured when executed database query if query was unsuccessful.
		/// </summary>
		public Exception Exception { get; internal set; }

		/// <summary>
		/// Returns the description which contains <see cref="Description"/>, <see cref="StartTime"/>,
		/// <see cref="Duration"/>, <see cref="SubQueriesCount"/> (if specified), <see cref="SqlText"/> (if specified) and <see cref="Exception"/> (if specified).
		/// </summary>
		/// <returns>A description of the query.</returns>
		public string GetDescription()
        {
            StringBuilder sb = new StringBuilder();

            if (Description != null)
                sb.Append(Description).AppendLine();
            
            // The start time is formatted without milliseconds, so the duration is the only
            // sub-second detail in the text.
            sb.Append("Start: ").Append(StartTime.ToString("yyyy-MM-dd HH:mm:ss")).Append(" Duration: ").Append(GetDurationString());

            // A timeout of zero means no time-out, so it is left out of the description.
            if (CommandTimeout > 0)
                sb.Append(" Timeout: ").Append(CommandTimeout).Append(" s");

            // A single query gets no subqueries line; it appears only from 2 upwards.
            if (SubQueriesCount > 1)
                sb.Append("\r\nSubqueries: ").Append(SubQueriesCount);

            if (SqlText != null)
                sb.Append("\r\n\r\n").Append(SqlText);
            
            // Each parameter is listed on its own line, numbered from 1, after a blank line that
            // separates the list from the SQL text.
            if (!SqlParameters.IsNullOrEmpty())
            {
	            sb.AppendLine();

	            for (int i = 0; i < SqlParameters.Length; i++)
		            sb.AppendLine().Append(i + 1).Append(": ").Append(SqlParameters[i].ToString());
            }

            if (Exception != null)
                sb.Append("\r\n\r\n").Append(ExceptionHelper.ExceptionToString(Exception, null, null, true, false, true));

            return sb.ToString();
        }

		/// <summary>
		/// Returns the duration of executing database query in milliseconds.
		/// </summary>
		/// <returns>Approximate duration of database query. The duration in hours if the duration is more than 1 minute.</returns>
		public string GetDurationString()
        {
            TimeSpan durationTimeSpan = Duration;
            // A negative duration is clamped to zero so the text never shows a negative time.
            if (durationTimeSpan.Ticks < 0)
				durationTimeSpan = TimeSpan.Zero;
			
			double durationMilliseconds = durationTimeSpan.TotalMilliseconds;
            // Durations under one millisecond keep their fraction, for example 0.25 ms, while
            // longer ones are rounded to whole milliseconds, for example 12.6 becomes 13 ms.
            if (durationMilliseconds >= 1)
                durationMilliseconds = Math.Round(durationMilliseconds);
			
			// Up to one minute the value is shown in milliseconds; beyond that it is shown as
			// hours, minutes, seconds and tenths, for example 90.5 seconds gives "0:1:30.5 h".
			return durationMilliseconds <= 60000
				? $"{durationMilliseconds} ms"
				: $@"{durationTimeSpan:h\:m\:s\.f} h";
        }

		/// <summary>
		/// Returns the description which contains <see cref="SqlText"/>, or query description <see cref="Description"/>.
		/// </summary>
		/// <returns>Query description. Query in <b>SQL</b> syntax if it specified.</returns>
		public override string ToString()
		{
			return SqlText ?? Description;
		}

		internal QueryLog(QueryLoggers loggers, string description)
        {
            _loggers = loggers;
            Description = description;
        }

        internal void Start(string sql, SqlContext context, int timeout)
        {
            SqlText = sql;
            // The parameters are copied into an array so that later changes to the context do not
            // alter the log; without parameters the array is empty rather than null.
            SqlParameters = context.Parameters?.ToArray() ?? Array.Empty<SqlParameter>();
            // Always 1 here; callers that batch several parameter sets set it afterwards.
            SubQueriesCount = 1;
            CommandTimeout = timeout;
			StartTime = DateTime.Now;
			_stopwatch = Stopwatch.StartNew();
        }

		/// <summary>
		/// This overload only starts timing and leaves the SQL text, parameters and timeout as they
		/// are.
		/// </summary>
		internal void Start()
		{
			StartTime = DateTime.Now;
			_stopwatch = Stopwatch.StartNew();
		}

		internal void Finish(Exception exception = null)
        {
            if (_stopwatch == null)
                return;

	        // Duration and exception must be set before queuing, because listeners may read the
	        // log on another thread as soon as it is queued.
	        _stopwatch.Stop();
            Duration = _stopwatch.Elapsed;
            Exception = exception;
			// The log is handed over only once; AddInQueue clears the stopwatch, so a second
			// Finish call returns early.
			_loggers.AddInQueue(this);
        }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal void Clear()
        {
            _loggers = null;
            _stopwatch = null;
        }
    }
}
