using System.Collections.Generic;
using System.Linq;
using SelroLia.Model.Model2D;

namespace SelroLia.Reporting.CAD.MacroGenerator.ReportModel
{
    /// <summary>
    /// The table a macro fills in a report text: the rows it adds from the text's row templates
    /// and the page breaks between them, in the order added.
    /// </summary>
    public class TableObject
    {
        /// <summary>
        /// Rows in the order added; null where a page break was added.
        /// </summary>
        private readonly List<RowObject> _items = new List<RowObject>();

        internal TableObject()
        {
        }

        internal IEnumerable<RowObject> Rows => _items.Where(r => r != null);

        internal RowObject AddRow(RowObjectTemplate template)
        {
            var row = new RowObject(template);
            _items.Add(row);

            return row;
        }

        internal void AddPageBreak()
            => _items.Add(null);

        /// <summary>
        /// Writes the rows at the end of the text, each page break where it was added.
        /// </summary>
        internal void Output(RichText text)
        {
            foreach (var row in _items)
            {
                if (row == null)
                {
                    text.Deselect();
                    text.SetCursor(PositionProperties.PositionOnBottom);
                    text.InsertPageBreak();
                }
                else
                {
                    row.Output(text);
                }
            }
        }
    }
}
