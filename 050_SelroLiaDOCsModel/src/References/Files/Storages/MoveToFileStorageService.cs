/*
 * Moves all versions of a stored object to a destination storage and updates its storage history.
 * The object must be checked out by the current user. Every version except the latest is treated
 * as checked in: its body is copied, the history saved, then the source body deleted. The latest
 * version is treated as the checked-out one. Only its history record is moved, and it is skipped
 * entirely when _skipCheckedOutVersion is set. Cancellation is checked before each version, and
 * versions already moved stay moved.
 */
using System;
using System.Linq;
using System.Threading;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Files.Storages
{
    internal class MoveToFileStorageService
    {
        private readonly IStorageHistoryRepository _storageHistoryRepository;
        private readonly IFileBodyStorageService _fileBodyStorageService;
        /// <summary>
        /// When true, the latest version keeps its current storage record.
        /// </summary>
        private readonly bool _skipCheckedOutVersion;

        internal MoveToFileStorageService(
            IStorageHistoryRepository storageHistoryRepository,
            IFileBodyStorageService fileBodyStorageService,
            bool skipCheckedOutVersion)
        {
            _storageHistoryRepository =
                storageHistoryRepository ?? throw new ArgumentNullException(nameof(storageHistoryRepository));
            _fileBodyStorageService =
                fileBodyStorageService ?? throw new ArgumentNullException(nameof(fileBodyStorageService));
            _skipCheckedOutVersion = skipCheckedOutVersion;
        }

        internal void Move(
            StoredObject @object,
            StorageId destinationStorage,
            CancellationToken cancellationToken)
        {
            // The checkout is required even when only checked-in versions will be moved.
            if (!@object.IsCheckedOutByCurrentUser)
            {
                throw new InvalidOperationException(
                    string.Format(
                        Texts.ReferenceObjectIsNotCheckedOutByCurrentUser,
                        @object));
            }

            var storageHistory = _storageHistoryRepository.GetById(@object.Id);

            // The latest version is the last history record in the order the repository returned.
            var checkedOutVersion = storageHistory.LatestVersion;

            // ObjectVersion defines no equality of its own, so this compares references; it holds
            // because Versions and LatestVersion come from the same instances in one history.
            foreach (var version in storageHistory.Versions.Where(t => t != checkedOutVersion))
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                // Each context wraps the same history instance, so changes saved for one version
                // do not reset the others.
                MoveCheckedInVersion(
                    version,
                    destinationStorage,
                    new MovingContext(@object, storageHistory));
            }

            if (!_skipCheckedOutVersion)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                MoveCheckedOutVersion(
                    checkedOutVersion,
                    destinationStorage,
                    new MovingContext(@object, storageHistory));
            }
        }

        /// <summary>
        /// The order is copy, save history, then delete. A failed copy leaves history untouched. A
        /// failed delete after saving leaves history pointing at the destination while the source
        /// body remains.
        /// </summary>
        private void MoveCheckedInVersion(
            ObjectVersion objectVersion,
            StorageId destinationStorage,
            MovingContext context)
        {
            var storageHistory = context.StorageHistory;
            var hasFileBody = context.Object.HasFileBody;

            var sourceStorage = storageHistory.GetStorage(objectVersion);
            // A version already on the destination costs neither a copy nor a history write.
            if (sourceStorage == destinationStorage)
            {
                return;
            }

            // Objects that are not FileObject instances have no body, so only their history record
            // changes.
            if (hasFileBody)
            {
                _fileBodyStorageService.Copy(objectVersion, sourceStorage, destinationStorage);
            }

            storageHistory.SetStorage(objectVersion, destinationStorage);
            _storageHistoryRepository.SaveChanges(storageHistory);

            if (hasFileBody)
            {
                _fileBodyStorageService.Delete(objectVersion, sourceStorage);
            }
        }

        /// <summary>
        /// Only the storage record of the checked-out version changes; no body is copied or
        /// deleted.
        /// </summary>
        private void MoveCheckedOutVersion(
            ObjectVersion checkedOutVersion,
            StorageId destinationStorage,
            MovingContext context)
        {
            var storageHistory = context.StorageHistory;
            if (storageHistory.GetStorage(checkedOutVersion) == destinationStorage)
            {
                return;
            }

            storageHistory.SetStorage(checkedOutVersion, destinationStorage);
            _storageHistoryRepository.SaveChanges(storageHistory);
        }

        /// <summary>
        /// Bundles the object and its loaded history for the per-version move methods.
        /// </summary>
        private class MovingContext
        {
            public MovingContext(StoredObject @object, ObjectStorageHistory storageHistory)
            {
                Object = @object;
                StorageHistory = storageHistory;
            }

            public StoredObject Object { get; }

            public ObjectStorageHistory StorageHistory { get; }
        }
    }
}
