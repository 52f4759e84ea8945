/*
 * Data-contract enum of stage events, exchanged by member name. Values 1 to 3 cover single stages,
 * 4 to 6 cover stage schemes, and 7 to 8 cover adding or removing a stage in a scheme.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Logging.StagesLog
{
    [DataContract]
    public enum StagesLogEventType
    {
        [EnumMember]
        FakeType = -1,
        [EnumMember]
        Undefined = 0,
        [EnumMember]
        StageCreate = 1,
        [EnumMember]
        StageUpdate = 2,
        [EnumMember]
        StageDelete = 3,
        [EnumMember]
        StageSchemeCreate = 4,
        [EnumMember]
        StageSchemeUpdate = 5,
        [EnumMember]
        StageSchemeDelete = 6,
        [EnumMember]
        AddStageToStageScheme = 7,
        [EnumMember]
        RemoveStageFromStageScheme = 8
    }
}
