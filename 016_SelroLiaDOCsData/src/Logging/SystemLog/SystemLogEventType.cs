/*
 * Data-contract enum with Undefined at 0 and one event, SetStageAccess at 1.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Logging.SystemLog
{
    [DataContract]
    public enum SystemLogEventType
    {
        [EnumMember]
        Undefined = 0,
        [EnumMember]
        SetStageAccess = 1
    }
}
