/*
 * Three concrete attachment kinds, each adding data members numbered from 100 so they come after
 * the base members. Each derives Name and Type from its own fields: a file by file name and size,
 * a mail item by item type and subject, and an object by ids and names.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Mail
{
    [DataContract]
    public class FileAttachment : Attachment
    {
        public FileAttachment()
            : base()
        {
        }

        [DataMember(Order = 100, EmitDefaultValue = false)]
        public virtual string FileName { get; set; }

        /// <summary>
        /// A size of 0 is not emitted and deserializes back to 0.
        /// </summary>
        [DataMember(Order = 101, EmitDefaultValue = false)]
        public virtual long Size { get; set; }

        public override string Name { get { return FileName; } }
        public override AttachmentType Type { get { return AttachmentType.File; } }
    }

    [DataContract]
    public class MailItemAttachment : Attachment
    {
        /// <summary>
        /// An ItemType left at its enum default is omitted from the payload.
        /// </summary>
        [DataMember(Order = 100, EmitDefaultValue = false)]
        public virtual MailItemType ItemType { get; set; }

        [DataMember(Order = 101, EmitDefaultValue = false)]
        public virtual string Subject { get; set; }

        public override string Name { get { return Subject; } }
        public override AttachmentType Type { get { return AttachmentType.MailItem; } }
    }

    [DataContract]
    public class ObjectAttachment : Attachment
    {
        public ObjectAttachment()
            : base()
        {
        }

        [DataMember(Order = 100, EmitDefaultValue = false)]
        public virtual int ObjectId { get; set; }

        [DataMember(Order = 101, EmitDefaultValue = false)]
        public virtual int GroupId { get; set; }

        [DataMember(Order = 102, EmitDefaultValue = false)]
        public virtual int ClassId { get; set; }

        [DataMember(Order = 103, EmitDefaultValue = false)]
        public virtual string ObjectName { get; set; }

        [DataMember(Order = 104, EmitDefaultValue = false)]
        public virtual string GroupName { get; set; }

        /// <summary>
        /// Concatenates even when parts are null: ObjectName "Report" and GroupName "Sales" give
        /// "Report (Sales)", and with both null the result is " ()".
        /// </summary>
        public override string Name { get { return ObjectName + " (" + GroupName + ")"; } }
        public override AttachmentType Type { get { return AttachmentType.Object; } }
    }
}
