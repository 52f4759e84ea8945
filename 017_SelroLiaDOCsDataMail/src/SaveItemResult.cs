/*
 * Result contracts for saving a mail item. SaveItemResult copies the item's key and user item id
 * and lists the attachments it treats as newly added, each captured by AttachmentKey as a primary
 * key plus a Guid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Mail
{
    [DataContract]
    [KnownType(typeof(MessageSaveResult))]
    [KnownType(typeof(TaskSaveResult))]
    public class SaveItemResult
    {
        public SaveItemResult(MailItem item)
        {
            // item must not be null, or this line throws NullReferenceException.
            this.Key = item.Key;
            if (item.Attachments != null)
            { 
                // An attachment counts as added when its Key.Id is 0 or less; ids 12, 0 and -1
                // yield two entries. With no Attachments list, AddedAttachments stays null and is
                // not emitted.
                this.AddedAttachments = item.Attachments.Where(a => a.Key.Id <= 0).Select(a => new AttachmentKey(a)).ToList();
            }
            this.UserItemId = item.UserItemId;
        }

        [DataMember(Order=1, EmitDefaultValue = false)]
        public virtual GuidKey Key { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual List<AttachmentKey> AddedAttachments { get; set; }

        [DataMember(Order = 3, EmitDefaultValue = false)]
        public virtual int UserItemId { get; set; }
    }

    [DataContract]
    public class AttachmentKey
    {
        /// <summary>
        /// A null source throws NullReferenceException; otherwise its Key and Guid are copied over.
        /// </summary>
        public AttachmentKey(Attachment source)
        {
            this.Key = source.Key;
            this.Guid = source.Guid;
        }

        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual PrimaryKey Key { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual Guid Guid { get; set; }
    }
}
