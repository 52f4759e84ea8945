/*
 * Reads rows of a links table, each tying a master object to a slave object in some reference, and
 * reshapes them into lookups for loaders. The constructor freezes the reference-id column beside
 * the master, slave, context and version columns the base mapping supplies. Two private readers
 * turn one row into either a full link with its context or a small record carrying the slave's
 * version key. Each public method makes one pass over all rows, grouping or filtering them by
 * reference, master or slave ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.References;
using static SelroLia.DOCs.Model.References.Links.RelationTree;
using static SelroLia.DOCs.Model.References.Links.RelationTree;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
    sealed class AnyLinkMapping : LinkMapping
    {
        /// <summary>
        /// Per-row reference id, the grouping or filter key in every method below.
        /// </summary>
        private readonly FrozenDynamicDataColumn<int> _referenceColumn;

        public AnyLinkMapping(DynamicDataTable linksTable)
            : base(linksTable)
        {
            _referenceColumn = linksTable.Find<int>(SystemDataSetTables.LinkDataReferenceField).ToFrozen();
        }

        private ReferenceLink ReadAnyReference(int row)
        {
            return new ReferenceLink(_masterIdColumn.GetValue(ref row),
                                     _referenceColumn.GetValue(ref row),
                                     _slaveIdColumn.GetValue(ref row),
                                     _contextColumn.GetValue(ref row));
        }

        /// <summary>
        /// Carries the slave's version instead of the link context; the version is 0 whenever the
        /// base mapping is not reading versions.
        /// </summary>
        private ReferenceLinkData ReadAnyReferenceLink(int row)
        {
            return new ReferenceLinkData(_masterIdColumn.GetValue(ref row),
                                         _referenceColumn.GetValue(ref row),
                                         _slaveIdColumn.GetValue(ref row),
                                         _readVersion ? _versionColumn.GetValue(ref row) : 0);
        }

        /// <summary>
        /// Ключи объектов любых объектных ссылок, сгруппированные по id справочника
        /// </summary>
        public Dictionary<int, List<VersionKey>> GetAnyReferenceLinkedObjectKeys()
        {
            var result = new Dictionary<int, List<VersionKey>>();
            // Rows are not deduplicated: two rows with the same reference and slave id put two
            // equal keys into that reference's list.
            for (var row = 0; row < _linksTable.RowCount; ++row)
            {
                var referenceId = _referenceColumn.GetValue(ref row);
                if (!result.TryGetValue(referenceId, out var objectIds))
                    result.Add(referenceId, objectIds = new List<VersionKey>());

                var objectId = _slaveIdColumn.GetValue(ref row);
                var version = _readVersion ? _versionColumn.GetValue(ref row) : 0;
                objectIds.Add(new VersionKey(objectId, version));
            }

            return result;
        }

        /// <summary>
        /// Конвертирует ссылки на объекты из переданного списка в список ссылок
        /// </summary>
        public List<Link> ConvertAnyReferenceLinks(List<ReferenceObject> objects)
        {
            var count = _linksTable.RowCount;
            // Capacity is the full row count, an upper bound since rows whose slave is not in the
            // list are skipped.
            var result = new List<Link>(count);

            // Builds reference id to a set of object ids so each row costs two hash lookups;
            // repeated objects in the input collapse into one set entry. Example: objects 10 and
            // 11 of reference 5 give {5: {10, 11}}, so a row pointing at object 11 of reference 5
            // is kept and one pointing at object 11 of reference 6 is dropped.
            var objectsById = objects.GroupBy(obj => obj.Reference.Id)
                                     .ToDictionary(g => g.Key, g => new HashSet<int>(g.Select(obj => obj._baseObject.Id)));
            for (var row = 0; row < count; ++row)
            {
                var link = ReadAnyReference(row);
                if (objectsById.TryGetValue(link.SlaveReferenceId, out var ids) &&
                    ids.Contains(link.SlaveObjectId))
                {
                    result.Add(link);
                }
            }

            return result;
        }

        public Dictionary<int, Dictionary<int, List<VersionKey>>> GetAnyReferenceLinkKeysMapByMaster()
        {
            var count = RowCount;
            // Outer keys are master ids and inner keys reference ids, each list holding slave
            // keys; the row count as capacity is never below the number of distinct masters.
            var result = new Dictionary<int, Dictionary<int, List<VersionKey>>>(count);
            for (var row = 0; row < count; ++row)
            {
                var link = ReadAnyReferenceLink(row);

                if (!result.TryGetValue(link.MasterObjectId, out var slaveKeys))
                    result.Add(link.MasterObjectId, slaveKeys = new Dictionary<int, List<VersionKey>>());

                if (!slaveKeys.TryGetValue(link.ReferenceId, out var objectsKeys))
                    slaveKeys.Add(link.ReferenceId, objectsKeys = new List<VersionKey>());

                objectsKeys.Add(link.LinkObjectKey);
            }

            return result;
        }

        /// <summary>
        /// Словарь ссылок по id справочника подчиненного объекта и id подчиненного объекта
        /// </summary>
        public Dictionary<int, Dictionary<int, List<Link>>> ConvertAnyReferenceLinksToMapBySlave(int capacity)
        {
            var count = RowCount;
            // The caller's capacity only presizes the outer dictionary of slave reference ids;
            // every row is still read.
            var result = new Dictionary<int, Dictionary<int, List<Link>>>(capacity);
            for (var row = 0; row < count; ++row)
            {
                var link = ReadAnyReference(row);

                if (!result.TryGetValue(link.SlaveReferenceId, out var slaveKeys))
                    result.Add(link.SlaveReferenceId, slaveKeys = new Dictionary<int, List<Link>>());

                if (!slaveKeys.TryGetValue(link.SlaveObjectId, out var objectsKeys))
                    slaveKeys.Add(link.SlaveObjectId, objectsKeys = new List<Link>());

                objectsKeys.Add(link);
            }

            return result;
        }

        /// <summary>
        /// Row snapshot used only by GetAnyReferenceLinkKeysMapByMaster, packing the slave id and
        /// version into one VersionKey.
        /// </summary>
        private sealed class ReferenceLinkData
        {
            public readonly int MasterObjectId;
            public readonly int ReferenceId;
            public readonly VersionKey LinkObjectKey;

            public ReferenceLinkData(int masterObjectId, int referenceId, int objectId, int version)
            {
                MasterObjectId = masterObjectId;
                ReferenceId = referenceId;
                LinkObjectKey = new VersionKey(objectId, version);
            }
        }
    }
}
