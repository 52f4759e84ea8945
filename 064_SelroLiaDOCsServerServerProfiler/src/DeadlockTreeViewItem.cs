/*
 * Shows one deadlock as a tree node: the summary columns come from the first victim process, and
 * Read adds one child node per locked resource.
 */
using System;
using System.Linq;

using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.DatabaseToolkit.Deadlocks;

namespace SelroLia.DOCs.Server.ServerProfiler.UI
{
    public class DeadlockTreeViewItem : TreeViewItemBase
    {
        public ToolkitDeadlockInformation Deadlock { get; set; }

        public override string Description
        {
            get { return string.Empty; }
            set { }
        }


        public DeadlockProcess VictimProcess
        {
            get
            {
                // Deadlock must be set here. A null or empty victim list gives null, which the
                // summary properties turn into defaults.
                var victimProcessList = Deadlock.VictimProcessList;
                if (victimProcessList == null)
                    return null;
                return victimProcessList.FirstOrDefault();
            }
        }

        public DeadlockProcess Process
        {
            get
            {
                // Takes the first entry of the full process list, which need not be the victim.
                var processList = Deadlock.ProcessList;
                if (processList == null)
                    return null;
                return processList.FirstOrDefault();
            }
        }

        public DateTime DeadlockDateTime
        {
            // Without a victim this reports the current local time rather than a stored value.
            get { return VictimProcess?.LastTranStarted ?? DateTime.Now; }
        }

        public string HostName
        {
            get { return VictimProcess?.HostName ?? string.Empty; }
        }

        public string LoginName
        {
            get { return VictimProcess?.LoginName ?? string.Empty; }
        }

        public string TransactionName
        {
            get { return VictimProcess?.TransactionName ?? string.Empty; }
        }

        public int TranCount
        {
            get { return VictimProcess?.TranCount ?? 0; }
        }

        public override void Read()
        {
            base.Read();

            Items = new System.Collections.ObjectModel.ObservableCollection<TreeViewItemBase>();

            // The "!= true" check treats a null Deadlock, a null list and an empty list alike,
            // leaving Items empty.
            if (Deadlock?.LockedResources?.Any() != true)
                return;

            foreach (var resource in Deadlock?.LockedResources)
            {
                // Each resource node gets this node as its parent.
                var item = TreeViewItemsFactory.CreateTreeViewItem<ResourceTreeViewItem>(resource, this);
                Items.Add(item);
            }
        }
    }
}
