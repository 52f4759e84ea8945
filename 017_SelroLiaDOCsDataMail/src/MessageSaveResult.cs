/*
 * A save result built from a message, which also copies that message's folder id at construction;
 * the message must not be null.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Mail
{
    [DataContract]
    public class MessageSaveResult : SaveItemResult
    {
        public MessageSaveResult(MailMessage message) : base(message)
        {
            FolderId = message.FolderId;
        }

        [DataMember(Order = 100, EmitDefaultValue = false)]
        public virtual Int32 FolderId
        {
            get;
            set;
        }
    }
}
