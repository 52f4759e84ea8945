/*
 * Data-contract enum of structure events, exchanged by member name, with explicit values from -1
 * (FakeType) to 17 (DeleteGroup) and no gaps.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Logging.StructureLog
{
    [DataContract]
    public enum StructureLogEventType
    {
        [EnumMember]
        FakeType = -1,
        [EnumMember]
        Undefined = 0,
        [EnumMember]
        Create = 1, 
        [EnumMember]
        Update = 2, 
        [EnumMember]
        Delete = 3, 
        [EnumMember]
        Enable = 4, 
        [EnumMember]
        Disable = 5, 
        /// <summary>
        /// Parameter events take 6 to 8 and class events take 9 to 11, each in create, update,
        /// delete order.
        /// </summary>
        [EnumMember]
        CreateParameter = 6, 
        [EnumMember]
        UpdateParameter = 7, 
        [EnumMember]
        DeleteParameter = 8, 
        [EnumMember]
        CreateClass = 9, 
        [EnumMember]
        UpdateClass = 10, 
        [EnumMember]
        DeleteClass = 11, 
        [EnumMember]
        SetAccess = 12, 
        [EnumMember]
        ClearAccess = 13,
        [EnumMember]
        CreateLink = 14,
        [EnumMember]
        DeleteLink = 15,
        [EnumMember]
        CreateGroup = 16,
        [EnumMember]
        DeleteGroup = 17
    }
}
