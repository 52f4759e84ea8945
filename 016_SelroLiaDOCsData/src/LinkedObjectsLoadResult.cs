/*
 * Data contract that returns a part count with a DynamicDataTable; a zero count or a null table is
 * omitted when serialized.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
    [DataContract]
    public class LinkedObjectsLoadResult
    {
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual int PartCount { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual DynamicDataTable Data { get; set; }
    }
}
