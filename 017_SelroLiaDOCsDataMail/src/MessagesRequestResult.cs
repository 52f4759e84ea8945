/*
 * A request result that reports a part count plus total and unread message counts; zero values are
 * left out of the serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Mail
{
    [DataContract]
    public class MessagesRequestResult : RequestResult
    {
        [DataMember(Order = 100, EmitDefaultValue = false)]
        public virtual Int32 PartCount { get; set; }

        [DataMember(Order = 101, EmitDefaultValue = false)]
        public virtual Int32 MessageCount { get; set; }

        [DataMember(Order = 102, EmitDefaultValue = false)]
        public virtual Int32 UnreadMessageCount { get; set; }
    }
}
