/*
 * A request result whose value is a MessageSaveResult.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Mail
{
    [DataContract]
    public class MessageSaveRequestResult : RequestResult<MessageSaveResult>
    {
    }
}
