using System.Text;

namespace SelroLia.DOCs.Data
{
    public static class DynamicDataTableRowVisualization
    {
        /// <summary>
        /// One row as text for error messages: "Row n:" and one "name = value" line per column
        /// ("null" for an empty nullable cell). A row outside the table gives only its number.
        /// </summary>
        public static string GetDataRowVisualization(this DynamicDataTable dataTable, int row)
        {
            var builder = new StringBuilder(256);
            builder.Append("Row ").Append(row).Append(':');
            if (dataTable.Columns == null || row < 0 || row >= dataTable.RowCount)
                return builder.Append(" out of the table (").Append(dataTable.RowCount).Append(" rows)").ToString();

            foreach (var column in dataTable.Columns)
            {
                if (column == null)
                    continue;

                object value = column.GetWrappedValue(row);
                builder.AppendLine().Append("    ").Append(column.Name).Append(" = ").Append(value == null ? "null" : "'" + value + "'");
            }

            return builder.ToString();
        }
    }
}
