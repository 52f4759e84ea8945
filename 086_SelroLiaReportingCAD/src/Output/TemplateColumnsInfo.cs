/*
 * Collects the template columns for one group data row of a table, keyed by column index, where
 * each column can hold several tags. AddCellInfo fills the columns. The lookups search them by
 * index or by tag. Because a SortedDictionary holds them, CellIndexes and ColumnTags enumerate in
 * ascending column order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SelroLia.Reporting.Bom;

namespace SelroLia.Reporting.CAD.Output
{
    /// <summary> Описание таблицы с данными. </summary>
    public class TemplateColumnsInfo
    {
        private readonly string _groupName;
        private readonly SortedDictionary<uint, ColumnInfo> _cells;

        public TemplateColumnsInfo(int tableIndex, DataRow groupRow, string name)
        {
            if (groupRow == null)
            {
                throw new ArgumentNullException(nameof(groupRow));
            }
            TableIndex = tableIndex;
            GroupDataRow = groupRow;
            _cells = new SortedDictionary<uint, ColumnInfo>();
            // Name returned by ToString: table index 2 with name "Parts" gives "2 : Parts".
            _groupName = tableIndex + " : " + name;
        }

        public DataRow GroupDataRow { get; private set; }

        public int TableIndex { get; private set; }

        public int ColumnsCount => _cells.Count;

        public IEnumerable<uint> CellIndexes => _cells.Keys;

        public IEnumerable<ColumnInfo> ColumnTags => _cells.Values;

        public void AddCellInfo(uint columnIndex, TagColumn columnTag)
        {
            if (columnTag == null)
            {
                throw new ArgumentNullException(nameof(columnTag));
            }
            // The first tag for an index creates the column, and later tags are added only if that
            // column lacks them, so duplicates are ignored.
            if (!_cells.TryGetValue(columnIndex, out var column))
            {
                _cells.Add(columnIndex, new ColumnInfo(columnIndex, columnTag));
            }
            else if (!column.ContainsTag(columnTag))
            {
                column.AddColumnTag(columnTag);
            }
        }

        public List<TagColumn> GetColumnTags(uint columnIndex)
        {
            // An unknown index yields a new empty list, not null.
            return _cells.TryGetValue(columnIndex, out var value) ? value.GetColumnTags() : new List<TagColumn>();
        }

        public bool ContainsTagCellInfo(TagColumn tag)
        {
            return FindCellInfo(tag) != null;
        }

        public ColumnInfo FindCellInfo(TagColumn tag)
        {
            // Returns the first column in ascending index order that holds the tag, or null when
            // none does.
            return _cells.Values.FirstOrDefault(i => i.ContainsTag(tag));
        }

        public override string ToString()
        {
            return _groupName;
        }
    }
}
