using System;
using System.Linq;
using System.Text;

namespace SelroLia.DOCs.Common.Helpers.TextTables.Extensions
{
    /// <summary>
    /// Text of a matrix of strings (row 0 is the header): as aligned columns or as CSV.
    /// </summary>
    public static class StringMatrixExtensions
    {
        /// <summary>
        /// One line a row; each column left-aligned to its widest value and followed by padding spaces
        /// (the last column without them).
        /// </summary>
        public static string FormatAsPaddedTable(this string[,] matrix, int padding)
        {
            int rows = matrix.GetLength(0);
            int columns = matrix.GetLength(1);
            var widths = Enumerable.Range(0, columns)
                .Select(c => Enumerable.Range(0, rows).Select(r => (matrix[r, c] ?? string.Empty).Length).DefaultIfEmpty(0).Max())
                .ToArray();

            var builder = new StringBuilder();
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < columns; c++)
                {
                    string value = matrix[r, c] ?? string.Empty;
                    builder.Append(c == columns - 1 ? value : value.PadRight(widths[c] + padding));
                }

                builder.AppendLine();
            }

            return builder.ToString();
        }

        /// <summary>
        /// One line a row, values separated by ';'; a value holding ';', a quote or a line break is
        /// quoted, its quotes doubled.
        /// </summary>
        public static string FormatAsCsv(this string[,] matrix)
        {
            int rows = matrix.GetLength(0);
            int columns = matrix.GetLength(1);
            var builder = new StringBuilder();
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < columns; c++)
                {
                    if (c > 0)
                        builder.Append(';');

                    string value = matrix[r, c] ?? string.Empty;
                    if (value.IndexOfAny(new[] { ';', '"', '\r', '\n' }) >= 0)
                        value = "\"" + value.Replace("\"", "\"\"") + "\"";

                    builder.Append(value);
                }

                builder.AppendLine();
            }

            return builder.ToString();
        }
    }
}
