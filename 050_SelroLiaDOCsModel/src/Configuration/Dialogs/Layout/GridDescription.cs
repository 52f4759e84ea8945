/*
 * Describes a layout grid: its column and row counts, lists of column and row descriptions, and
 * plain lists of integer sizes. The counts are attributes on the Grid element made by
 * GetXmlElementInstance, the descriptions are nested under Columns and Rows elements, and the
 * integer lists are single delimited strings under ColumnsL and RowsL. Reading rebuilds all three
 * from those parts, and CopyFrom makes a deep copy with new lists and cloned descriptions.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Configuration.ControlSettings.Grid;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    public class GridDescription : Description
    {
        public const string GridString = "Grid";

        public const string ColumnsString = "Columns";

        public const string RowsString = "Rows";

        public const string Delimiter = ";";

        public const string ColumnsLegacyString = "ColumnsL";

        public const string RowsLegacyString = "RowsL";

        public const string ColumnsCountString = "ColumnsCount";

        public const string RowsCountString = "RowsCount";

        /// <summary>
        /// All four lists start empty and non-null, which the Count checks in FillXmlElement and
        /// CopyFrom and the Add calls in ReadXmlElement rely on.
        /// </summary>
        public GridDescription()
        {
            Columns = new System.Collections.Generic.List<int>();
            Rows = new System.Collections.Generic.List<int>();

            ColumnDescriptions = new System.Collections.Generic.List<ColumnDescription>();
            RowDescriptions = new System.Collections.Generic.List<RowDescription>();
        }

        public List<int> Columns { get; set; }

        public List<int> Rows { get; set; }

        public int ColumnsCount {get; set;}

        public int RowsCount {get; set;}

        /// <summary>
        /// With private setters, callers edit these lists in place; only CopyFrom replaces them.
        /// </summary>
        public List<ColumnDescription> ColumnDescriptions { get; private set; }

        public List<RowDescription> RowDescriptions { get; private set; }

        /// <summary>
        /// Writes the Columns and Rows containers even when their lists are empty, but the ColumnsL
        /// and RowsL elements only when they have entries; no base content is written here.
        /// </summary>
        protected override void FillXmlElement(XElement element)
        {
            var columnsElement = new XElement(ColumnsString);
            foreach (var columnDescription in ColumnDescriptions)
            {
                columnsElement.Add(columnDescription.GetXmlElement());
            }
            element.Add(columnsElement);

            var rowsElement = new XElement(RowsString);
            foreach (var rowDescription in RowDescriptions)
            {
                rowsElement.Add(rowDescription.GetXmlElement());
            }
            element.Add(rowsElement);

            if (Columns.Count > 0)
            {
                // Example: widths 100, 200 and 50 become the text 100;200;50.
                var columnsLegacyElement = new XElement(ColumnsLegacyString, string.Join(Delimiter, Columns));
                element.Add(columnsLegacyElement);
            }

            if (Rows.Count > 0)
            {
                var rowsLegacyElement = new XElement(RowsLegacyString, string.Join(Delimiter, Rows));
                element.Add(rowsLegacyElement);
            }
        }

        /// <summary>
        /// The counts go into attributes, which ReadXmlElement reads back.
        /// </summary>
        protected override XElement GetXmlElementInstance()
        {
            return new XElement(GridString, new XAttribute(ColumnsCountString, ColumnsCount), new XAttribute(RowsCountString, RowsCount));
        }

        internal protected override void ReadXmlElement(XElement element)
        {
            // A null element leaves the counts and lists as they are instead of throwing.
            if (element == null)
                return;

            // A missing attribute gives a null value, TryParse fails, and the count keeps its
            // current value.
            if (int.TryParse(element.Attribute(ColumnsCountString)?.Value, out var columnsCount))
                ColumnsCount = columnsCount;
            if (int.TryParse(element.Attribute(RowsCountString)?.Value, out var rowsCount))
                RowsCount = rowsCount;

            // Entries are appended to the existing lists, so this expects an instance whose lists
            // are still empty, such as a new one.
            foreach (var element2 in element.Elements())
            {
                switch(element2.Name.LocalName)
                {
                    case ColumnsString:
                        foreach (var element3 in element2.Elements())
                        {
                            // Every child of Columns is read by a new ColumnDescription, whatever
                            // the child element's name.
                            var columnDescription = new ColumnDescription();
                            columnDescription.ReadXmlElement(element3);
                            ColumnDescriptions.Add(columnDescription);
                        }
                        break;
                    case RowsString:
                        foreach (var element3 in element2.Elements())
                        {
                            var rowDescription = new RowDescription();
                            rowDescription.ReadXmlElement(element3);
                            RowDescriptions.Add(rowDescription);
                        }
                        break;
                    case ColumnsLegacyString:
                        // continue skips straight to the next child element, with the same effect
                        // as break at this point.
                        if (string.IsNullOrEmpty(element2.Value))
                            continue;
                        // Splitting keeps empty pieces, which then fail int.TryParse and are
                        // skipped: 100;;200 gives the widths 100 and 200.
                        var strWidths = element2.Value.Split(Delimiter, StringSplitOptions.None);
                        for (var index = 0; index < strWidths.Length; index++)
                        {
                            if (int.TryParse(strWidths[index], out var width))
                                Columns.Add(width);
                        }
                        break;
                    case RowsLegacyString:
                        if (string.IsNullOrEmpty(element2.Value))
                            continue;
                        var strHeight = element2.Value.Split(Delimiter, StringSplitOptions.None);
                        for (var index = 0; index < strHeight.Length; index++)
                        {
                            if (int.TryParse(strHeight[index], out var heigth))
                                Rows.Add(heigth);
                        }
                        break;
                }
            }
        }

        public override void CopyFrom(Description description)
        {
            if (!(description is GridDescription grid))
                return;

            // Only grid data is copied; the base CopyFrom is not called.
            ColumnsCount = grid.ColumnsCount;
            RowsCount = grid.RowsCount;

            // New lists are created so the copy never shares list instances with the source.
            Columns = new List<int>();
            if (grid.Columns.Count > 0)
                Columns.AddRange(grid.Columns);

            Rows = new List<int>();
            if (grid.Rows.Count > 0)
                Rows.AddRange(grid.Rows);

            ColumnDescriptions = new List<ColumnDescription>();
            if (grid.ColumnDescriptions.Count > 0)
                grid.ColumnDescriptions.ForEach((x) => ColumnDescriptions.Add(x.Clone() as ColumnDescription));

            RowDescriptions = new List<RowDescription>();
            if (grid.RowDescriptions.Count > 0)
                grid.RowDescriptions.ForEach((RowDescription x) => RowDescriptions.Add(x.Clone() as RowDescription));
        }
    }
}
