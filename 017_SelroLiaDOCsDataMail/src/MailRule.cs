/*
 * Holds a mail rule: its owner account or user, priority, name, optional sender and subject
 * conditions, and a list of actions. The four boolean switches are bits of the serialized Options
 * value, read and changed through GetOptionValue and SetOptionValue. Apart from the data contract,
 * SerializeSettings writes the rule type, conditions and actions as XML under a RuleSettings root.
 * Deserialize reads that text back through ReadXml, which expects nodes in the order WriteXml
 * emits them; the sender and each action read and write their own part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using System.Xml;
using SelroLia.DOCs.Common.DataSerializers;
using System.IO;

namespace SelroLia.DOCs.Data.Mail
{
    [DataContract]
    public class MailRule
    {
        public MailRule()
        {
        }

        /// <summary>
        /// Only this value carries Deleted, IsActive, UseFromTerm and UseSubjectTerm through the
        /// data contract, since the boolean wrappers have no DataMember attribute.
        /// </summary>
        [DataMember(Order = 1, EmitDefaultValue = false)]
        virtual public MailRuleOptions Options { get; set; }

        public bool Deleted
        {
            get { return GetOptionValue(MailRuleOptions.Deleted); }
            set { SetOptionValue(MailRuleOptions.Deleted, value); }
        }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        virtual public GuidKey Key { get; set; }
        [DataMember(Order = 3, EmitDefaultValue = false)]
        virtual public MailRuleType RuleType { get; set; }
        [DataMember(Order = 4, EmitDefaultValue = false)]
        virtual public int? AccountId { get; set; }
        [DataMember(Order = 5, EmitDefaultValue = false)]
        virtual public int? UserId { get; set; }
        [DataMember(Order = 6, EmitDefaultValue = false)]
        virtual public int PriorityIndex { get; set; }
        [DataMember(Order = 7, EmitDefaultValue = false)]
        virtual public string Name { get; set; }
        public bool IsActive
        {
            get { return GetOptionValue(MailRuleOptions.IsActive); }
            set { SetOptionValue(MailRuleOptions.IsActive, value); }
        }
        public bool UseFromTerm
        {
            get { return GetOptionValue(MailRuleOptions.UseFromTerm); }
            set { SetOptionValue(MailRuleOptions.UseFromTerm, value); }
        }
        [DataMember(Order = 8, EmitDefaultValue = false)]
        virtual public MailAddress FromAddress { get; set; }
        public bool UseSubjectTerm
        {
            get { return GetOptionValue(MailRuleOptions.UseSubjectTerm); }
            set { SetOptionValue(MailRuleOptions.UseSubjectTerm, value); }
        }
        [DataMember(Order = 9, EmitDefaultValue = false)]
        virtual public string Subject { get; set; }
        [DataMember(Order = 10, EmitDefaultValue = false)]
        virtual public MailRuleAction[] Actions { get; set; }

        /// <summary>
        /// Key, Name, account, user, priority and the Deleted and IsActive bits are not part of
        /// this text; output is indented and has no XML declaration.
        /// </summary>
        public string SerializeSettings()
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = Encoding.UTF8;
            settings.Indent = true;
            settings.OmitXmlDeclaration = true;

            StringBuilder sb = new StringBuilder();

            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                writer.WriteStartElement("RuleSettings");
                WriteXml(writer);
                writer.WriteEndElement();
            }

            return sb.ToString();
        }

        /// <summary>
        /// Null or empty text leaves the rule unchanged. Whitespace is ignored because the indented
        /// output has whitespace between elements and ReadXml tests reader.Name right after each
        /// step; MoveToContent places the reader on the RuleSettings root.
        /// </summary>
        public void Deserialize(string xml)
        {
            if (string.IsNullOrEmpty(xml))
                return;

            XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
            xmlReaderSettings.IgnoreWhitespace = true;
            xmlReaderSettings.IgnoreProcessingInstructions = true;
            xmlReaderSettings.IgnoreComments = true;

            using (StringReader textReader = new StringReader(xml))
            {
                using (XmlReader reader = XmlReader.Create(textReader, xmlReaderSettings))
                {
                    reader.MoveToContent();
                    ReadXml(reader);
                }
            }
        }

        private void ReadXml(XmlReader reader)
        {
            // All attributes are read before ReadStartElement moves the reader off the root. A
            // missing or unparsable attribute leaves the current value in place, so a rule already
            // marked UseSubjectTerm stays marked.
            string attrValue = reader.GetAttribute("RuleType");
            MailRuleType ruleType;
            if (!string.IsNullOrEmpty(attrValue) && Enum.TryParse(attrValue, out ruleType))
                RuleType = ruleType;

            attrValue = reader.GetAttribute("UseFromTerm");
            bool boolValue;
            if (!string.IsNullOrEmpty(attrValue) && bool.TryParse(attrValue, out boolValue))
                UseFromTerm = boolValue;

            attrValue = reader.GetAttribute("UseSubjectTerm");
            if (!string.IsNullOrEmpty(attrValue) && bool.TryParse(attrValue, out boolValue))
                UseSubjectTerm = boolValue;

            // If UseSubjectTerm is set but the Subject attribute is missing, Subject becomes null.
            if (UseSubjectTerm)
                Subject = reader.GetAttribute("Subject");

            // Both branches consume the root start tag; From is looked for only when UseFromTerm
            // is set, because WriteXml emits From only in that case.
            if (UseFromTerm)
            {
                reader.ReadStartElement();
                if (reader.Name == "From")
                {
                    FromAddress = new MailAddress();
                    FromAddress.ReadXml(reader);
                }
            }
            else
            {
                reader.ReadStartElement();
            }

            // Children are handled by element name; names other than RedirectMailAction and
            // SortMailAction add nothing. After each action reads itself, reader.Read moves one
            // node on, until the closing Actions tag is reached.
            if (reader.Name == "Actions")
            {
                List<MailRuleAction> actions = new List<MailRuleAction>();
                reader.ReadStartElement();
                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    if (reader.Name == "RedirectMailAction")
                    {
                        RedirectMailAction action = new RedirectMailAction();
                        action.Read(reader);
                        actions.Add(action);
                    }
                    else if (reader.Name == "SortMailAction")
                    {
                        SortMailAction action = new SortMailAction();
                        action.Read(reader);
                        actions.Add(action);
                    }

                    reader.Read();
                }

                // If there is no Actions element, Actions keeps its previous value.
                reader.ReadEndElement();

                Actions = actions.ToArray();
            }

            // A rule with no From and no actions is written as an empty RuleSettings element;
            // ReadStartElement then moves past the end of the document, NodeType is None and there
            // is no end tag to read.
            if (reader.NodeType != XmlNodeType.None)
                reader.ReadEndElement();
        }

        /// <summary>
        /// Attributes come before any child element, as XmlWriter requires. UseFromTerm and From
        /// are written only when FromAddress is not null, so a set UseFromTerm with no address
        /// reads back as unset into a new rule.
        /// </summary>
        private void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("RuleType", RuleType.ToString());
            if (UseSubjectTerm)
            {
                writer.WriteAttributeString("UseSubjectTerm", bool.TrueString);
                writer.WriteAttributeString("Subject", Subject);
            }

            if (UseFromTerm && FromAddress != null)
            {
                writer.WriteAttributeString("UseFromTerm", bool.TrueString);
                writer.WriteStartElement("From");
                FromAddress.WriteXml(writer);
                writer.WriteEndElement();
            }

            if (Actions != null)
            {
                writer.WriteStartElement("Actions");
                foreach (MailRuleAction action in Actions)
                {
                    // ReadXml recognizes only the names RedirectMailAction and SortMailAction, so
                    // the name written here must match one of them for the action to be read back.
                    writer.WriteStartElement(action.GetType().GetRealDataContractType().Name);
                    action.Write(writer);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }

        private bool GetOptionValue(MailRuleOptions option)
        {
            // Example: Options 0x0A (IsActive and UseSubjectTerm) checked for UseFromTerm gives
            // 0x0A & 0x04 = 0, which is not 0x04, so the result is false.
            return (Options & option) == option;
        }

        /// <summary>
        /// Changes only the given bit: setting UseFromTerm on 0x0A gives 0x0E, and clearing
        /// IsActive from 0x0E gives 0x0C.
        /// </summary>
        private void SetOptionValue(MailRuleOptions option, bool value)
        {
            if (value)
                Options = Options | option;
            else
                Options = Options & ~option;
        }

        /// <summary>
        /// Each member is its own bit, so every mix of the four switches has a distinct value; None
        /// means all are off.
        /// </summary>
        [DataContract]
        [Flags]
        public enum MailRuleOptions
        {
            [EnumMember]
            None = 0x00,
            [EnumMember]
            Deleted = 0x01,
            [EnumMember]
            IsActive = 0x02,
            [EnumMember]
            UseFromTerm = 0x04,
            [EnumMember]
            UseSubjectTerm = 0x08
        }
    }
}
