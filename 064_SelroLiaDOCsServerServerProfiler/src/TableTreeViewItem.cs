/*
 * Read-only projection of one table's statistics for display and sorting. Each derived getter
 * reads from Table and falls back to null, 0 or the type's default when Table is null, and its
 * setter discards the assigned value.
 */
using SelroLia.DOCs.DatabaseToolkit;

namespace SelroLia.DOCs.Server.ServerProfiler.UI
{
    public sealed class TableTreeViewItem : DatabaseElementTreeViewItem
    {
        public ToolkitTableInformation Table { get; set; }

        public override string Description
        {
            get { return Table?.TableName; }
            set { }
        }

        public ToolkitTableActivity TableActivity
        {
            get { return Table?.TableActivity ?? default(ToolkitTableActivity); }
            set { }
        }

        public long Reads
        {
            get { return Table?.Reads ?? 0L; }
            set { }
        }

        public long Writes
        {
            get { return Table?.Writes ?? 0L; }
            set { }
        }

        /// <summary>
        /// The ratios come precomputed from Table; this class does no arithmetic.
        /// </summary>
        public long ReadsRatio
        {
            get { return Table?.ReadsRatio ?? 0L; }
            set { }
        }

        public long WritesRatio
        {
            get { return Table?.WritesRatio ?? 0L; }
            set { }
        }
    }
}
