/*
 * Data-contract enum of access levels to mail tasks, from read-only up to full, or forbidden.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Mail
{
    [DataContract]
    public enum MailTasksAccess
    {
        [EnumMember]
        Read = 0,

        [EnumMember]
        ReadExecute = 1,

        [EnumMember]
        All = 2,

        [EnumMember]
        Forbidden = 3
    }
}
