/*
 * Holds a template's per-row column info and also queues pairs of start and end cell handles per
 * column, which MergeCells later applies to a Table in one pass. Call AddMergedCells first, then
 * MergeCells; the queue empties after each merge pass.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SelroLia.Model.Model2D;

namespace SelroLia.Reporting.CAD.Output
{
    /// <summary> Описание шаблона. </summary>
    public class TemplateInfo : Dictionary<DataRow, TemplateColumnsInfo>
    {
        /// <summary>
        /// Queued pairs keyed by column index; the sorted dictionary makes MergeCells visit columns
        /// in ascending index order.
        /// </summary>
        private readonly SortedDictionary<uint,
            List<KeyValuePair<IntPtr, IntPtr>>> _mergedCells;

        public TemplateInfo(int templateIndex)
        {
            TemplateIndex = templateIndex;
            _mergedCells = new SortedDictionary<uint, List<KeyValuePair<IntPtr, IntPtr>>>();
        }

        public int TemplateIndex { get; private set; }

        public void AddMergedCells(IntPtr startCell, IntPtr endCell, uint columnIndex)
        {
            // The first pair for a column creates its list; duplicate pairs are kept as separate
            // entries.
            if (!_mergedCells.TryGetValue(columnIndex, out var list))
            {
                list = new List<KeyValuePair<IntPtr, IntPtr>>();
                _mergedCells.Add(columnIndex, list);
            }
            list.Add(new KeyValuePair<IntPtr, IntPtr>(startCell, endCell));
        }

        public void MergeCells(Table table)
        {
            try
            {
                foreach (var item in _mergedCells)
                {
                    // ToInt64 holds any handle value, whether the process is 32-bit or 64-bit.
                    foreach (var cell in item.Value.OrderBy(i => i.Value.ToInt64()))
                    {
                        table.MergeCells(cell.Key, cell.Value);
                    }
                }
            }
            finally
            {
                // Clearing in finally drops every queued pair even if a merge throws, so a later
                // call never repeats or retries them.
                _mergedCells.Clear();
            }
        }
    }
}
