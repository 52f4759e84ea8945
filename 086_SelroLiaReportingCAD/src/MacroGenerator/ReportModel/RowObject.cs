using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.Model.Model2D;

namespace SelroLia.Reporting.CAD.MacroGenerator.ReportModel
{
    /// <summary>
    /// A row template of a report text: one of the text's tables with tagged cells. Each row
    /// added from it is a copy of the table written at the end of the text.
    /// </summary>
    public class RowObjectTemplate
    {
        internal RowObjectTemplate(Table table, IEnumerable<CellObjectTemplate> cells)
        {
            Table = table;
            Cells = cells.ToList();
        }

        /// <summary>
        /// The template table in the report's text.
        /// </summary>
        internal Table Table { get; }

        internal IReadOnlyList<CellObjectTemplate> Cells { get; }
    }

    /// <summary>
    /// A row a macro added to a text's table, with a cell for each tagged cell of its template.
    /// </summary>
    public class RowObject
    {
        private readonly List<CellObject> _cells;

        internal RowObject(RowObjectTemplate template)
        {
            Template = template;
            _cells = template.Cells.Select(c => new CellObject(c)).ToList();
        }

        internal RowObjectTemplate Template { get; }

        internal IEnumerable<CellObject> Cells => _cells;

        /// <summary>
        /// Table rows the row takes: as many as the lines of its longest cell, one at least.
        /// </summary>
        internal int RowCount => Math.Max(1, _cells.Select(c => c.GetLines().Count).DefaultIfEmpty(0).Max());

        /// <summary>
        /// Writes the row at the end of the text: a copy of its template table, its last row
        /// repeated for the lines of the longest cell. A cell of the last row writes a line a row;
        /// a cell above it, in the rows the template's own, all its lines in the one cell.
        /// </summary>
        internal void Output(RichText text)
        {
            text.Deselect();
            text.SetCursor(PositionProperties.PositionOnBottom);
            Table table = text.InsertCopyOfTable(Template.Table);

            // As the BOM output widens a copy: the rows are inserted after its last cell, and a
            // row's cells are counted from what they added (merged cells make fewer than columns).
            var cellCount = (uint)table.CellCount;
            var columnCount = (uint)table.ColumnCount;
            int rowCount = RowCount;
            if (rowCount > 1)
            {
                table.InsertRows((uint)(rowCount - 1), cellCount - 1, Table.InsertProperties.HmergeLastColumnOfRow);
                columnCount = (uint)((table.CellCount - cellCount) / (rowCount - 1));
            }
            var firstCellOfLastRow = cellCount - columnCount;

            foreach (var cell in _cells)
            {
                uint cellIndex = cell.Template.CellIndex;
                List<string> lines = cell.GetLines();
                // The copy holds the template's tag text: cleared first, also where nothing is written.
                table.Clear(cellIndex);
                if (cellIndex >= firstCellOfLastRow)
                {
                    for (var line = 0; line < lines.Count; line++)
                        WriteCell(text, table, cellIndex + (uint)line * columnCount, lines[line]);
                }
                else
                {
                    WriteCell(text, table, cellIndex, string.Join("\n", lines));
                }
            }
        }

        private static void WriteCell(RichText text, Table table, uint cellIndex, string value)
        {
            if (string.IsNullOrEmpty(value))
                return;

            table.SetSelection(cellIndex, cellIndex);
            text.InsertText(value);
        }
    }
}
