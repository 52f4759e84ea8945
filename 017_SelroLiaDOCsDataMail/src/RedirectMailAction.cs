/*
 * Rule action that forwards mail to a set of addresses using text and subject templates; only Name
 * and the addresses take part in its XML form.
 */
using System.Runtime.Serialization;
using System.Xml;

namespace SelroLia.DOCs.Data.Mail
{
    [DataContract]
    public class RedirectMailAction : MailRuleAction
    {
        public RedirectMailAction()
        {
        }

        [DataMember(Order = 100, EmitDefaultValue = false)]
        virtual public MailAddressCollection Addresses { get; set; }
        [DataMember(Order = 101, EmitDefaultValue = false)]
        virtual public string TextTemplate { get; set; }
        [DataMember(Order = 102, EmitDefaultValue = false)]
        virtual public string SubjectTemplate { get; set; }

        /// <summary>
        /// Expects the element to have a To child: after Name is read, ReadStartElement enters the
        /// element, and the serialized address list is taken from the text of To and turned back
        /// into a collection by MailAddressCollection.Deserialize.
        /// </summary>
        protected internal override void Read(XmlReader reader)
        {
            base.Read(reader);

            reader.ReadStartElement();
            if (reader.Name == "To")
            {
                string serialized = reader.ReadElementContentAsString();
                if (!string.IsNullOrEmpty(serialized))
                {
                    Addresses = MailAddressCollection.Deserialize(serialized);
                }
            }
        }

        /// <summary>
        /// TextTemplate and SubjectTemplate are not written here; the To element is added only when
        /// Addresses is not null.
        /// </summary>
        protected internal override void Write(XmlWriter writer)
        {
            base.Write(writer);

            if (Addresses != null)
            {
                writer.WriteStartElement("To");
                writer.WriteValue(Addresses.Serialize());
                writer.WriteEndElement();
            }
        }
    }
}
