/*
 * Holds the deadlock list for one database view: Update rebuilds it from fresh statistics, and
 * Dispose empties it.
 */
using System;
using System.Linq;
using System.Windows.Threading;

using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.ServerProfiler.Common;
using SelroLia.DOCs.ServerProfiler.Common.Contracts;

namespace SelroLia.DOCs.Server.ServerProfiler.UI
{
    public sealed class DeadlocksControlVM : ProfilerControlVM, IDisposable
    {
        public DatabaseDeadlocksInfo DatabaseDeadlocks { get; } = new DatabaseDeadlocksInfo();

        public DeadlocksControlVM(string name, Dispatcher dispatcher, ServerProfilerService profiler,
            bool isSystem = false) : base(name, dispatcher, ProfilerControlVMType.DeadlocksInfo, isSystem)
        {
        }

        public DatabaseTreeViewItem Database { get; set; }

        public void Update(ToolkitDatabaseInformation statistics)
        {
            // Clearing first means null statistics, or a database with no deadlocks, leaves an
            // empty list instead of stale entries.
            DatabaseDeadlocks.Clear();

            if (statistics == null || statistics.Deadlocks?.Any() != true)
                return;

            foreach (var deadlock in statistics.Deadlocks)
            {
                // Process analysis runs on each deadlock before its tree item is built from it.
                deadlock.AnalyzeProcesses();

                // A null parent makes each deadlock a top-level node.
                var item = TreeViewItemsFactory.CreateTreeViewItem<DeadlockTreeViewItem>(deadlock, null);
                DatabaseDeadlocks.Add(item);
            }
        }


        public override void Dispose()
        {
            base.Dispose();

            DatabaseDeadlocks.Clear();
        }
    }
}
