/*
 * Query logger that passes on only logs lasting at least a minimum duration, which is fixed at
 * construction.
 */
using System;

namespace SelroLia.DOCs.SqlMapper.Databases
{
	public class DurationQueryLogger : QueryLogger
	{
		internal DurationQueryLogger(TimeSpan minimumDuration, Action<QueryLog> onQueryExecuted) : base(onQueryExecuted)
		{
			// Minimums under 10 ms are rejected.
			if (minimumDuration.TotalMilliseconds < 10) throw new InvalidOperationException($"Minimum duration must be > 10 ms ({minimumDuration} ms)");
			MinimumDuration = minimumDuration;
		}

		public TimeSpan MinimumDuration { get; }

		/// <summary>
		/// The check is inclusive: with a 500 ms minimum, a 500 ms query is sent.
		/// </summary>
		internal override bool CanSend(QueryLog log) => log.Duration >= MinimumDuration;
	}
}
