/*
 * Data-contract enum where Download, at 0, is the one real kind and FakeType is -1.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Logging.DownloadsLog
{
    [DataContract]
    public enum DownloadsLogEventType
    {
        [EnumMember]
        FakeType = -1,
        [EnumMember]
        Download = 0
    }
}
