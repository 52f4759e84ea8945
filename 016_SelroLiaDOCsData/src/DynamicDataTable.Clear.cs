namespace SelroLia.DOCs.Data
{
	public partial class DynamicDataTable
	{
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
