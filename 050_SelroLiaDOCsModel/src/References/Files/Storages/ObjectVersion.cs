/*
 * Names one version of a stored object by object id, object name and number; without an equality
 * override, two equal-valued instances are distinct keys.
 */
namespace SelroLia.DOCs.Model.References.Files.Storages
{
    internal class ObjectVersion
    {
        public ObjectVersion(ObjectId objectId, string objectName, int version)
        {
            ObjectId = objectId;
            ObjectName = objectName;
            Version = version;
        }

        public ObjectId ObjectId { get; }

        public string ObjectName { get; }

        public int Version { get; }
    }
}
