/*
 * Entry point for moving a file reference object onto a file server storage. It checks the
 * arguments, then builds the body storage service and the history repository from the
 * destination's reference and its connection. It then hands the object, as a StoredObject, to
 * MoveToFileStorageService, using the destination's Id as the target storage id. The overload
 * without a token never cancels.
 */
using System;
using System.Threading;
using SelroLia.DOCs.Model.References.FileServers;

namespace SelroLia.DOCs.Model.References.Files.Storages
{
    internal static class MoveToFileStorageHelper
    {
        internal static void Move(
            FileReferenceObject @object,
            FileServerObject destination,
            bool skipCheckedOutVersion,
            CancellationToken cancellationToken)
        {
            if (@object is null)
            {
                throw new ArgumentNullException(nameof(@object));
            }

            if (destination is null)
            {
                throw new ArgumentNullException(nameof(destination));
            }

            // The destination's reference serves all storage lookups, including the source storage
            // of each version.
            var fileBodyStorageService = new FileBodyStorageService(destination.Reference);

            var storageService = new MoveToFileStorageService(
                    new StorageHistoryRepository(destination.Reference.Connection),
                    fileBodyStorageService,
                    skipCheckedOutVersion);
            // A cancellation requested before the move starts returns with nothing changed; the
            // service checks again between versions.
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            // The checkout state is captured here, so the service's checkout check sees it as of
            // this call.
            storageService.Move(
                @object.ToStoredObject(), 
                new StorageId(destination.Id),
                cancellationToken);
        }

        internal static void Move(
            FileReferenceObject @object,
            FileServerObject destination,
            bool skipCheckedOutVersion)
        {
            // CancellationToken.None means every version is processed.
            Move(@object, destination, skipCheckedOutVersion, CancellationToken.None);
        }
    }
}
