// ReSharper disable MemberCanBePrivate.Global

namespace SelroLia.DOCs.ServerProfiler.Common.Tracing.Migrations
{
    /// <summary>
    /// Pairs a query text with an action; Migration runs only those marked NonQuery.
    /// </summary>
    internal class MigrationQuery
    {
        #region Propetires

        public string Query { get; set; }

        public MigrationAction Action { get; set; }
        #endregion
    }
}
