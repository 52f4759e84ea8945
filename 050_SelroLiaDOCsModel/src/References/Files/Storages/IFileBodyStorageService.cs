/*
 * Copies the file body of an object version from one storage to another, or deletes it from one
 * storage.
 */
namespace SelroLia.DOCs.Model.References.Files.Storages
{
    internal interface IFileBodyStorageService
    {
        void Copy(ObjectVersion objectVersion, StorageId sourceStorageId, StorageId destinationStorageId);
        void Delete(ObjectVersion version, StorageId storageId);
    }
}
