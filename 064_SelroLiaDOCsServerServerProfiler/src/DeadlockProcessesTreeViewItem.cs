/*
 * Groups a list of deadlock processes under one node, with a default label that callers may
 * replace.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

using SelroLia.DOCs.DatabaseToolkit.Deadlocks;
using SelroLia.DOCs.ServerProfiler.UI;

namespace SelroLia.DOCs.Server.ServerProfiler.UI
{
    public class DeadlockProcessesTreeViewItem : TreeViewItemBase
    {
        public List<DeadlockProcess> Processes { get; set; }

        public override void Read()
        {
            base.Read();

            // Items is recreated on every Read, so repeated reads rebuild the list rather than
            // append to it; a null list leaves it empty.
            Items = new ObservableCollection<TreeViewItemBase>();

            if (Processes == null)
                return;

            foreach (var process in Processes)
            {
                var item = TreeViewItemsFactory.CreateTreeViewItem<DeadlockProcessTreeViewItem>(process, this);
                Items.Add(item);
            }
        }

        public override string Description { get; set; } = Properties.Resources.DeadlockProcesses;
    }
}
