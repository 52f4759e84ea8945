/*
 * Schema version 1 of the trace store, as two NonQuery statements: a tracerequest table holding
 * request fields, timings and a query count, and a tracequeries table pairing a RequestName with
 * its Queries text.
 */
using System.Collections.Generic;

namespace SelroLia.DOCs.ServerProfiler.Common.Tracing.Migrations
{
    /// <summary>
    /// Запросы создания начальной схемы
    /// </summary>
    internal class Version1 : IVersionDescription
    {
        /// <summary>
        /// Версия
        /// </summary>
        public int Version => 1;
        /// <summary>
        /// Запросы
        /// </summary>
        public IList<MigrationQuery> Queries => _queries;

        /// <summary>
        /// Запросы
        /// </summary>
        private readonly List<MigrationQuery> _queries = new List<MigrationQuery>
        {
            new MigrationQuery
            {
                // Every column except QueryCount is text, so times and durations are stored as
                // strings. Neither table declares a key or index; RequestName is the only column
                // the two tables share.
                Action = MigrationAction.NonQuery,
                Query = @"
            create table tracerequest (
                RequestName text,
                ClientViewName text,
                Description text,
                Duration text,
                SqlExecuteDuration text,
                SqlReadDuration text,
                StartTime text,
                EndTime text,
                QueryCount integer,
                Added text
            );"
            },
            new MigrationQuery
            {
                Action = MigrationAction.NonQuery,
                Query = @"
            create table tracequeries (
                RequestName text,
                Queries text
            );"
            }
        };
    }
}
