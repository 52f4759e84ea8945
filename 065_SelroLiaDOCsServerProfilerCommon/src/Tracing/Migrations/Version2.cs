using System.Collections.Generic;

namespace SelroLia.DOCs.ServerProfiler.Common.Tracing.Migrations
{
    /// <summary>
    /// Запросы создания схемы с добавленными таблицами под объекты с параметрами
    /// </summary>
    internal class Version2 : IVersionDescription
    {
        /// <summary>
        /// Версия
        /// </summary>
        public int Version => 2;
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
                Action = MigrationAction.NonQuery,
                Query = @"
            create table tracedetails (
                RequestName text,
                ReferenceId integer,
                ReferenceName text,
                ParameterGroupId integer,
                ParameterGroupName text,
                Parameters text,
                Columns text,
                Filter text
            );"
            }
        };
    }
}
