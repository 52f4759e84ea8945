/*
 * Data contract enum of two scalar select modes, serialized by member name.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.SyncData.Model.Service
{
    [DataContract]
    public enum SelectScalarMode
    {
        [EnumMember]
        Count,
        [EnumMember]
        MaxRowNumber
    }
}
