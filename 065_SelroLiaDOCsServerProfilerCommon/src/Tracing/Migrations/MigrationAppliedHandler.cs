/*
 * Callback type that receives the version description of a migration step.
 */
namespace SelroLia.DOCs.ServerProfiler.Common.Tracing.Migrations
{
    internal delegate void MigrationAppliedDelegate(IVersionDescription version);
}
