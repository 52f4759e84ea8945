/*
 * Tree node used as a grouping label with a freely settable Description.
 */
using SelroLia.DOCs.ServerProfiler.UI;

namespace SelroLia.DOCs.Server.ServerProfiler.UI
{
    public class DeadlocksTreeViewItem : TreeViewItemBase
    {
        public override string Description { get; set; }
    }
}
