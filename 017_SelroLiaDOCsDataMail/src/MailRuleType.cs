/*
 * Serializable enum telling whether a mail rule redirects or sorts messages.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Mail
{
    [DataContract]
    public enum MailRuleType
    {
        [EnumMember]
        Redirect = 0,

        [EnumMember]
        Sort = 1
    }
}
