/*
 * Holds, in memory, the storage of each version of one object, along with the changes not yet
 * saved. It is built from ordered records, and the last record becomes LatestVersion. SetStorage
 * records a change event only when the storage really differs.
 * StorageHistoryRepository.SaveChanges sends those events and then calls ClearChanges. Lookups are
 * keyed by ObjectVersion instances, which have no equality override, so callers must pass
 * instances taken from Versions or LatestVersion.
 */
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.Model.References.Files.Storages
{
    internal class ObjectStorageHistory
    {
        private readonly Dictionary<ObjectVersion, StorageId> _historyRecords;
        private readonly List<ObjectVerionStorageChangedEvent> _uncommitedChanges =
            new List<ObjectVerionStorageChangedEvent>();

        internal ObjectStorageHistory(
            ObjectId id,
            ICollection<(ObjectVersion version, StorageId storageId)> historyRecords)
        {
            ObjectId = id;

            // For duplicate version instances, the later record overwrites the earlier one here,
            // while Versions still lists both.
            _historyRecords = new Dictionary<ObjectVersion, StorageId>(historyRecords.Count);
            foreach (var historyRecord in historyRecords)
            {
                _historyRecords[historyRecord.version] = historyRecord.storageId;
            }

            Versions = historyRecords.Select(t => t.version).ToArray();

            // Last throws on an empty collection, so a history with no records cannot be built.
            LatestVersion = historyRecords.Last().version;
        }

        internal ObjectId ObjectId { get; }

        internal ObjectVersion LatestVersion { get; }

        internal void SetStorage(
            ObjectVersion objectVersion,
            StorageId storageId)
        {
            // The indexer throws KeyNotFoundException for a version instance not taken from this
            // history.
            var currentStorageId = _historyRecords[objectVersion];
            // Setting the current storage again leaves no event, so SaveChanges sends nothing for
            // it.
            if (currentStorageId != storageId)
            {
                _historyRecords[objectVersion] = storageId;
                _uncommitedChanges.Add(
                    new ObjectVerionStorageChangedEvent(
                        objectVersion.Version,
                        storageId.Value));
            }
        }

        internal StorageId GetStorage(ObjectVersion version)
        {
            return _historyRecords[version];
        }

        internal IReadOnlyCollection<ObjectVersion> Versions { get; }

        internal IReadOnlyCollection<ObjectVerionStorageChangedEvent> UncommitedChanges => _uncommitedChanges;

        /// <summary>
        /// Called after the events are persisted so they are not sent twice.
        /// </summary>
        internal void ClearChanges()
        {
            _uncommitedChanges.Clear();
        }

        internal class ObjectVerionStorageChangedEvent
        {
            public ObjectVerionStorageChangedEvent(int objectVersion, int storageId)
            {
                ObjectVersion = objectVersion;
                StorageId = storageId;
            }

            public int ObjectVersion { get; }

            public int StorageId { get; }
        }
    }
}
