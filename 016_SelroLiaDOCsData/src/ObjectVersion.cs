/*
 * Data-contract pair of an object id and a version number, where the version defaults to 0 in the
 * constructor and zero values are left out of serialized output.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
    [DataContract]
    public class ObjectVersion
    {
        public ObjectVersion()
        {
        }

        public ObjectVersion(int objectId, int version = 0)
        {
            ObjectId = objectId;
            Version = version;
        }

        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual int ObjectId { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual int Version { get; set; }
    }
}
