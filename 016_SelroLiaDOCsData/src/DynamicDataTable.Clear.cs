using System.Collections.Generic;

namespace SelroLia.DOCs.Data
{
	public partial class DynamicDataTable
	{
		/// <summary>
		/// A table whose column list is made for <paramref name="columnsCapacity"/> columns (as
		/// DynamicDataSet.AddTable makes them).
		/// </summary>
		public DynamicDataTable(string name, int columnsCapacity, List<DynamicDataColumn> columns = null)
			: this(name, columns ?? new List<DynamicDataColumn>(columnsCapacity))
		{
		}

		/// <summary>
		/// Drops all rows but keeps the columns, each ready for <paramref name="capacity"/> rows; as
		/// DynamicDataSet.ClearRows, the capacity only grows and -1 keeps it.
		/// </summary>
		public void ClearRows(int capacity = -1)
		{
			if (capacity > _capacity) _capacity = capacity;

			RowCount = 0;

			if (Columns == null)
				return;

			foreach (var column in Columns)
				column.ClearRows(_capacity);
		}

		/// <summary>
		/// Drops all rows and columns.
		/// </summary>
		public void Clear()
		{
			RowCount = 0;
			Columns?.Clear();
		}
	}
}
