/*
 * Tree-view items and collections for the profiler UI. Element items take their database from
 * their parent item. Two observable collections hold statistics and deadlock items, and each
 * exposes its first entry, or null when it is empty.
 */
using System.Collections.ObjectModel;
using SelroLia.DOCs.DatabaseToolkit;

namespace SelroLia.DOCs.Server.ServerProfiler.UI
{
	public abstract class DatabaseElementTreeViewItem : DatabaseTreeViewItem
	{
		protected DatabaseElementTreeViewItem()
		{
		}

		// ReSharper disable once RedundantOverridenMember
		public override ToolkitDatabaseInformation Database
		{
			// Read from the parent each time. It is null when there is no parent or the parent is
			// not a DatabaseTreeViewItem, and the setter ignores anything assigned to it.
			get => (Parent as DatabaseTreeViewItem)?.Database;

			// ReSharper disable once ValueParameterNotUsed
			set
			{
			}
		}
	}

	#region Статистика

	public sealed class DatabasesStatistics : ObservableCollection<DatabaseTreeViewItem>
	{
		// ReSharper disable once UnusedMember.Global
		public DatabaseTreeViewItem FirstOrDefault => Count > 0 ? this[0] : null;
	}


	#endregion Статистика

	#region Дедлоки

	public sealed class DatabaseDeadlocksInfo : ObservableCollection<DeadlockTreeViewItem>
	{
		// ReSharper disable once UnusedMember.Global
		public DeadlockTreeViewItem FirstOrDefault => Count > 0 ? this[0] : null;
	}
	#endregion Дедлоки

}
