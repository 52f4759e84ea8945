/*
 * A collection result of mail messages that also carries a request GUID and total and unread
 * message counts.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Mail
{
    [DataContract]
    public class MessageCollectionResult : CollectionRequestResult<MailMessage>
    {
        [DataMember(Order = 200, EmitDefaultValue = false)]
        public virtual Guid RequestGuid { get; set; }

        [DataMember(Order = 201, EmitDefaultValue = false)]
        public virtual Int32 MessageCount { get; set; }

        [DataMember(Order = 202, EmitDefaultValue = false)]
        public virtual Int32 UnreadMessageCount { get; set; }
    }
}
