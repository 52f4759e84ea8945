/*
 * Represents a message address as a name, an optional user id and an address type, and persists a
 * list of them as XML in which each element's name is the address type.
 * MailAddressCollection.Serialize and Deserialize wrap the elements in an Addresses root. The
 * collection handles element names, while each MailAddress handles only its own attributes.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Mail
{
    [DataContract]
    public class MailAddress
    {
        public MailAddress()
        {
        }

        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual String Name
        {
            get;
            set;
        }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual Int32 UserId 
        { 
            get; 
            set; 
        }

        [DataMember(Order = 3, EmitDefaultValue = false)]
        public virtual MessageAddressType Type 
        { 
            get; 
            set; 
        }

        /// <summary>
        /// Returns Name, which ReadAttributes sets to an empty string rather than null when the
        /// attribute is absent.
        /// </summary>
        public override String ToString()
        {
            return Name;
        }

        /// <summary>
        /// Defines the read order for derived types: attributes first while the reader is on the
        /// start tag, then content only for a non-self-closing element, then the end tag.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            ReadAttributes(reader);

            var isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();

            if(isEmpty)
                return;

            ReadContent(reader);
            reader.ReadEndElement();
        }

        protected virtual void ReadAttributes(XmlReader reader)
        {
            Name = reader.GetAttribute("Name") ?? String.Empty;

            var id = reader.GetAttribute("UserId");

            // UserId stays 0 when the attribute is absent, and non-numeric text makes Int32.Parse
            // throw. WriteXml emits UserId only when it is positive, so 0 round-trips as absent.
            if (!String.IsNullOrEmpty(id))
                UserId = Int32.Parse(id);
        }

        protected virtual void ReadContent(XmlReader reader)
        {
        }

        public void WriteXml(XmlWriter writer)
        {
            if (!String.IsNullOrEmpty(Name))
                writer.WriteAttributeString("Name", Name);
            if (UserId > 0)
                writer.WriteAttributeString("UserId", UserId.ToString());
        }
    }

    [CollectionDataContract]
    public class MailAddressCollection : List<MailAddress>
    {
        public MailAddressCollection()
        {
        }

        public MailAddressCollection(int capacity) : base(capacity)
        {
        }

        /// <summary>
        /// An empty collection serializes to String.Empty rather than an empty Addresses element,
        /// and Deserialize maps that back to an empty collection.
        /// </summary>
        public String Serialize()
        {
            if (Count == 0)
                return String.Empty;

            var settings = new XmlWriterSettings()
            {
                Encoding = System.Text.Encoding.UTF8,
                Indent = true,
                OmitXmlDeclaration = true
            };

            var output = new System.Text.StringBuilder();

            using (var writer = XmlWriter.Create(output, settings))
            {
                writer.WriteStartElement("Addresses");
                WriteXml(writer);
                writer.WriteEndElement();
            }

            return output.ToString();
        }

        public static MailAddressCollection Deserialize(String xml)
        {
            if (String.IsNullOrEmpty(xml))
                return new MailAddressCollection();

            var settings = new XmlReaderSettings()
            {
                IgnoreWhitespace = true,
                IgnoreProcessingInstructions = true,
                IgnoreComments = true
            };

            using (var input = new System.IO.StringReader(xml))
            using (var reader = XmlReader.Create(input, settings))
            {
                reader.MoveToContent();
                var collection = new MailAddressCollection();
                collection.ReadXml(reader);
                return collection;
            }
        }

        /// <summary>
        /// Clears existing entries, then reads child elements until the root's end tag. Elements
        /// whose names match a MessageAddressType member case-sensitively become addresses of that
        /// type, and any other element is skipped with its subtree. For example,
        /// &lt;Addresses&gt;&lt;From Name="A" UserId="5"/&gt;&lt;X/&gt;&lt;/Addresses&gt; yields
        /// one From address named A with UserId 5.
        /// </summary>
        private void ReadXml(XmlReader reader)
        {
            Clear();

            reader.ReadStartElement();
            while (reader.NodeType == XmlNodeType.Element)
            {
                if (Enum.TryParse(reader.Name, out MessageAddressType type))
                {
                    var address = new MailAddress();
                    address.Type = type;
                    address.ReadXml(reader);
                    Add(address);
                }
                else
                    reader.Skip();
            }
            reader.ReadEndElement();
        }

        private void WriteXml(XmlWriter writer)
        {
            foreach (var item in this)
            {
                writer.WriteStartElement(item.Type.ToString());
                item.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
    }
}
