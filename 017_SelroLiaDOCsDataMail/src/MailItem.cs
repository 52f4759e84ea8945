/*
 * Abstract data-contract base for mail items, with MailMessage and MailTask as known subclasses.
 * It carries the key, sent, received and read dates, body, attachments with two counts,
 * categories, thread and parent ids, and folder and user item ids. The two XML string properties
 * have no DataMember, so they do not travel with the contract. Subclasses supply Type, and
 * FieldNames gathers string names for fields.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Mail
{
    [DataContract]
    [KnownType(typeof(MailMessage))]
    [KnownType(typeof(MailTask))]
    public abstract class MailItem
    {
        protected MailItem()
            : base()
        {
        }

        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual GuidKey Key { get; set; }

        /// <summary>
        /// Nullable dates let an unsent, unreceived or unread item carry no date, and a null date
        /// is left out of the payload.
        /// </summary>
        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual DateTime? SentDate { get; set; }

        [DataMember(Order = 3, EmitDefaultValue = false)]
        public virtual MailBodyType BodyType { get; set; }

        [DataMember(Order = 4, EmitDefaultValue = false)]
        public virtual string Subject { get; set; }

        [DataMember(Order = 5, EmitDefaultValue = false)]
        public virtual string Body { get; set; }

        /// <summary>
        /// Both counts are stored values; nothing here derives them from Attachments, so they can
        /// differ from Attachments.Count.
        /// </summary>
        [DataMember(Order = 6, EmitDefaultValue = false)]
        public virtual int AttachmentCount { get; set; }

        [DataMember(Order = 7, EmitDefaultValue = false)]
        public virtual int VisibleAttachmentCount { get; set; }

        /// <summary>
        /// Declared with the abstract Attachment, so it relies on the KnownType list on Attachment
        /// to carry the concrete kinds.
        /// </summary>
        [DataMember(Order = 8, EmitDefaultValue = false)]
        public virtual List<Attachment> Attachments { get; set; }

        [DataMember(Order = 9, EmitDefaultValue = false)]
        public virtual MailCategoryCollection Categories { get; set; }

        /// <summary>
        /// As with the other int members, 0 is omitted and reads back as 0, so 0 and unset cannot
        /// be told apart.
        /// </summary>
        [DataMember(Order = 10, EmitDefaultValue = false)]
        public virtual int ParentId { get; set; }

        [DataMember(Order = 11, EmitDefaultValue = false)]
        public virtual Guid ThreadGuid { get; set; }

        [DataMember(Order = 12, EmitDefaultValue = false)]
        public virtual int UserItemId { get; set; }

        [DataMember(Order = 13, EmitDefaultValue = false)]
        public virtual int FolderId { get; set; }

        [DataMember(Order = 14, EmitDefaultValue = false)]
        public virtual DateTime? ReceivedDate { get; set; }

        [DataMember(Order = 15, EmitDefaultValue = false)]
        public virtual DateTime? ReadDate { get; set; }

        public string AddressesXml { get; set; }
        /// <summary>
        /// Nothing in this class turns CategoriesXml into Categories;
        /// MailCategoryCollection.Deserialize is the shown way to build that collection from
        /// category XML.
        /// </summary>
        public string CategoriesXml { get; set; }

        /// <summary>
        /// Returns Subject, which may be null.
        /// </summary>
        public override string ToString()
        {
            return Subject;
        }

        /// <summary>
        /// Abstract with a protected constructor, so it is never instantiated directly and its
        /// names are reached as static fields through the class.
        /// </summary>
        public abstract class FieldNames
        {
            protected FieldNames()
            {
            }

            public static readonly string Guid = "Guid";
            public static readonly string Owner = "Owner";
            public static readonly string Category = "Category";
            public static readonly string From = "From";
            public static readonly string SentDate = "SentDate";
            public static readonly string ReceivedDate = "ReceivedDate";
            public static readonly string ReadDate = "ReadDate";
            public static readonly string Subject = "Subject";
            public static readonly string HasAttachments = "HasAttachments";
            public static readonly string To = "To";
            public static readonly string RealSender = "RealSender";
            public static readonly string GlobalId = "GlobalId";
            public static readonly string Id = "Id";
        }

        /// <summary>
        /// Not a data member, so the item kind comes from the concrete type, not from the payload.
        /// </summary>
        public abstract MailItemType Type { get; }
    }
}
