/*
 * Loads and saves ObjectStorageHistory through the server connection. GetById fetches the server's
 * storage records for an object and maps each one to an ObjectVersion and StorageId. Server order
 * is kept, so the server's last record becomes the latest version. SaveChanges sends one update
 * per uncommitted event and then clears them.
 */
using System;
using System.Linq;
using SelroLia.DOCs.RPC.Client;

namespace SelroLia.DOCs.Model.References.Files.Storages
{
    internal class StorageHistoryRepository : IStorageHistoryRepository
    {
        private readonly ServerConnection _serverConnection;

        public StorageHistoryRepository(ServerConnection serverConnection)
        {
            _serverConnection = serverConnection ?? throw new ArgumentNullException(nameof(serverConnection));
        }

        public ObjectStorageHistory GetById(ObjectId id)
        {
            var fileReferenceObjectStorageHistory =
                _serverConnection.Server.GetFileReferenceObjectStorageHistory(
                    id.Value,
                    null);

            // Each ObjectVersion instance is created once here, and the history relies on those
            // same instances for its dictionary keys.
            var historyRecords = fileReferenceObjectStorageHistory
                .Select(
                    t =>
                    (new ObjectVersion(id, t.ObjectName, t.Version),
                    new StorageId(t.StorageId)))
                .ToArray();

            return new ObjectStorageHistory(id, historyRecords);
        }

        public void SaveChanges(ObjectStorageHistory history)
        {
            // If one update throws, ClearChanges is never reached, so all events remain, including
            // those already sent.
            foreach (var uncommitedChange in history.UncommitedChanges)
            {
                _serverConnection.Server.UpdateFileReferenceObjectVersionStorage(
                    history.ObjectId.Value,
                    uncommitedChange.ObjectVersion,
                    uncommitedChange.StorageId,
                    null);
            }

            history.ClearChanges();
        }
    }
}
