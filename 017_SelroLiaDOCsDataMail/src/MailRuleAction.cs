/*
 * Abstract base for a rule action that carries a Name, lets the serializer accept its two
 * subclasses, and reads and writes Name as an XML attribute; subclasses extend this by calling the
 * base first.
 */
using System.Runtime.Serialization;
using System.Xml;

namespace SelroLia.DOCs.Data.Mail
{
    [DataContract]
    [KnownType(typeof(RedirectMailAction))]
    [KnownType(typeof(SortMailAction))]
    public abstract class MailRuleAction
    {
        [DataMember(Order = 1, EmitDefaultValue = false)]
        virtual public string Name { get; set; }

        protected internal virtual void Write(XmlWriter writer)
        {
            writer.WriteAttributeString("Name", Name);
        }

        protected internal virtual void Read(XmlReader reader)
        {
            Name = reader.GetAttribute("Name");
        }
    }
}
