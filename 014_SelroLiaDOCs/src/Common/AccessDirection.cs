/*
 * Three data-contract access directions, each tied to a resource description key; Default is zero,
 * so an unset value reads as Default.
 */
using System.Runtime.Serialization;
using SelroLia.DOCs.Common.Resources;

namespace SelroLia.DOCs.Common
{
    [DataContract]
    [ResourceDescription("AccessDirection")]
    public enum AccessDirection
    {
        [EnumMember] [ResourceDescription("AccessDirection_Default")]
        Default = 0,
        [EnumMember] [ResourceDescription("AccessDirection_Children")]
        Children = 1,
        [EnumMember] [ResourceDescription("AccessDirection_Entity")]
        Entity = 2
    }
}
