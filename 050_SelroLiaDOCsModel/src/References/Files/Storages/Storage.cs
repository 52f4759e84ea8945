/*
 * Immutable description of a storage: its id, the address of its server and its name.
 */
namespace SelroLia.DOCs.Model.References.Files.Storages
{
    internal class Storage
    {
        public Storage(StorageId id, string serverAddress, string name)
        {
            Id = id;
            ServerAddress = serverAddress;
            Name = name;
        }

        public StorageId Id { get; }

        public string ServerAddress { get; }

        public string Name { get; }
    }
}
