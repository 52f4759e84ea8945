/*
 * Selects tables from a database statistics snapshot, can drop tables with no read or write
 * activity, and sorts tables and their indexes by comma-separated sort specifications passed to
 * MultipleOrderBy. ExtractTablesStatistics picks the tables and, when asked, hands them to
 * AnalyzeTablesStatistics, which sorts each kept table's indexes through SortIndexes and then
 * orders the tables. SortIndexes and SortTables use the default orders when the specification is
 * blank.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.DatabaseToolkit
{
	public static class TableStatisticsToolkit
	{
		/// <summary>
		/// Highest write ratio first, then read ratio, then name ascending to break ties.
		/// </summary>
		private static readonly string _defaultTablesSortOrder = $"{nameof(ToolkitTableInformation.WritesRatio)} desc,{nameof(ToolkitTableInformation.ReadsRatio)} desc,{nameof(ToolkitTableInformation.TableName)} asc";

		private static readonly string _defaultIndexesSortOrder = $"{nameof(ToolkitIndexInformation.WritesRatio)} desc,{nameof(ToolkitIndexInformation.ReadsRatio)} desc,{nameof(ToolkitIndexInformation.IndexName)} asc";

		public static ObservableCollection<ToolkitTableInformation> ExtractTablesStatistics(this ToolkitDatabaseInformation statistics, List<string> forTables, bool withAnalyse, string tablesSortOrders, string indexSortOrders)
		{
			ObservableCollection<ToolkitTableInformation> result = new ObservableCollection<ToolkitTableInformation>();

			if (statistics == null)
				return result;

			// A null list selects every table in the snapshot; an empty list returns an empty
			// result.
			forTables = forTables ?? statistics.Tables.Select(t => t.TableName).ToList();

			if (forTables.Count == 0)
				return result;

			forTables.ForEach(t =>
			{
				// A name matches by bare table name or through IsSameTable with the table's schema
				// and name; unmatched names are skipped, and a repeated name adds the same table
				// twice.
				ToolkitTableInformation tableInfo = statistics.Tables.FirstOrDefault(tbl => tbl.TableName == t || ToolkitTableInformation.IsSameTable(t, tbl.SchemaName, tbl.TableName));
				if (tableInfo != null)
					result.Add(tableInfo);
			});

			if (!withAnalyse)
				return result;

			return AnalyzeTablesStatistics(result, tablesSortOrders, indexSortOrders);
		}

		public static ObservableCollection<ToolkitTableInformation> AnalyzeTablesStatistics(ObservableCollection<ToolkitTableInformation> tables, string tablesSortOrders, string indexSortOrders)
		{
			if (tables.Count == 0)
				return tables;

			var forResult = new List<ToolkitTableInformation>(tables);

			// Walking backward lets RemoveAt drop entries without shifting those not yet visited.
			for (int i = forResult.Count - 1; i >= 0; i--)
			{
				ToolkitTableInformation table = forResult[i];

				if (table.ReadWrites > 0)
				{
					if (table.Indexes != null)
						table.Indexes = SortIndexes(table.Indexes, indexSortOrders);
					continue;
				}

				// An inactive table stays only if at least one index has activity; null Indexes
				// removes it.
				if (table.Indexes?.FirstOrDefault(ix => ix.ReadWrites > 0) == null)
				{
					forResult.RemoveAt(i);
					continue;
				}

				table.Indexes = SortIndexes(table.Indexes, indexSortOrders);
			}

			// A new collection is returned; the input collection keeps its original membership.
			return new ObservableCollection<ToolkitTableInformation>(forResult.MultipleOrderBy(tablesSortOrders));
		}

		public static ObservableCollection<ToolkitIndexInformation> SortIndexes(IEnumerable<ToolkitIndexInformation> indexes, string sortOrders)
		{
			if (indexes is null)
				throw new ArgumentNullException(nameof(indexes));

			sortOrders = string.IsNullOrWhiteSpace(sortOrders) ? _defaultIndexesSortOrder : sortOrders;
			return new ObservableCollection<ToolkitIndexInformation>(indexes.MultipleOrderBy(sortOrders));
		}

		public static ObservableCollection<ToolkitTableInformation> SortTables(IEnumerable<ToolkitTableInformation> tables, string sortOrders)
		{
			if (tables is null)
				throw new ArgumentNullException(nameof(tables));

			sortOrders = string.IsNullOrWhiteSpace(sortOrders) ? _defaultTablesSortOrder : sortOrders;
			return new ObservableCollection<ToolkitTableInformation>(tables.MultipleOrderBy(sortOrders));
		}
	}
}
