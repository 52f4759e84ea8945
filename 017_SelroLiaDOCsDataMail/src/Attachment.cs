/*
 * Abstract data-contract base for mail attachments. It serializes a key, a Guid and free-form
 * extended type and data, leaving out default values, while each subclass supplies its own Name
 * and Type. The KnownType list lets the serializer accept the three concrete kinds wherever an
 * Attachment is declared.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Mail
{
    [DataContract]
    [KnownType(typeof(FileAttachment))]
    [KnownType(typeof(MailItemAttachment))]
    [KnownType(typeof(ObjectAttachment))]
    public abstract class Attachment
    {
        protected Attachment()
            : base()
        {
        }

        public abstract AttachmentType Type { get; }
        public abstract string Name { get; }

        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual PrimaryKey Key { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual Guid Guid { get; set; }

        [DataMember(Order = 3, EmitDefaultValue = false)]
        public virtual string ExtendedType { get; set; }

        [DataMember(Order = 4, EmitDefaultValue = false)]
        public virtual string ExtendedData { get; set; }

        /// <summary>
        /// Display text follows the subclass's Name rule, so it can be null when the field behind
        /// it is unset.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
