/*
 * Represents a mail message as a MailItem with an address list, a uid and an account id, and
 * exposes the sender as the From entry of that list.
 */
using System;
using System.Runtime.Serialization;
using SelroLia.DOCs.Common.Mail;

namespace SelroLia.DOCs.Data.Mail
{
    [DataContract]
    public class MailMessage : MailItem, IMailItemCategories, IMailItemAddresses
    {
        /// <summary>
        /// Adds the Folder name to the inherited field-name constants. The class is abstract with a
        /// protected constructor, so it only holds names.
        /// </summary>
        public abstract new class FieldNames : MailItem.FieldNames
        {
            protected FieldNames()
            {
            }

            public static readonly string Folder = "Folder";
        }

        public MailMessage()
        {
        }

        [DataMember(Order = 100, EmitDefaultValue = false)]
        public virtual MailAddressCollection Addresses
        {
            get;
            set;
        }

        [DataMember(Order = 101, EmitDefaultValue = false)]
        public virtual Int32 Uid 
        { 
            get; 
            set; 
        }

        [DataMember(Order = 102, EmitDefaultValue = false)]
        public virtual Int32 AccountId 
        { 
            get; 
            set; 
        }

        /// <summary>
        /// The getter returns the first From address, or null when there is none or Addresses is
        /// null. The setter creates the list if needed, removes every From entry and adds the
        /// value, so at most one From remains; assigning null only clears them.
        /// </summary>
        public MailAddress From
        {
            get
            {
                return Addresses?.Find(a => a.Type == MessageAddressType.From);
            }

            set
            {
                if (Addresses == null)
                    Addresses = new MailAddressCollection();

                Addresses.RemoveAll(m => m.Type == MessageAddressType.From);

                if (value != null)
                    Addresses.Add(value);
            }
        }

        public override MailItemType Type
        {
            get { return MailItemType.Message; }
        }
    }
}
