using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Mail
{
    /// <summary>
    /// Data-contract enum of the states a task moves through, from new and in progress to a
    /// finished, rejected, canceled or suspended state.
    /// </summary>
    [DataContract]
    public enum TaskStatus
    {
        [EnumMember]
        New = 0,

        [EnumMember]
        InProgress = 1,

        [EnumMember]
        Completed = 2,

        [EnumMember]
        Rejected = 3,

        [EnumMember]
        Canceled = 4,

        [EnumMember]
        Suspended = 5
    }
}
