/*
 * Data-contract enum with Undefined at 0 and one event, Run at 1.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Logging.MacroRunLog
{
    [DataContract]
    public enum MacroRunLogEventType
    {
        [EnumMember]
        Undefined = 0,
        [EnumMember]
        Run = 1,
    }
}
