/*
 * Data-contract enum with one real event kind, CleanLogHistory at 0, and FakeType at -1.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Logging.CleanLogHistory
{
    [DataContract]
    public enum CleanLogHistoryEventType
    {
        [EnumMember]
        FakeType = -1,
        [EnumMember]
        CleanLogHistory = 0
    }
}
