using System.Collections.Generic;
using System.Linq;
using SelroLia.Model.Model2D;

namespace SelroLia.Reporting.CAD.MacroGenerator.ReportModel
{
    /// <summary>
    /// A paragraph text of the report template, as the macro sees it: its name, its row
    /// templates (its tables with cells marked "{tag}"), the table the macro fills from them and
    /// the text the macro writes instead of the template's.
    /// </summary>
    public class TextObject
    {
        private readonly ParagraphText _text;
        private readonly List<RowObjectTemplate> _templates;

        internal TextObject(ParagraphText text)
        {
            _text = text;
            _templates = new List<RowObjectTemplate>();
            for (Table? table = text.GetFirstTable(); table != null; table = text.GetNextTable(table.Value))
            {
                var template = ParseTemplate(table.Value);
                if (template.Cells.Count > 0)
                    _templates.Add(template);
            }
            Table = new TableObject();
        }

        internal string Name => _text.Name;

        /// <summary>
        /// The text's tables with a tagged cell at least, in the text's order; a table without
        /// tags stays in the report as it is.
        /// </summary>
        internal IEnumerable<RowObjectTemplate> Templates => _templates;

        internal TableObject Table { get; }

        /// <summary>
        /// The text the macro wrote; null while it wrote none.
        /// </summary>
        internal string Text { get; set; }

        /// <summary>
        /// A cell is tagged when its text holds "{tag}"; the rest of its text is the text its
        /// rows' cells start with.
        /// </summary>
        private RowObjectTemplate ParseTemplate(Table table)
        {
            var cells = new List<CellObjectTemplate>();
            var cellCount = (uint)table.CellCount;
            for (uint i = 0; i < cellCount; i++)
            {
                table.SetSelection(i, i);
                var cellText = _text.GetSelectedText();
                var tag = TagParser.Instance.GetTag(cellText);
                if (string.IsNullOrEmpty(tag))
                    continue;

                cells.Add(new CellObjectTemplate(tag, i, cellText.Replace("{" + tag + "}", string.Empty).Trim()));
            }

            return new RowObjectTemplate(table, cells);
        }

        /// <summary>
        /// Writes what the macro gave the text. A text the macro wrote replaces the template's
        /// whole text, its tables with it; else the rows added to the table are written after the
        /// text and the row templates are taken out. A text the macro left alone stays as it is.
        /// </summary>
        internal void Output()
        {
            if (Text == null && _templates.Count == 0)
                return;

            _text.BeginEdit();
            if (Text != null)
            {
                _text.SelectAll();
                _text.Delete();
                _text.InsertText(Text);
            }
            else
            {
                _text.AutoUpdate = false;
                Table.Output(_text);
                foreach (var template in _templates)
                {
                    template.Table.SetSelection(0, (uint)(template.Table.CellCount - 1));
                    _text.Delete();
                }
                _text.AutoUpdate = true;
            }
            _text.EndEdit();
        }
    }
}
