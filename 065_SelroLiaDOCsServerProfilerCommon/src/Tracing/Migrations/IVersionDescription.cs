using System.Collections.Generic;

namespace SelroLia.DOCs.ServerProfiler.Common.Tracing.Migrations
{
    /// <summary>
    /// Описание версии схемы
    /// </summary>
    internal interface IVersionDescription
    {
        /// <summary>
        /// Версия
        /// </summary>
        int Version { get; }
        /// <summary>
        /// Запросы
        /// </summary>
        IList<MigrationQuery> Queries { get; }
    }
}
