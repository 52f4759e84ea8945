/*
 * Stores a table as a header of column names plus rows whose values are keyed by those names.
 * ToStringMatrix flattens it into a string grid, with the header as row 0 and one row below it for
 * each data row.
 */
using System.Collections.Generic;

namespace SelroLia.DOCs.Common.Helpers.TextTables
{
    public class DataRow
    {
        /// <summary>
        /// Keys that match no header entry are ignored by ToStringMatrix.
        /// </summary>
        public readonly Dictionary<string, object?> Values = new Dictionary<string, object?>();
    }

    public class DataTable
    {
        public readonly string[] Header;
        public readonly DataRow[] Rows;

        public DataTable(string[] header, DataRow[] rows)
        {
            Header = header;
            Rows = rows;
        }

        public string[,] ToStringMatrix()
        {
            // One extra row is reserved for the header, so data row i lands at index i + 1.
            string[,] values = new string[Rows.Length + 1, Header.Length];

            for (var i = 0; i < Header.Length; i++)
            {
                values[0, i] = Header[i];
            }

            for (var rowIndex = 0; rowIndex < Rows.Length; ++rowIndex)
            {
                var row = Rows[rowIndex];
                for (var colIndex = 0; colIndex < Header.Length; colIndex++)
                {
                    var columnName = Header[colIndex];
                    // A missing key and a null value both produce an empty string, so no cell of
                    // the result is null.
                    if (!row.Values.TryGetValue(columnName, out var value))
                        value = string.Empty;

                    values[rowIndex + 1, colIndex] = value?.ToString() ?? string.Empty;
                }
            }

            return values;
        }
    }
}
