/*
 * Marks whether a reminder targets a mail item or a reference object.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Mail
{
    [DataContract]
    public enum ReminderItemType
    {
        [EnumMember]
        MailItem = 0,

        [EnumMember]
        ReferenceObject = 1
    }
}
