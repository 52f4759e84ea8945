/*
 * Data-contract enum of task priority, centered on Normal at zero so Low is negative.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Mail
{
    [DataContract]
    public enum TaskPriorityType
    {
        [EnumMember]
        Low = -1,

        [EnumMember]
        Normal = 0,

        [EnumMember]
        Hight = 1
    }
}
