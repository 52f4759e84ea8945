/*
 * Table-wide helpers for DynamicDataTable: copying tables and rows, joining tables end to end,
 * finding duplicate rows, collecting distinct values of a named column across tables, and editing
 * string values and column names in place. The copy, duplicate and distinct-value helpers leave
 * the per-value work to DynamicDataColumn methods and only coordinate columns and tables.
 * Duplicate search has three stages. FindDuplicateRows narrows the candidate rows,
 * FindDuplicateRowsWithGrouping splits them into groups, and FindOrderedDuplicateRows flattens the
 * groups into a sorted list. CopyRow and Concat pair columns by index, so their tables need the
 * same column order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data.Extensions
{
    public static class DynamicDataTableExtensions
    {
        public static DynamicDataTable Copy(this DynamicDataTable dataTable, Int32 rowCapacity, Boolean withRows = true)
        {
            if (dataTable == null)
            {
                throw new ArgumentNullException(nameof(dataTable));
            }

            // Each column gets room for rowCapacity rows, which can be more than the source holds;
            // Concat passes the combined row count of all tables here.
            var newColumns = new List<DynamicDataColumn>(dataTable.Columns.Count);
            foreach (var column in dataTable.Columns)
            {
                newColumns.Add(column.Copy(rowCapacity, withRows));
            }

            var dt = new DynamicDataTable(dataTable.Name, newColumns);
            // RowCount is copied only together with the rows; otherwise it stays as the
            // constructor set it.
            if (withRows)
            {
                dt.RowCount = dataTable.RowCount;
            }

            return dt;
        }

        public static void CopyRow(this DynamicDataTable dataTable, DynamicDataTable destination, in Int32 row, Int32 destinationRow = -1)
        {
            if (dataTable == null)
            {
                throw new ArgumentNullException(nameof(dataTable));
            }

            if (destination == null)
            {
                throw new ArgumentNullException(nameof(destination));
            }

            // A negative destinationRow, the default -1, appends a new row to destination and
            // copies into it; any other value overwrites that existing row.
            if (destinationRow < 0)
            {
                destinationRow = destination.AddRow();
            }

            // Columns are paired by index over the source's column count, so destination needs at
            // least as many columns, in the same order.
            for (var p = 0; p < dataTable.Columns.Count; ++p)
            {
                dataTable.Columns[p].CopyTo(destination.Columns[p], row, destinationRow);
            }
        }

        public static ICollection<Int32> FindDuplicateRows(this DynamicDataTable dataTable, StringComparison comparison = StringComparison.CurrentCulture)
        {
            if (dataTable == null)
            {
                throw new ArgumentNullException(nameof(dataTable));
            }

            // A table with null or no columns gets an empty list.
            if (dataTable.Columns.IsNullOrEmpty())
            {
                return new List<Int32>();
            }

            if (dataTable.Columns.Count == 1)
            {
                var dataColumn = dataTable.Columns[0];
                var rows = new List<Int32>();
                rows.AddRange(dataColumn.FindDuplicateRows(dataTable.RowCount, comparison));
                return rows;
            }

            // A full duplicate must repeat its value in every column, so the candidates are the
            // intersection of each column's duplicate rows. The search returns an empty list as
            // soon as a column or the running intersection is empty. The intersection can still
            // keep rows with no full match. For example, if column A holds x,x,y,y and column B
            // holds p,q,p,q, each row repeats a value in both columns, yet no two rows agree on
            // both.
            HashSet<Int32> resultRows = null;
            foreach (var dataColumn in dataTable.Columns)
            {
                var rows = new HashSet<Int32>(dataColumn.FindDuplicateRows(dataTable.RowCount, comparison));
                if (rows.Count == 0)
                {
                    return new List<Int32>();
                }

                if (resultRows == null)
                {
                    resultRows = rows;
                }
                else
                {
                    resultRows.IntersectWith(rows);
                    if (resultRows.Count == 0)
                    {
                        return new List<Int32>();
                    }
                }
            }

            // The result is a HashSet, so its order is undefined.
            return resultRows;
        }

        public static ICollection<ICollection<Int32>> FindDuplicateRowsWithGrouping(this DynamicDataTable dataTable, StringComparison comparison = StringComparison.CurrentCulture)
        {
            return FindDuplicateRowsWithGrouping(dataTable, out var _, comparison);
        }

        public static ICollection<ICollection<Int32>> FindDuplicateRowsWithGrouping(this DynamicDataTable dataTable, out Int32 count, StringComparison comparison = StringComparison.CurrentCulture)
        {
            if (dataTable == null)
            {
                throw new ArgumentNullException(nameof(dataTable));
            }

            // count is the number of candidate rows from FindDuplicateRows. It is not the number
            // of groups, nor the number of rows left after single-row groups are dropped.
            var first = dataTable.FindDuplicateRows(comparison);
            count = first.Count;
            if (count == 0)
            {
                return new List<ICollection<Int32>>();
            }

            // Starting from one group of all candidates, each column's GroupRows is applied to
            // every current group and the output replaces the group list, so each column refines
            // the split left by the columns before it.
            var groups = new List<ICollection<Int32>> { first };
            foreach (var dataColumn in dataTable.Columns)
            {
                var newGroups = new List<ICollection<Int32>>();
                foreach (var dataGroup in groups)
                {
                    newGroups.AddRange(dataColumn.GroupRows(dataGroup, comparison));
                }

                groups = newGroups;
            }

            // A one-row group has nothing to duplicate and is dropped; walking backwards keeps
            // RemoveAt from shifting groups not yet checked.
            for (var g = groups.Count - 1; g >= 0; --g)
            {
                if (groups[g].Count <= 1)
                {
                    groups.RemoveAt(g);
                }
            }

            return groups;
        }

        /// <summary>
        /// The first row each group enumerates is kept as the original and the rest are returned in
        /// ascending order. For example, groups [2,5,7] and [4,9] give [5,7,9], with the list
        /// capacity set up front to 2+1=3.
        /// </summary>
        public static List<Int32> FindOrderedDuplicateRows(this DynamicDataTable dataTable, StringComparison comparison = StringComparison.CurrentCulture)
        {
            var groups = dataTable.FindDuplicateRowsWithGrouping(out var count, comparison);
            if (count == 0)
            {
                return new List<Int32>();
            }

            var rows = new List<Int32>(groups.Sum(g => g.Count - 1));
            foreach (var group in groups)
            {
                var skippedFirst = false;
                foreach (var row in group)
                {
                    if (skippedFirst)
                    {
                        rows.Add(row);
                    }
                    else
                    {
                        skippedFirst = true;
                    }
                }
            }

            rows.Sort();
            return rows;
        }

        /// <summary>
        /// Склеивает таблицы динамических данных.
        /// </summary>
        /// <param name="dataTables">Склеиваемые таблицы динамических данных.</param>
        /// <returns></returns>
        public static DynamicDataTable Concat(IReadOnlyList<DynamicDataTable> dataTables)
        {
            // A null or empty list yields null, not an empty table.
            if (dataTables.IsNullOrEmpty())
            {
                return null;
            }

            // Null entries are dropped into a new list; if none remain, the result is null.
            if (dataTables.Any(t => t == null))
            {
                var list = new List<DynamicDataTable>();
                list.AddRange(dataTables.Where(t => t != null));
                dataTables = list;
                if (dataTables.Count == 0)
                {
                    return null;
                }
            }

            // The first table is copied with capacity for all rows, then each later table's rows
            // are written after those already placed, with columns paired by index over the first
            // table's column count. For tables of 3, 2 and 4 rows, the total is 9. The copy starts
            // with 3 rows, the second table fills rows 3-4, the third fills rows 5-8, and RowCount
            // becomes 9 at the end.
            var totalRowCount = dataTables.Sum(t => t.RowCount);
            var result = dataTables[0].Copy(totalRowCount);
            var rowIndex = result.RowCount;
            for (var d = 1; d < dataTables.Count; ++d)
            {
                var table = dataTables[d];
                for (var c = 0; c < result.Columns.Count; ++c)
                {
                    var destColumn = result.Columns[c];
                    var sourceColumn = table.Columns[c];
                    for (var r = 0; r < table.RowCount; ++r)
                    {
                        sourceColumn.CopyTo(destColumn, r, r + rowIndex);
                    }
                }

                rowIndex += table.RowCount;
            }

            result.RowCount = totalRowCount;
            return result;
        }

        /// <summary>
        /// <para>Склеивает столбцы таблиц динамических данных c подходящим именем.
        /// Столбцы склеиваются, размещая в нём уникальные элементы. Т.е. каждый элемент из последующих столбцов ищется в уже склеенном и, если не найден, то добавляется.</para>
        /// <para>Возвращает кортеж: &lt;склеенная колонка; количество элементов в склеенной колонке&gt;</para>
        /// </summary>
        /// <param name="dataTables">Список таблиц динамических данных со склеиваемыми столбцами.</param>
        /// <param name="name">Имя колонки динамических данных.</param>
        /// <returns>INTERNAL: Возвращает кортеж: &lt;склеенная колонка; количество элементов в склеенной колонке&gt;</returns>
        public static (DynamicDataColumn column, Int32 rowCount) CreateDataColumnWithNonRepeatingValues(IReadOnlyList<DynamicDataTable> dataTables, String name)
        {
            if (dataTables.IsNullOrEmpty())
            {
                return (null, 0);
            }

            // Only tables with a column matching name, ignoring case, contribute, each paired with
            // its own RowCount.
            var dataColumns = new List<(DynamicDataColumn, Int32)>(dataTables.Count);
            foreach (var dataTable in dataTables)
            {
                var column = dataTable.FindIgnoreCase(name);
                if (column != null)
                {
                    dataColumns.Add((column, dataTable.RowCount));
                }
            }

            if (dataColumns.Count == 0)
            {
                return (null, 0);
            }

            ///ВНИМАНИЕ: таблица может содержать дубликаты, поэтому выделять память нужно HashSet по максимуму! 
            var totalRowCount = dataColumns.Sum(p => p.Item2);
            // The first matching column fixes the set's element type and the shape of the result;
            // every matching column adds its values, up to its table's RowCount, into this single
            // set.
            var firstDataColumn = dataColumns[0].Item1;
            var hashSet = firstDataColumn.CreateHashSet(totalRowCount);
            foreach (var (dataColumn, countElement) in dataColumns)
            {
                dataColumn.AppendValuesToHashSet(hashSet, countElement);
            }

            // The distinct count sizes a non-nullable copy of the first column, which is then
            // filled from the set. The returned count is read back from the column after
            // RemoveDefaultValuesInHashSet, rather than taken from rowCount.
            var rowCount = firstDataColumn.GetHashSetCount(hashSet);
            DynamicDataColumn column2 = dataColumns[0].Item1.CopyNonNullable(rowCount);
            column2.AppendValues(hashSet);
            column2.RemoveDefaultValuesInHashSet(hashSet);
            return (column2, column2.GetRowCount());
        }

        public static void TrimStringColumnsValues(this DynamicDataTable dataTable)
        {
            var columns = dataTable?.Columns;
            if (columns == null)
            {
                return;
            }

            // Only DynamicDataColumnWithFallbackValue<String> columns are edited, both fallback
            // and row values. NeedTrim checks only for a space at either end, but once it matches,
            // Trim strips all leading and trailing whitespace. So a space, 'abc' and a tab becomes
            // 'abc', while a tab followed by 'abc' is left unchanged.
            foreach (var column in columns.OfType<DynamicDataColumnWithFallbackValue<String>>())
            {
                if (NeedTrim(column.FallbackValue))
                {
                    column.FallbackValue = column.FallbackValue.Trim();
                }

                // Values are replaced inside the array from GetListArray, and only its first
                // RowValues.Count entries are visited.
                var values = column.RowValues?.GetListArray();
                if (values != null)
                {
                    var rowCount = column.RowValues.Count;
                    for (var row = 0; row < rowCount; ++row)
                    {
                        var value = values[row];
                        if (NeedTrim(value))
                        {
                            values[row] = value.Trim();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Переименовывает столбцы таблицы.
        /// </summary>
        /// <typeparam name="TEnum">Перечисление, значения которого представляют имена новых столбцов.</typeparam>
        public static void RenameColumns<TEnum>(this DynamicDataTable dataTable)
            where TEnum : struct, Enum
        {
            // A null table or column list is ignored.
            var columns = dataTable?.Columns;
            if (columns == null)
            {
                return;
            }

            // The i-th name, in the order AllNames yields, goes to the i-th column, so the table
            // needs at least as many columns as the enum has names; columns past the last name
            // keep theirs.
            var i = 0;
            foreach (var name in SelroLia.DOCs.Common.Extensions.AdvancedEnumsExtensions.EnumHelper<TEnum>.AllNames)
            {
                columns[i++].Name = name;
            }
        }

        /// <summary>
        /// Переименовывает столбцы таблицы.
        /// </summary>
        /// <param name="columnNames">Названия столбцов в созданной таблице в том же порядке.</param>
        public static void RenameColumns(this DynamicDataTable dataTable, params String[] columnNames)
        {
            // A null table is ignored; names are assigned by position, as in the enum overload.
            var columns = dataTable?.Columns;
            if (columns == null)
            {
                return;
            }

            var i = 0;
            foreach (var name in columnNames)
            {
                columns[i++].Name = name;
            }
        }

        /// <summary>
        /// Заменяет подстроки указанным символом в значениях столбца на новое значение.
        /// </summary>
        public static void ReplaceInValues(this DynamicDataColumnWithFallbackValue<String> dataColumn, Char oldValue, String newValue)
        {
            // Every occurrence of the character inside each string is replaced, fallback value
            // first. For example, '/' with "-" turns "a/b/c" into "a-b-c", and a null newValue
            // removes the character, as String.Replace does. Null values are skipped.
            var oldValueStr = oldValue.ToString();
            if (dataColumn.FallbackValue?.Contains(oldValue) == true)
            {
                dataColumn.FallbackValue = dataColumn.FallbackValue.Replace(oldValueStr, newValue);
            }

            var values = dataColumn.RowValues?.GetListArray();
            if (values == null)
            {
                return;
            }

            var rowCount = dataColumn.RowValues.Count;
            for (var row = 0; row < rowCount; ++row)
            {
                var value = values[row];
                if (value?.Contains(oldValue) == true)
                {
                    values[row] = value.Replace(oldValueStr, newValue);
                }
            }
        }

        /// <summary>
        /// Заменяет значения столбца, имеющие подходящую длину и совпадающие с указанным символом, на новое значение.
        /// </summary>
        public static void ReplaceValues(this DynamicDataColumnWithFallbackValue<String> dataColumn, Char oldValue, Char newValue)
        {
            // Only whole one-character values equal to oldValue are replaced: with '-' and '0',
            // "-" becomes "0", while "-5" and null stay unchanged.
            var newValueStr = newValue.ToString();
            if (dataColumn.FallbackValue?.Length == 1 && dataColumn.FallbackValue[0] == oldValue)
            {
                dataColumn.FallbackValue = newValueStr;
            }

            var values = dataColumn.RowValues?.GetListArray();
            if (values == null)
            {
                return;
            }

            var rowCount = dataColumn.RowValues.Count;
            for (var row = 0; row < rowCount; ++row)
            {
                var value = values[row];
                if (value?.Length == 1 && value[0] == oldValue)
                {
                    values[row] = newValueStr;
                }
            }
        }

        /// <summary>
        /// True for a non-null, non-empty string that starts or ends with the space character; tabs
        /// or other whitespace at the ends do not count.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static Boolean NeedTrim(String value)
        {
            return value != null && value.Length > 0 && (value[0] == ' ' || value[value.Length - 1] == ' ');
        }
    }
}
