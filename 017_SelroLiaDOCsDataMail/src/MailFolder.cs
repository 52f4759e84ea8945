/*
 * Describes one mail folder as a data contract: its identity, owning account, parent, item type,
 * display text, icon bytes, task filtering options and message counters. Members are written in
 * their fixed Order values and are omitted when they hold defaults, so a folder with zero unread
 * messages sends no UnreadMessageCount element at all.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Mail
{
    [DataContract]
    public class MailFolder
    {
        public MailFolder()
        {
        }

        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual GuidKey Key { get; set; }
        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual int AccountId { get; set; }
        [DataMember(Order = 3, EmitDefaultValue = false)]
        public virtual int ParentId { get; set; }
        [DataMember(Order = 4, EmitDefaultValue = false)]
        public virtual MailItemType Type { get; set; }
        [DataMember(Order = 5, EmitDefaultValue = false)]
        public virtual string Name { get; set; }
        [DataMember(Order = 6, EmitDefaultValue = false)]
        public virtual string Comment { get; set; }
        [DataMember(Order = 7, EmitDefaultValue = false)]
        public virtual Byte[] Icon { get; set; }
        [DataMember(Order = 8, EmitDefaultValue = false)]
        public virtual string TaskFilter { get; set; }
        [DataMember(Order = 9, EmitDefaultValue = false)]
        public virtual bool IsPrivate { get; set; }
        [DataMember(Order = 10, EmitDefaultValue = false)]
        public virtual bool LoadSharedTasks { get; set; }
        [DataMember(Order = 11, EmitDefaultValue = false)]
        public virtual int MessageCount { get; set; }
        [DataMember(Order = 12, EmitDefaultValue = false)]
        public virtual int UnreadMessageCount { get; set; }

        /// <summary>
        /// Makes a folder display by its name wherever ToString is used; it returns null when Name
        /// is unset.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
