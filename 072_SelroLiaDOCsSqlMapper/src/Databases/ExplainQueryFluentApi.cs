/*
 * Asks the query's own database for an explain query that wraps it, sets its live-statistics and
 * open-in-viewer flags, and runs it asynchronously, returning the plan as a string; only queries
 * that also implement ICommandQuery can be explained.
 */
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Databases
{
    public static class ExplainQueryFluentApi
    {
        public static Task<string> ExplainAsync<TQuery>(
            this TQuery query,
            bool liveStatistics = false,
            bool openPlanInViewer = false,
            int timeout = 0,
            CancellationToken token = default)
            where TQuery : Query, ICommandQuery
        {
            var sqlExecutionPlanQuery = query.Database.CreateExplainQuery(query);
            sqlExecutionPlanQuery.LiveStatistics = liveStatistics;
            sqlExecutionPlanQuery.OpenPlanInViewer = openPlanInViewer;

            return sqlExecutionPlanQuery.RunAsync(timeout, token);
        }

        public static Task<string> ExplainAsync<TQuery>(
            this TQuery query,
            CancellationToken token = default)
            where TQuery : Query, ICommandQuery
        {
            // Passes both flags as false and a timeout of 0, the same defaults as the full
            // overload.
            return query.ExplainAsync(false, false, 0, token);
        }
    }
}
