/*
 * Represents a task as a kind of mail item: the people involved by id, start, end and check dates,
 * priority, progress and status, free-form extended type and data, executors, recipients and the
 * owning account. Its members use orders 100 to 113 and are skipped at default values, so an unset
 * PercentComplete or a null date is absent from the serialized form. Recipients are held in To,
 * which the IMailItemAddresses interface also exposes as Addresses.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data.Mail
{
    [DataContract]
    public class MailTask : MailItem, IMailItemCategories, IMailItemAddresses
    {
        /// <summary>
        /// String names of the task-specific fields, added to those inherited from
        /// MailItem.FieldNames; it is abstract with a protected constructor, so it serves only as a
        /// holder of names.
        /// </summary>
        public abstract class FieldNames : MailItem.FieldNames
        {
            protected FieldNames() { }

            public readonly static string OnBehalf = "OnBehalf";
            public readonly static string Controller = "Controller";
            public readonly static string StartDate = "StartDate";
            public readonly static string EndDate = "EndDate";
            public readonly static string CheckDate = "CheckDate";
            public readonly static string PercentComplete = "PercentComplete";
            public readonly static string Status = "Status";
            public readonly static string Priority = "Priority";

            public readonly static string Account = "Account";
        }

        [DataMember(Order = 100, EmitDefaultValue = false)]
        virtual public int SenderId { get; set; }
        [DataMember(Order = 101, EmitDefaultValue = false)]
        virtual public int OnBehalfId { get; set; }
        [DataMember(Order = 102, EmitDefaultValue = false)]
        virtual public int ControllerId { get; set; }
        [DataMember(Order = 103, EmitDefaultValue = false)]
        virtual public DateTime? StartDate { get; set; }
        [DataMember(Order = 104, EmitDefaultValue = false)]
        virtual public DateTime? EndDate { get; set; }
        [DataMember(Order = 105, EmitDefaultValue = false)]
        virtual public DateTime? CheckDate { get; set; }
        [DataMember(Order = 106, EmitDefaultValue = false)]
        virtual public TaskPriorityType Priority { get; set; }
        [DataMember(Order = 107, EmitDefaultValue = false)]
        virtual public int PercentComplete { get; set; }
        [DataMember(Order = 108, EmitDefaultValue = false)]
        virtual public TaskStatus Status { get; set; }
        [DataMember(Order = 109, EmitDefaultValue = false)]
        virtual public string ExtendedType { get; set; }
        [DataMember(Order = 110, EmitDefaultValue = false)]
        virtual public string ExtendedData { get; set; }
        [DataMember(Order = 111, EmitDefaultValue = false)]
        virtual public List<TaskExecutor> Executors { get; set; }
        [DataMember(Order = 112, EmitDefaultValue = false)]
        virtual public MailAddressCollection To { get; set; }
        /// <summary>
        /// This explicit implementation routes the interface's Addresses to To, and is marked
        /// IgnoreDataMember so the same list is not serialized a second time.
        /// </summary>
        [IgnoreDataMember]
        MailAddressCollection IMailItemAddresses.Addresses { get { return To; } set { To = value; } }
        [DataMember(Order = 113, EmitDefaultValue = false)]
        virtual public int AccountId { get; set; }

        /// <summary>
        /// Always reports MailItemType.Task; it has no setter and is not a data member in this
        /// class.
        /// </summary>
        public override MailItemType Type { get { return MailItemType.Task; } }
    }
}
