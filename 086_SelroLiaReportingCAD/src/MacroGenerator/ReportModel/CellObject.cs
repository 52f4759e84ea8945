using System;
using System.Collections.Generic;

namespace SelroLia.Reporting.CAD.MacroGenerator.ReportModel
{
    /// <summary>
    /// A tagged cell of a row template: a template table's cell whose text holds "{tag}". The
    /// text is what the cell holds beside the tag; the limits, once a macro sets them, wrap the
    /// rows' cell texts.
    /// </summary>
    public class CellObjectTemplate
    {
        internal CellObjectTemplate(string tag, uint cellIndex, string text)
        {
            Tag = tag;
            CellIndex = cellIndex;
            Text = text;
        }

        internal string Tag { get; }

        /// <summary>
        /// The cell's index in its template table (cells numbered from 0 in row order).
        /// </summary>
        internal uint CellIndex { get; }

        /// <summary>
        /// The text a new row's cell starts with.
        /// </summary>
        internal string Text { get; set; }

        /// <summary>
        /// Symbols a line of the cell holds at most; null for no limit.
        /// </summary>
        internal int? MaxSymbolCount { get; set; }

        /// <summary>
        /// Lines (table rows) the cell's text takes at most; null for no limit.
        /// </summary>
        internal int? MaxRowCount { get; set; }
    }

    /// <summary>
    /// A cell of a row added to a table: its template's tag and the text the macro writes.
    /// </summary>
    public class CellObject
    {
        /// <summary>
        /// Where a line too long for the cell is broken: after the last of these within the limit,
        /// else at the limit (as the BOM output splits big cells).
        /// </summary>
        private static readonly char[] LineBreaks = { ' ', '\n', '\t', ',', '.', ';' };

        internal CellObject(CellObjectTemplate template)
        {
            Template = template;
            Text = template.Text;
        }

        internal CellObjectTemplate Template { get; }

        internal string Tag => Template.Tag;

        internal string Text { get; set; }

        /// <summary>
        /// The cell's text as the lines it takes in the table: its own lines, each wrapped to the
        /// template's symbols per line, then cut to the template's lines at most. An empty text
        /// takes no line.
        /// </summary>
        internal List<string> GetLines()
        {
            var lines = new List<string>();
            if (string.IsNullOrEmpty(Text))
                return lines;

            int maxSymbols = Template.MaxSymbolCount ?? int.MaxValue;
            int maxRows = Template.MaxRowCount ?? int.MaxValue;
            foreach (var paragraph in Text.Replace("\r\n", "\n").Split('\n'))
            {
                string rest = paragraph;
                while (maxSymbols > 0 && rest.Length > maxSymbols)
                {
                    int index = rest.LastIndexOfAny(LineBreaks, maxSymbols);
                    index = index <= 0 ? maxSymbols : index + 1;
                    lines.Add(rest.Substring(0, index).TrimEnd(' '));
                    rest = rest.Substring(index).TrimStart(' ');
                }
                lines.Add(rest);
            }

            if (lines.Count > maxRows)
                lines.RemoveRange(Math.Max(maxRows, 0), lines.Count - Math.Max(maxRows, 0));

            return lines;
        }
    }
}
