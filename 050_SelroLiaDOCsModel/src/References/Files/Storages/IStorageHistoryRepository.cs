/*
 * Loads the storage history of an object by id and saves its changes back.
 */
namespace SelroLia.DOCs.Model.References.Files.Storages
{
    internal interface IStorageHistoryRepository
    {
        ObjectStorageHistory GetById(ObjectId id);
        void SaveChanges(ObjectStorageHistory history);
    }
}
