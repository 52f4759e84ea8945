/*
 * Describes a migration step as a version number plus the list of queries to run.
 */
using System.Collections.Generic;

namespace SelroLia.DOCs.ServerProfiler.Common.Tracing.Migrations
{
    internal interface IVersionDescription
    {
        int Version { get; }
        IList<MigrationQuery> Queries { get; }
    }
}
