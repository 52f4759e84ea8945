/*
 * Holds a grid of characters that grows on demand as cells or strings are written into it. Rows
 * are stored as separate lists, so each row is only as long as its furthest written column, and
 * the gaps are filled with spaces. Reads outside the stored area return a space. Both output
 * methods render a rectangle padded to the widest row, ending every row with a line break.
 * WriteString hands the text to a callback in chunks of rows, while GetString builds it in one go.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Common.Helpers.TextTables
{
    public class CharDataMatrix
    {
        /// <summary>
        /// Rows are jagged: each inner list grows only to the furthest column written in that row,
        /// so widths differ until output pads them.
        /// </summary>
        private readonly List<List<char>> _matrix = new List<List<char>>();

        public char this[int row, int column]
        {
            get => GetValue(row, column);
            set => SetValue(row, column, value);
        }

        /// <summary>
        /// Any cell past the stored rows, or past the end of its row, reads as a space, so callers
        /// can scan the full rectangle without bounds checks.
        /// </summary>
        private char GetValue(int row, int column)
        {
            if (row >= _matrix.Count)
                return ' ';
            var rowToSet = _matrix[row];
            return column >= rowToSet.Count ? ' ' : rowToSet[column];
        }

        private void SetValue(int row, int column, char value)
        {
            // Missing rows are appended empty, then the target row is padded with spaces; e.g.
            // writing 'x' at (2, 3) into an empty matrix adds three rows and makes row 2 "   x".
            while (row >= _matrix.Count)
                _matrix.Add(new List<char>(column));

            var rowToSet = _matrix[row];
            while (column >= rowToSet.Count)
                rowToSet.Add(' ');

            rowToSet[column] = value;
        }

        public void SetValue(int row, int column, string value)
        {
            if (value.Length == 0)
                return;

            // For "abc" at column 5, lastColumn is 7, so the row is padded to length 8 before the
            // three characters overwrite columns 5 to 7.
            var lastColumn = column + value.Length - 1;
            
            while (row >= _matrix.Count)
                _matrix.Add(new List<char>(lastColumn));

            var rowToSet = _matrix[row];
            while (lastColumn >= rowToSet.Count)
                rowToSet.Add(' ');

            for (int i = 0; i < value.Length; i++)
            {
                rowToSet[column + i] = value[i];
            }
        }

        private const int MaxRowsPacket = 10000;

        public void WriteString(Action<string> write)
        {
            var maxRows = _matrix.Count;
            // The widest row sets the line length; shorter rows are padded with spaces through the
            // indexer.
            var maxColumns = _matrix.MaxOrDefault(x => x.Count, 0);

            // The buffer is sized for at most one packet of rows, plus two characters per row for
            // the line break.
            var maxRowsToWrite = maxRows > MaxRowsPacket ? MaxRowsPacket : maxRows;
            var buffer = new StringBuilder(maxColumns * maxRowsToWrite + maxRowsToWrite * 2);

            int rowCountInBuffer = 0;
            for (var rowIndex = 0; rowIndex < maxRows; rowIndex++)
            {
                for (var column = 0; column < maxColumns; column++)
                {
                    buffer.Append(this[rowIndex, column]);
                }

                buffer.AppendLine();

                rowCountInBuffer++;
                // After every 10000 rows the buffer is passed to write and cleared, so memory
                // stays bounded by one packet; any remaining rows are written after the loop.
                if (rowCountInBuffer == MaxRowsPacket)
                {
                    rowCountInBuffer = 0;
                    
                    write(buffer.ToString());
                    buffer.Length = 0;
                }
            }

            if (buffer.Length > 0)
                write(buffer.ToString());
        }

        /// <summary>
        /// Produces the same text as WriteString but as a single string, so the whole grid is held
        /// in memory at once.
        /// </summary>
        public string GetString()
        {
            var maxRows = _matrix.Count;
            var maxColumns = _matrix.MaxOrDefault(x => x.Count, 0);

            var buffer = new StringBuilder(maxColumns * maxRows + maxRows * 2);
            
            for (var rowIndex = 0; rowIndex < maxRows; rowIndex++)
            {
                for (var column = 0; column < maxColumns; column++)
                {
                    buffer.Append(this[rowIndex, column]);
                }

                buffer.AppendLine();
            }

            return buffer.ToString();
        }
    }
}
