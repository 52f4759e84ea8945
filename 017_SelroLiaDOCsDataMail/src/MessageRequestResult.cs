/*
 * A request result whose value is a single MailMessage.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Mail
{
    [DataContract]
    public class MessageRequestResult : RequestResult<MailMessage>
    {
    }
}
