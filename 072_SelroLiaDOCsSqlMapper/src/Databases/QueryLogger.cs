using System;

namespace SelroLia.DOCs.SqlMapper.Databases
{
	/// <summary>
	/// Represents the service for logging the execution of database queries.
	/// </summary>
    public class QueryLogger
    {
        /// <summary>
        /// The callback is required; a null callback throws here, so Send never has to check for
        /// one.
        /// </summary>
        internal QueryLogger(Action<QueryLog> onQueryExecuted)
        {
	        OnQueryExecuted = onQueryExecuted ?? throw new ArgumentNullException(nameof(onQueryExecuted));
        }

		internal Action<QueryLog> OnQueryExecuted { get; }

        /// <summary>
        /// Filter hook for derived loggers; the base logger accepts every log.
        /// </summary>
        internal virtual bool CanSend(QueryLog log) => true;
    }
}
