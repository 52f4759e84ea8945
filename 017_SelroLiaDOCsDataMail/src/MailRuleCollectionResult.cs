/*
 * Wraps a list of MailRule objects as a serializable request result with an Error member.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Mail
{
    [DataContract]
    public class MailRuleCollectionResult : CollectionRequestResult<MailRule>
    {
    }
}
