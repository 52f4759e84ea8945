/*
 * Typed integer identifier of a storage, taken from a file server object's Id, built on EntityId.
 */
namespace SelroLia.DOCs.Model.References.Files.Storages
{
    internal class StorageId : EntityId<int>
    {
        public StorageId(int value)
            : base(value)
        {

        }
    }
}
