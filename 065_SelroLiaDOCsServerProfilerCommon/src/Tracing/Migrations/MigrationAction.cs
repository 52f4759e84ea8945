/*
 * Tells how a migration query is run: as a non-query, as a reader, or unknown.
 */
namespace SelroLia.DOCs.ServerProfiler.Common.Tracing.Migrations
{
    internal enum MigrationAction
    {
        Unknown = 0,
        NonQuery = 1,
        Reader = 2
    }
}
