/*
 * Indexes a link table by master id, so that for a master object a caller can find the rows of its
 * links. For each of those rows it reads the slave id and context bytes. The constructor walks
 * every row once, groups the row indexes under their MasterID, then freezes the grouping. Create
 * also stores the mapping in the table's Tags under "LinkContextMapping".
 */
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Model.Internal.Loaders;

using LinkSystem = Common.LinkSystemFields;

internal sealed class LinkContextMapping
{
    /// <summary>
    /// Each list holds row indexes in ascending order, because rows are appended as the loop walks
    /// the table.
    /// </summary>
    private readonly FrozenDictionary<int, List<int>> _masterRows;
    private readonly FrozenDynamicDataColumn<int> _slaveIdColumn;
    private readonly FrozenDynamicDataColumn<byte[]> _contextColumn;

    private LinkContextMapping(DynamicDataTable dataTable)
    {
        var contextRows = new Dictionary<int, List<int>>(dataTable.RowCount);

        var masterIdColumn = dataTable.Find<int>(LinkSystem.MasterID.EnumToString());

        _slaveIdColumn = dataTable.Find<int>(LinkSystem.SlaveID.EnumToString()).ToFrozen();
        _contextColumn = dataTable.Find<byte[]>(LinkSystem.Context.EnumToString()).ToFrozen();

        for (int row = 0; row < dataTable.RowCount; row++)
        {
            int masterId = masterIdColumn.GetValue(ref row);

            if (!contextRows.TryGetValue(masterId, out var rows))
            {
                // The first row seen for a master id creates its list. Later rows with the same id
                // are appended to it.
                contextRows.Add(masterId, rows = []);
            }

            rows.Add(row);
        }

        _masterRows = contextRows.ToFrozenDictionary();
    }

    public static LinkContextMapping Create(DynamicDataTable dataTable)
    {
        var mapping = new LinkContextMapping(dataTable);

        // This replaces any mapping stored earlier under the same tag on this table.
        dataTable.Tags["LinkContextMapping"] = mapping;

        return mapping;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool TryGetRows(int masterId, out List<int> rows)
    {
        // Returns false for a master id that has no rows in the table.
        return _masterRows.TryGetValue(masterId, out rows);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int GetSlaveId(int row)
    {
        return _slaveIdColumn.GetValue(ref row);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public byte[] GetContext(int row)
    {
        return _contextColumn.GetValue(ref row);
    }
}
