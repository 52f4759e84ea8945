/*
 * A Boolean request result that also carries total and unread message counts.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Mail
{
    [DataContract]
    public class MessageCountRequestResult : RequestResult<Boolean>
    {
        [DataMember(Order = 200, EmitDefaultValue = false)]
        public virtual Int32 MessageCount { get; set; }

        [DataMember(Order = 201, EmitDefaultValue = false)]
        public virtual Int32 UnreadMessageCount { get; set; }
    }
}
