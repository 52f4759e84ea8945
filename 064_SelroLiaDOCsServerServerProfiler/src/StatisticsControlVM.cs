/*
 * Holds the per-database statistics tree for a profiler panel. AddStatistics wraps each database's
 * data as a top-level DatabaseTreeViewItem, optionally analysing its tables first.
 * SortStatisticsTablesVM reorders every database's tables. It clears the name filter, sorts the
 * full list, collapses and deselects the nodes, then restores the panel's TableNameFilter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;

using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.ServerProfiler.Common;
using SelroLia.DOCs.ServerProfiler.Common.Contracts;
using SelroLia.DOCs.ServerProfiler.UI;

namespace SelroLia.DOCs.Server.ServerProfiler.UI
{
    public sealed class StatisticsControlVM : ProfilerControlVM, IDisposable
    {
        public DatabasesStatistics DatabasesStatistics { get; set; } = new DatabasesStatistics();

        public StatisticsControlVM(string name, Dispatcher dispatcher, ServerProfilerService profiler, ProfilerControlVMType vmType,
            bool isSystem = false) : base(name, dispatcher, vmType, isSystem)
        {
        }

        public DatabaseTreeViewItem ActiveDatabase { get; set; }

        public TableTreeViewItem ActiveTable { get; set; }

        public IndexTreeViewItem ActiveIndex { get; set; }

        /// <summary>
        /// Stored here and pushed to each database node at the end of every sort.
        /// </summary>
        public string TableNameFilter { get; set; }

        public void AddStatistics(ToolkitDatabaseInformation statistics, bool analyse = false)
        {
            if (analyse)
                statistics.Tables = TableStatisticsToolkit.AnalyzeTablesStatistics(statistics.Tables, string.Empty, string.Empty);

            this.DatabasesStatistics.Add(TreeViewItemsFactory.CreateTreeViewItem<DatabaseTreeViewItem>(statistics, null));
        }

        public void SortStatisticsTablesVM(SortByStyle sortOrders)
        {
            foreach (var databaseItem in this.DatabasesStatistics)
            {
                try
                {
                    // Clearing the filter first makes databaseItem.Items the full SourceItems
                    // list, so filtered-out tables are sorted too.
                    databaseItem.TableNameFilter = null;

                    // Only TableTreeViewItem children are kept. The result is materialised, so it
                    // is sorted once even though it is enumerated twice below.
                    var sortedTables = SortTables(databaseItem.Items.OfType<TableTreeViewItem>(), sortOrders);
                    foreach (var table in sortedTables)
                    {
                        table.IsExpanded = false;
                        table.IsSelected = false;

                        if (table.Items != null)
                        {
                            foreach (var indexVM in table.Items)
                            {
                                indexVM.IsExpanded = false;
                                indexVM.IsSelected = false;
                            }
                        }
                    }

                    // Going through the Items setter also makes the sorted list the new
                    // SourceItems.
                    databaseItem.Items = new System.Collections.ObjectModel.ObservableCollection<TreeViewItemBase>(sortedTables);
                }
                finally
                {
                    // Runs even if sorting throws, so the node never stays unfiltered.
                    databaseItem.TableNameFilter = this.TableNameFilter;
                }
            }
        }

        private static IEnumerable<TableTreeViewItem> SortTables(IEnumerable<TableTreeViewItem> tables, SortByStyle style)
        {
            switch (style)
            {
                case SortByStyle.Writes:
                    // Tables with no data sort last, because false orders before true. For
                    // example, writes/reads of A 5/1, B 5/9 and C 2/0 give the order B, A, C.
                    return tables
                        .OrderBy(t => t.Table == null)
                        .ThenByDescending(t => t.Table?.Writes ?? 0)
                        .ThenByDescending(t => t.Table?.Reads ?? 0)
                        .ThenBy(t => t.Table?.TableName)
                        .ToList();

                case SortByStyle.Reads:
                    return tables
                        .OrderBy(t => t.Table == null)
                        .ThenByDescending(t => t.Table?.Reads ?? 0)
                        .ThenByDescending(t => t.Table?.Writes ?? 0)
                        .ThenBy(t => t.Table?.TableName)
                        .ToList();

                // Every other style, including TableName and both ratio styles, sorts by name only
                // after the null check.
                default:
                    return tables
                        .OrderBy(t => t.Table == null)
                        .ThenBy(t => t.Table?.TableName)
                        .ToList();
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            
            this.DatabasesStatistics.Clear();

        }
    }
}
