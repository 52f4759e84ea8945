/*
 * Holds mail account settings that pair an SMTP block with an IMAP block, together with folder
 * names and copy flags, and converts them to and from a compact XML string. Serialize wraps
 * WriteXml in an IMapAccountSettings root element, and Deserialize positions a reader on that root
 * and hands it to ReadXml. Both directions handle the root's attributes first, then the Smtp
 * child, then the Imap child. Each child is delegated to SmtpSettings or IMapSettings, so the
 * children must stay in the order Smtp then Imap.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Mail
{
    [DataContract]
    public class IMapAccountSettings
    {
        public IMapAccountSettings()
        {
        }

        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual Boolean CopyAccountUserName
        {
            get;
            set;
        }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual Boolean CopyAccountEmail
        {
            get;
            set;
        }

        [DataMember(Order = 3, EmitDefaultValue = false)]
        public virtual Boolean CopyAccountLogin
        {
            get;
            set;
        }

        [DataMember(Order = 4, EmitDefaultValue = false)]
        public virtual String InboxFolderName
        {
            get;
            set;
        }

        [DataMember(Order = 5, EmitDefaultValue = false)]
        public virtual String SentFolderName
        {
            get;
            set;
        }

        [DataMember(Order = 6, EmitDefaultValue = false)]
        public virtual String DraftsFolderName
        {
            get;
            set;
        }

        [DataMember(Order = 7, EmitDefaultValue = false)]
        public virtual String DeletedFolderName
        {
            get;
            set;
        }

        [DataMember(Order = 8, EmitDefaultValue = false)]
        public virtual Boolean SaveOnServer
        {
            get;
            set;
        }

        [DataMember(Order = 9, EmitDefaultValue = false)]
        public virtual SmtpSettings Smtp
        {
            get;
            set;
        }

        [DataMember(Order = 10, EmitDefaultValue = false)]
        public virtual IMapSettings IMap
        {
            get;
            set;
        }

        /// <summary>
        /// Produces indented UTF-8 XML with no declaration. The writer is disposed before the
        /// builder is read, so all buffered output has been flushed into it.
        /// </summary>
        public String Serialize()
        {
            var settings = new XmlWriterSettings()
            {
                Encoding = Encoding.UTF8,
                Indent = true,
                OmitXmlDeclaration = true
            };

            var output = new StringBuilder();

            using (var writer = XmlWriter.Create(output, settings))
            {
                writer.WriteStartElement("IMapAccountSettings");
                WriteXml(writer);
                writer.WriteEndElement();
            }

            return output.ToString();
        }

        private static XmlWriter CreateWriter(StringBuilder output)
        {
            return XmlWriter.Create(output, CreateWriterSettings());
        }

        private static XmlWriterSettings CreateWriterSettings()
        {
            return new XmlWriterSettings()
            {
                Encoding = Encoding.UTF8,
                Indent = true,
                OmitXmlDeclaration = true
            };
        }

        /// <summary>
        /// A null or empty string yields a fresh instance with default values rather than throwing.
        /// Whitespace, comments and processing instructions are dropped, so ReadXml sees only
        /// elements.
        /// </summary>
        public static IMapAccountSettings Deserialize(String xml)
        {
            if (String.IsNullOrEmpty(xml))
                return new IMapAccountSettings();

            var settings = new XmlReaderSettings()
            {
                IgnoreWhitespace = true,
                IgnoreProcessingInstructions = true,
                IgnoreComments = true
            };

            using (var input = new StringReader(xml))
            using (var reader = XmlReader.Create(input, settings))
            {
                // Moves onto the root element so that GetAttribute in ReadXml reads the root's
                // attributes.
                reader.MoveToContent();
                var setting = new IMapAccountSettings();
                setting.ReadXml(reader);
                return setting;
            }
        }

        public void ReadXml(XmlReader reader)
        {
            InboxFolderName = reader.GetAttribute("InboxFolderName");
            SentFolderName = reader.GetAttribute("SentFolderName");
            DeletedFolderName = reader.GetAttribute("DeletedFolderName");
            DraftsFolderName = reader.GetAttribute("DraftsFolderName");

            // A copy flag is true only for the exact text "True". An absent attribute or any other
            // text, including lower-case "true", gives false.
            CopyAccountUserName = reader.GetAttribute("CopyAccountUserName") == Boolean.TrueString;
            CopyAccountEmail = reader.GetAttribute("CopyAccountEmail") == Boolean.TrueString;
            CopyAccountLogin = reader.GetAttribute("CopyAccountLogin") == Boolean.TrueString;
            // SaveOnServer defaults to true and is false only when the attribute reads exactly
            // "False", which matches WriteXml emitting it only when false.
            SaveOnServer = reader.GetAttribute("SaveOnServer") != Boolean.FalseString;

            // Steps from the root to its Smtp child. SmtpSettings.ReadXml consumes that element,
            // leaving the reader on the next sibling, which IMapSettings.ReadXml then reads as the
            // Imap element.
            reader.ReadToDescendant("Smtp");

            Smtp = new SmtpSettings();
            Smtp.ReadXml(reader);

            IMap = new IMapSettings();
            IMap.ReadXml(reader);
        }

        /// <summary>
        /// Writes only values that differ from what ReadXml assumes when an attribute is absent:
        /// empty folder names, false copy flags and a true SaveOnServer are omitted. Smtp and IMap
        /// are dereferenced unconditionally, so both must be set before calling.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (!String.IsNullOrEmpty(InboxFolderName))
                writer.WriteAttributeString("InboxFolderName", InboxFolderName);
            if (!String.IsNullOrEmpty(SentFolderName))
                writer.WriteAttributeString("SentFolderName", SentFolderName);
            if (!String.IsNullOrEmpty(DeletedFolderName))
                writer.WriteAttributeString("DeletedFolderName", DeletedFolderName);
            if (!String.IsNullOrEmpty(DraftsFolderName))
                writer.WriteAttributeString("DraftsFolderName", DraftsFolderName);

            if (CopyAccountUserName)
                writer.WriteAttributeString("CopyAccountUserName", Boolean.TrueString);
            if (CopyAccountEmail)
                writer.WriteAttributeString("CopyAccountEmail", Boolean.TrueString);
            if (CopyAccountLogin)
                writer.WriteAttributeString("CopyAccountLogin", Boolean.TrueString);
            if (!SaveOnServer)
                writer.WriteAttributeString("SaveOnServer", Boolean.FalseString);

            writer.WriteStartElement("Smtp");
            Smtp.WriteXml(writer);
            writer.WriteEndElement();

            // The element name is "Imap" while the property is IMap. ReadXml relies on position,
            // not on this name.
            writer.WriteStartElement("Imap");
            IMap.WriteXml(writer);
            writer.WriteEndElement();
        }
    }
}
