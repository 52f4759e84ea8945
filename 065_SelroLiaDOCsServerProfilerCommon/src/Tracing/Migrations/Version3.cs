/*
 * Schema version 3 indexes RequestName on tracerequest, tracedetails and tracequeries, and
 * replaces tracerequest's text Duration column with an int DurationTicks column. It relies on the
 * tables created in versions 1 and 2, so those must be applied first.
 */
using System.Collections.Generic;

namespace SelroLia.DOCs.ServerProfiler.Common.Tracing.Migrations
{
    /// <summary>
    /// Запросы создания схемы со сдивинутыми столбцами и индексом по имени запроса
    /// </summary>
    internal class Version3: IVersionDescription
    {
        /// <summary>
        /// Версия
        /// </summary>
        public int Version => 3;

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
                // The index statements use "if not exists" and succeed when the index is already
                // there. The drop and add column statements that follow have no such guard, and
                // existing Duration values are not copied into DurationTicks.
                Action = MigrationAction.NonQuery,
                Query = "create index if not exists idx_requestname ON tracerequest (RequestName);"
            },
            new MigrationQuery
            {
                Action = MigrationAction.NonQuery,
                Query = "create index if not exists idx_tracedetails_requestname ON tracedetails (RequestName);"
            },
            new MigrationQuery
            {
                Action = MigrationAction.NonQuery,
                Query = "create index if not exists idx_tracequeries_requestname ON tracequeries (RequestName);"
            },
            new MigrationQuery
            {
                Action = MigrationAction.NonQuery,
                Query = "alter table tracerequest drop column Duration;"
            },
            new MigrationQuery
            {
                Action = MigrationAction.NonQuery,
                Query = "alter table tracerequest add column DurationTicks int;"
            }
        };
    }
}
