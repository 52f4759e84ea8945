/*
 * Builds tree-view items for database statistics and deadlock reports from toolkit model objects.
 * CreateTreeViewItem picks the item class from the runtime type of source, assigns the model and
 * parent, and calls Read. For databases and tables it recurses into tables and indexes, so one
 * call on a database yields its whole subtree. Parent totals are summed before the children are
 * created, so each child's absolute ratios can be computed against them.
 */
using SelroLia.DOCs.DatabaseToolkit;
using System;
using System.Collections.ObjectModel;
using SelroLia.DOCs.DatabaseToolkit.Deadlocks;
using System.Linq;

namespace SelroLia.DOCs.Server.ServerProfiler.UI
{
    public static class TreeViewItemsFactory
    {
        /// <summary>
        /// A type matches only when it equals the model type or derives from it directly. A class
        /// two levels further down is not matched and, like any unknown type, yields default(TOut),
        /// which is null. If TOut does not fit the built item, the index branch returns null
        /// through as. The other branches cast to TOut first and throw InvalidCastException.
        /// </summary>
        public static TOut CreateTreeViewItem<TOut>(object source, TreeViewItemBase parent = null)
            where TOut: TreeViewItemBase
        {
            if (source == null)
				throw new ArgumentNullException(nameof(source));

            Type type = source.GetType();

            // index
            if (type == typeof(ToolkitIndexInformation) || type.BaseType == typeof(ToolkitIndexInformation))
            {
                IndexTreeViewItem indexTreeViewItem = Activator.CreateInstance(typeof(IndexTreeViewItem)) as IndexTreeViewItem;
                indexTreeViewItem.Index = source as ToolkitIndexInformation;
                indexTreeViewItem.Parent = parent;
                indexTreeViewItem.Read();

                return indexTreeViewItem as TOut;
            }
            // table
            else if (type == typeof(ToolkitTableInformation) || type.BaseType == typeof(ToolkitTableInformation))
            {
                TableTreeViewItem tableTreeViewItem = (TOut)Activator.CreateInstance(typeof(TableTreeViewItem)) as TableTreeViewItem;
                tableTreeViewItem.Parent = parent;

                ToolkitTableInformation table = source as ToolkitTableInformation;
                tableTreeViewItem.Table = table;
                tableTreeViewItem.Read();

                // A null Indexes list leaves Items unassigned, so such a table has no child
                // collection at all rather than an empty one.
                if (table != null && table.Indexes != null)
				{
					tableTreeViewItem.Items = new ObservableCollection<TreeViewItemBase>();

					// Totals are summed in a separate first pass because the ratios below read
					// TotalChildReadWrites and need every index counted first.
					foreach (var index in table.Indexes)
					{
						tableTreeViewItem.TotalChildReads += index.Reads;
						tableTreeViewItem.TotalChildWrites += index.Writes;
					}

					foreach (var index in table.Indexes)
					{
						// Recursive call with this table as parent; the index branch calls Read on
						// the new item.
						var indexTreeViewItem = CreateTreeViewItem<IndexTreeViewItem>(index, tableTreeViewItem);
						tableTreeViewItem.Items.Add(indexTreeViewItem);

						// Each index's reads and writes become ratios against the table's
						// TotalChildReadWrites through ToolkitBaseItem.Ratio.
						indexTreeViewItem.AbsoluteReadsRatio = ToolkitBaseItem.Ratio(tableTreeViewItem.TotalChildReadWrites, indexTreeViewItem.Reads);
						indexTreeViewItem.AbsoluteWritesRatio = ToolkitBaseItem.Ratio(tableTreeViewItem.TotalChildReadWrites, indexTreeViewItem.Writes);
					}
				}

                return tableTreeViewItem as TOut;
            }
            // db
            else if (type == typeof(ToolkitDatabaseInformation) || type.BaseType == typeof(ToolkitDatabaseInformation))
            {
                DatabaseTreeViewItem databaseTreeViewItem = (TOut)Activator.CreateInstance(typeof(DatabaseTreeViewItem)) as DatabaseTreeViewItem;
                databaseTreeViewItem.Parent = parent;

                ToolkitDatabaseInformation database = source as ToolkitDatabaseInformation;
                databaseTreeViewItem.Database = database;
                databaseTreeViewItem.Read();

                // Same two-pass pattern as for tables: sum the table reads and writes, then build
                // each table item, which in turn builds its own index children.
                if (database != null && database.Tables != null)
                {
                    databaseTreeViewItem.Items = new ObservableCollection<TreeViewItemBase>();

                    foreach (var table in database.Tables)
                    {
                        databaseTreeViewItem.TotalChildReads += table.Reads;
                        databaseTreeViewItem.TotalChildWrites += table.Writes;
                    }

                    foreach (var table in database.Tables)
                    {
                        var tableTreeViewItem = CreateTreeViewItem<TableTreeViewItem>(table, databaseTreeViewItem);
                        databaseTreeViewItem.Items.Add(tableTreeViewItem);

                        tableTreeViewItem.AbsoluteReadsRatio = ToolkitBaseItem.Ratio(databaseTreeViewItem.TotalChildReadWrites, tableTreeViewItem.Reads);
                        tableTreeViewItem.AbsoluteWritesRatio = ToolkitBaseItem.Ratio(databaseTreeViewItem.TotalChildReadWrites, tableTreeViewItem.Writes);
                    }
                }

                return databaseTreeViewItem as TOut;
            }
			// ToolkitDeadlockInformation
			else if (type == typeof(ToolkitDeadlockInformation) || type.BaseType == typeof(ToolkitDeadlockInformation))
			{
				DeadlockTreeViewItem deadLockTreeViewItem = (TOut)Activator.CreateInstance(typeof(DeadlockTreeViewItem)) as DeadlockTreeViewItem;
				deadLockTreeViewItem.Parent = parent;

				deadLockTreeViewItem.Deadlock = source as ToolkitDeadlockInformation;
				deadLockTreeViewItem.Read();
				return deadLockTreeViewItem as TOut;
			}
			// KeyLock, RidLock
			else if (type == typeof(KeyLock) || type.BaseType == typeof(KeyLock) || type == typeof(RidLock) || type.BaseType == typeof(RidLock))
			{
				// KeyLock and RidLock sources share one item class, which stores the source in its
				// Resource property as an ItemLock.
				ResourceTreeViewItem resourceTreeViewItem = (TOut)Activator.CreateInstance(typeof(ResourceTreeViewItem)) as ResourceTreeViewItem;
				resourceTreeViewItem.Parent = parent;

				resourceTreeViewItem.Resource = source as ItemLock;
				resourceTreeViewItem.Read();
				return resourceTreeViewItem as TOut;
			}
			// process group
			else if (type == typeof(System.Collections.Generic.Dictionary<string, DeadlockProcess>) || type.BaseType == typeof(System.Collections.Generic.Dictionary<string, DeadlockProcess>))
			{
				// The dictionary keys are dropped, and the values are copied into a new list in
				// the dictionary's enumeration order.
				DeadlockProcessesTreeViewItem deadlockProcessesTreeViewItem = (TOut)Activator.CreateInstance(typeof(DeadlockProcessesTreeViewItem)) as DeadlockProcessesTreeViewItem;
				deadlockProcessesTreeViewItem.Parent = parent;

				deadlockProcessesTreeViewItem.Processes = (source as System.Collections.Generic.Dictionary<string, DeadlockProcess>).Values.ToList();
				deadlockProcessesTreeViewItem.Read();
				return deadlockProcessesTreeViewItem as TOut;
			}
			// process
			else if (type == typeof(DeadlockProcess) || type.BaseType == typeof(DeadlockProcess))
			{
				DeadlockProcessTreeViewItem deadlockProcessTreeViewItem = (TOut)Activator.CreateInstance(typeof(DeadlockProcessTreeViewItem)) as DeadlockProcessTreeViewItem;
				deadlockProcessTreeViewItem.Parent = parent;
				deadlockProcessTreeViewItem.Process = source as DeadlockProcess;
				deadlockProcessTreeViewItem.Read();
				return deadlockProcessTreeViewItem as TOut;
			}

			// Reached for any source type that none of the branches above match.
			return default(TOut);
        }
    }
}
