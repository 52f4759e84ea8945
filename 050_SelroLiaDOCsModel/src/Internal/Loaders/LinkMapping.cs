/*
 * Reads the rows of a links table through frozen typed columns for master id, slave id and
 * context, plus an optional version column, and reshapes them into lists and dictionaries keyed by
 * master or slave id. The constructor resolves the columns once. Each query then walks rows 0 to
 * RowCount-1 and reads values by row index through Read or ReadLink. When the version column is
 * absent, versioned keys get version 0 or are built without a version. Distinct is a separate
 * static pass over the map that GetLinkKeysMapByMaster returns.
 */
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.References;
using static SelroLia.DOCs.Model.References.Links.RelationTree;
using static SelroLia.DOCs.Model.References.Links.RelationTree;

namespace SelroLia.DOCs.Model.Internal.Loaders;

internal class LinkMapping
{
    protected readonly DynamicDataTable _linksTable;
    protected readonly FrozenDynamicDataColumn<int> _masterIdColumn;
    protected readonly FrozenDynamicDataColumn<int> _slaveIdColumn;
    protected readonly FrozenDynamicDataColumn<byte[]> _contextColumn;
    protected readonly FrozenDynamicDataColumn<int> _versionColumn;
    protected readonly bool _readVersion;

    public LinkMapping(DynamicDataTable linksTable)
    {
        _linksTable = linksTable;
        _masterIdColumn = linksTable.Find<int>(LinkSystemFields.MasterID.EnumToString()).ToFrozen();
        _slaveIdColumn = linksTable.Find<int>(LinkSystemFields.SlaveID.EnumToString()).ToFrozen();
        _contextColumn = linksTable.Find<byte[]>(LinkSystemFields.Context.EnumToString()).ToFrozen();

        // The version field may be missing from the table. The null-conditional then leaves
        // _versionColumn null, so every version read is guarded by _readVersion.
        _versionColumn = linksTable.Find<int>(SystemDataSetTables.LinkDataVersionField)?.ToFrozen();
        _readVersion = _versionColumn != null;
    }

    public int RowCount => _linksTable.RowCount;

    /// <summary>
    /// Builds a full Link, including the context bytes, for ConvertLinks and the two
    /// ConvertLinksToMap methods.
    /// </summary>
    private Link Read(int row)
    {
        return new Link(_masterIdColumn.GetValue(ref row), _slaveIdColumn.GetValue(ref row), _contextColumn.GetValue(ref row));
    }

    /// <summary>
    /// Falls back to version 0 without a version column. For example, a row with master 5 and slave
    /// 12 gives master 5 and key (12, 0).
    /// </summary>
    private LinkData ReadLink(int row)
    {
        return new LinkData(
            _masterIdColumn.GetValue(ref row), 
            _slaveIdColumn.GetValue(ref row), 
            _readVersion ? _versionColumn.GetValue(ref row) : 0
        );
    }

    /// <summary>
    /// Pairs the master id with the versioned key of the slave object. This is all that
    /// GetLinkKeysMapByMaster needs from a row.
    /// </summary>
    private sealed class LinkData
    {
        public readonly int MasterObjectId;

        public readonly VersionKey LinkObjectKey;

        public LinkData(int masterObjectId, int objectId, int version)
        {
            MasterObjectId = masterObjectId;
            LinkObjectKey = new VersionKey(objectId, version);
        }
    }

    /// <summary>
    /// Получить ключи объектов по которым построенны связи
    /// </summary>
    /// <returns>Ключи связанных объектов</returns>
    public List<VersionKey> GetLinkedObjectKeys()
    {
        // Distinct slave ids with 0 removed, so id 0 never reaches the result.
        ICollection<int> ids = _slaveIdColumn.GetNonRepeatingValues(_linksTable.RowCount);
        ids.Remove(0);

        var result = new List<VersionKey>(ids.Count);

        if (_readVersion)
        {
            // Rows are scanned in table order, and the first row seen for an id decides its
            // version. The id is then removed, so later rows with another version are ignored. For
            // example, rows (7, v1), (7, v2), (9, v1) give keys (7, 1) and (9, 1). The loop stops
            // as soon as every id has been found.
            for (int i = 0; i < _linksTable.RowCount; i++)
            {
                int id = _slaveIdColumn.GetValue(ref i);
                if (ids.Contains(id))
                {
                    result.Add(new VersionKey(id, _versionColumn.GetValue(ref i)));
                    ids.Remove(id);
                    if (ids.Count == 0)
                    {
                        break;
                    }
                }
            }
        }
        else
        {
            // Without a version column, keys are built from the ids alone.
            result.AddRange(ids.Select(id => new VersionKey(id)));
        }

        return result;
    }

    /// <summary>
    /// Keeps, in row order, the rows whose slave id belongs to one of the given objects; the master
    /// side is not checked. The row count is only an upper bound for the capacity.
    /// </summary>
    public List<Link> ConvertLinks<T>(List<T> objects)
        where T : DesktopObject
    {
        var ids = new HashSet<int>(objects.Select(obj => obj.Id));
        int rowCount = _linksTable.RowCount;
        var result = new List<Link>(rowCount);

        for (int i = 0; i < rowCount; i++)
        {
            Link link = Read(i);
            if (ids.Contains(link.SlaveObjectId))
            {
                result.Add(link);
            }
        }

        return result;
    }

    /// <summary>
    /// Groups every row under its master id, with each list in row order. Master id 0 is grouped
    /// like any other id.
    /// </summary>
    public Dictionary<int, List<Link>> ConvertLinksToMapByMaster()
    {
        int rowCount = RowCount;
        var result = new Dictionary<int, List<Link>>(rowCount);

        for (int i = 0; i < rowCount; i++)
        {
            Link link = Read(i);
            if (!result.TryGetValue(link.MasterObjectId, out List<Link> links))
            {
                result.Add(link.MasterObjectId, links = new List<Link>());
            }

            links.Add(link);
        }

        return result;
    }

    /// <summary>
    /// Same grouping as ConvertLinksToMapByMaster, but it keeps only versioned slave keys. Repeated
    /// keys stay in the lists until Distinct is run.
    /// </summary>
    public Dictionary<int, List<VersionKey>> GetLinkKeysMapByMaster()
    {
        int rowCount = RowCount;
        var result = new Dictionary<int, List<VersionKey>>(rowCount);

        for (int i = 0; i < rowCount; i++)
        {
            LinkData link = ReadLink(i);
            if (!result.TryGetValue(link.MasterObjectId, out List<VersionKey> links))
            {
                result.Add(link.MasterObjectId, links = new List<VersionKey>());
            }

            links.Add(link.LinkObjectKey);
        }

        return result;
    }

    public static void Distinct(Dictionary<int, List<VersionKey>> map)
    {
        // Делаем дедупликацию ключей. Используем временный список, чтобы не
        // менять исходный словарь во время итерации по нему.
        var deduplicated = new List<(int, List<VersionKey>)>();

        foreach (KeyValuePair<int, List<VersionKey>> pair in map)
        {
            // Lists of zero or one key cannot hold duplicates and are skipped.
            if (pair.Value.Count > 1)
            {
                var keysDistinct = new HashSet<VersionKey>(pair.Value);
                // A list is replaced only if the set is smaller. For example, [A, B, A] gives a
                // set of 2 against a count of 3. The replacement follows HashSet enumeration
                // order, not the original order, and it relies on VersionKey equality.
                if (pair.Value.Count != keysDistinct.Count)
                {
                    deduplicated.Add((pair.Key, new List<VersionKey>(keysDistinct)));
                }
            }
        }

        foreach ((int id, List<VersionKey> keys) in deduplicated)
        {
            map[id] = keys;
        }
    }

    /// <summary>
    /// The capacity comes from the caller rather than the row count. Otherwise it mirrors the
    /// grouping by master, keyed by slave id.
    /// </summary>
    public Dictionary<int, List<Link>> ConvertLinksToMapBySlave(int capacity)
    {
        int rowCount = RowCount;
        var result = new Dictionary<int, List<Link>>(capacity);

        for (int i = 0; i < rowCount; i++)
        {
            Link link = Read(i);
            if (!result.TryGetValue(link.SlaveObjectId, out List<Link> links))
            {
                result.Add(link.SlaveObjectId, links = new List<Link>());
            }

            links.Add(link);
        }

        return result;
    }

    /// <summary>
    /// Unlike GetLinkedObjectKeys, id 0 is not removed here.
    /// </summary>
    public ICollection<int> GetSlaveIds()
    {
        return _slaveIdColumn.GetNonRepeatingValues(RowCount);
    }
}
