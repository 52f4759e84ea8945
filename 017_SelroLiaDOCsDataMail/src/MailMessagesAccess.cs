/*
 * Data-contract enum of access levels to mail messages, from read-only up to full, or forbidden.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Mail
{
    [DataContract]
    public enum MailMessagesAccess
    {
        [EnumMember]
        Read = 0,

        [EnumMember]
        ReadReply = 1,

        [EnumMember]
        All = 2,

        [EnumMember]
        Forbidden = 3
    }
}
