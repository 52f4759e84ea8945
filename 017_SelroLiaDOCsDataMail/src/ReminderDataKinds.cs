/*
 * Two data-contract reminder kinds extending ReminderData; each adds two integer ids and returns a
 * fixed ItemType that identifies its kind.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Mail
{
    [DataContract]
    public class ReferenceObjectReminderData : ReminderData
    {
        /// <summary>
        /// Because EmitDefaultValue is false, an id of 0 is omitted when serialized.
        /// </summary>
        [DataMember(Order = 100, EmitDefaultValue = false)]
        virtual public int ReferenceId { get; set; }

        [DataMember(Order = 101, EmitDefaultValue = false)]
        virtual public int ReferenceObjectId { get; set; }

        public override ReminderItemType ItemType { get { return ReminderItemType.ReferenceObject; } }
    }

    [DataContract]
    public class MailItemReminderData : ReminderData
    {
        [DataMember(Order = 100, EmitDefaultValue = false)]
        virtual public int MailItemID { get; set; }

        [DataMember(Order = 101, EmitDefaultValue = false)]
        virtual public int OwnerId { get; set; }

        /// <summary>
        /// Fixed per subclass and not serialized.
        /// </summary>
        public override ReminderItemType ItemType { get { return ReminderItemType.MailItem; } }
    }
}
