/*
 * Abstract base for an access entry on a mail account, with deleted and added flags, the account,
 * owner and user object it concerns, and the access kind. The KnownType attributes let the
 * serializer accept the message and task subclasses wherever this base type appears.
 */
using System.Runtime.Serialization;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data.Mail
{
    [DataContract]
    [KnownType(typeof(MailMessagesAccessInfo))]
    [KnownType(typeof(MailTasksAccessInfo))]
    public abstract class MailAccessInfo
    {
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual bool Deleted { get; set; }
        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual bool Addedd { get; set; }
        [DataMember(Order = 3, EmitDefaultValue = false)]
        public virtual int? AccountId { get; set; }
        [DataMember(Order = 4, EmitDefaultValue = false)]
        public virtual int? OwnerId { get; set; }
        [DataMember(Order = 5, EmitDefaultValue = false)]
        public virtual int UserObjectId { get; set; }
        [DataMember(Order = 6, EmitDefaultValue = false)]
        public virtual MailAccessType AccessType { get; set; }
        /// <summary>
        /// Each subclass supplies its access as an integer; the base holds no rights field of its
        /// own.
        /// </summary>
        public abstract int GetAccessValue();
    }
}
