/*
 * Abstract base for a reminder with an id, a date and a text. Subclasses name their kind through
 * ItemType, which is computed and not serialized, and KnownType lists the two subclasses for the
 * serializer.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Mail
{
    [DataContract]
    [KnownType(typeof(ReferenceObjectReminderData))]
    [KnownType(typeof(MailItemReminderData))]
    public abstract class ReminderData
    {
        [DataMember(Order = 1, EmitDefaultValue = false)]
        virtual public int Id { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        virtual public DateTime Date { get; set; }

        [DataMember(Order = 3, EmitDefaultValue = false)]
        virtual public string Text { get; set; }

        public abstract ReminderItemType ItemType { get; }
    }
}
