using System.Data.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.ORM
{
	/// <summary>
	/// Work done on a table after its rows are read. Sources whose tables end in empty rows (the
	/// database details say so, as for spreadsheets) get the trailing rows whose cells are all
	/// empty removed; for other sources Create returns null and nothing runs.
	/// </summary>
	internal sealed class DataTablePostAction
	{
		private DataTablePostAction()
		{
		}

		public static DataTablePostAction Create(DbDataReader reader, DatabaseOptions options)
		{
			return options != null && options.ClearTableEmptyRows && reader.FieldCount > 0 ? new DataTablePostAction() : null;
		}

		public void Run(DynamicDataTable table)
		{
			if (table?.Columns == null || table.Columns.Count == 0)
				return;

			int rowCount = table.RowCount;
			while (rowCount > 0 && IsEmptyRow(table, rowCount - 1))
				rowCount--;

			table.RowCount = rowCount;
		}

		private static bool IsEmptyRow(DynamicDataTable table, int row)
		{
			foreach (var column in table.Columns)
			{
				object value = column.GetWrappedValue(row);
				if (value != null && !(value is string text && text.Length == 0))
					return false;
			}

			return true;
		}
	}
}
