/*
 * Builds small tables with a string Name column and an Int32 Number column, then checks
 * duplicate-row detection after trimming, the concatenation of several tables, and a merged column
 * of distinct Name values.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Extensions;
using Xunit;

namespace SelroLia.DOCs.Tests.Part014
{
    public class DynamicDataTableDuplicatesTests
    {
        /// <summary>
        /// Rows are added in argument order, so each tuple's position is its row index in the
        /// asserts.
        /// </summary>
        private static DynamicDataTable CreateTable(params (string Name, int Number)[] rows)
        {
            var table = new DynamicDataTable("Values");
            var names = table.AddStringColumn("Name");
            var numbers = table.AddInt32Column("Number");
            foreach (var (name, number) in rows)
            {
                var row = table.AddRow();
                names.SetValue(row, name);
                numbers.SetValue(row, number);
            }

            return table;
        }

        [Fact]
        public void UniqueCheckGroupsOnlyRowsEqualInEveryColumnAfterTrimming()
        {
            // The server's unique-value check trims the strings, then groups rows equal in every
            // column (case ignored); a row matching others in one column only is not a duplicate.
            var table = CreateTable(("a ", 1), ("A", 1), ("b", 1), ("a", 2), ("b", 1), ("c", 3));

            // Trimming turns row 0's "a " into "a", so it can match row 1's "A" when case is
            // ignored.
            table.TrimStringColumnsValues();
            // Rows are 0 (a,1), 1 (A,1), 2 (b,1), 3 (a,2), 4 (b,1), 5 (c,3); the groups are {0,1}
            // and {2,4}, and candidates is 4, the rows in groups; row 3 matches on Name only, and
            // ordinally only row 4, the later copy of row 2, is reported.
            var groups = table.FindDuplicateRowsWithGrouping(out var candidates, StringComparison.OrdinalIgnoreCase);

            Assert.Equal(4, candidates);
            // Groups and their rows are sorted here because the order they come back in is not
            // what is being checked.
            Assert.Equal(new[] { new[] { 0, 1 }, new[] { 2, 4 } }, groups.Select(g => g.OrderBy(r => r).ToArray()).OrderBy(g => g[0]).ToArray());

            // Compared with case, "a" and "A" differ.
            Assert.Equal(new[] { 4 }, table.FindOrderedDuplicateRows(StringComparison.Ordinal));
        }

        [Fact]
        public void ConcatAppendsTablesAndMergedColumnKeepsEachNonEmptyValueOnce()
        {
            var first = CreateTable(("a", 1), ("b", 2));
            var second = CreateTable(("B", 2), ("", 0), ("a", 5));

            // The null entry is skipped: 2 + 3 rows give 5, and the source tables keep their own
            // row counts.
            var all = DynamicDataTableExtensions.Concat(new[] { first, null, second });
            Assert.Equal(5, all.RowCount);
            Assert.Equal(new[] { "a", "b", "B", "", "a" }, Enumerable.Range(0, 5).Select(r => all.Find<string>("Name").GetValue(r)).ToArray());
            Assert.Equal(2, first.RowCount);

            // "NAME" finds the "Name" column despite the case; from a, b, B, "", a the empty value
            // is dropped and "a" kept once, while "B" and "b" stay apart, giving 3.
            var (column, count) = DynamicDataTableExtensions.CreateDataColumnWithNonRepeatingValues(new[] { first, second }, "NAME");
            Assert.Equal(3, count);
            // Sorted ordinally because the column's order is not checked; uppercase "B" sorts
            // before "a".
            Assert.Equal(new[] { "B", "a", "b" }, Enumerable.Range(0, count).Select(r => ((DynamicDataColumn<string>)column).GetValue(r)).OrderBy(v => v, StringComparer.Ordinal).ToArray());
        }
    }
}
