/*
 * Data contract enum for ascending or descending order, serialized by member name.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.SyncData.Model.Service
{
    [DataContract]
    public enum SortOrder
    {
        [EnumMember]
        Ascending,
        [EnumMember]
        Descending
    }
}
