using System.Runtime.Serialization;

namespace SelroLia.DOCs.Common
{
    /// <summary>
    /// Values 0 to 4 match AccessCommandType. No member holds 6, so numbering jumps from 5 to 7.
    /// </summary>
    [DataContract]
    public enum AccessTypeID
    {
        [EnumMember] All = 0,
        [EnumMember] Reference = 1,
        [EnumMember] Object = 2,
        [EnumMember] System = 3,
        [EnumMember] Link = 4,
        [EnumMember] LinkedObjects = 5,
        [EnumMember] Owner = 7,
        [EnumMember] Stage = 8,
        [EnumMember] LinkedStage = 9,
        // Request kinds and rights kinds of the rights loader and of the default and imported rights.
        [EnumMember] AllChildren = 10,
        [EnumMember] Deny = 11,
        [EnumMember] Allow = 12,
        [EnumMember] TimeCards = 13,
        [EnumMember] DocumentsApi = 14
    }
}
