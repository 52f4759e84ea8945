/*
 * Grouping tree node whose Description is a plain settable label.
 */
using SelroLia.DOCs.ServerProfiler.UI;

namespace SelroLia.DOCs.Server.ServerProfiler.UI
{
    public class TablesTreeViewItem : TreeViewItemBase
    {
        public override string Description { get; set; }
    }
}
