/*
 * Holds incoming-mail server settings and reads or writes them as attributes on the current XML
 * element. When the user is not prompted for the password, it is stored as a BinHex-encoded
 * Password child element. IMapAccountSettings calls these methods for its Imap element. Both
 * directions share the same defaults: port 110 and SSLMode None are omitted on write and restored
 * on read.
 */
using System;
using System.IO;
using System.Xml;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Mail
{
    [DataContract]
    public class IMapSettings
    {
        public IMapSettings()
        {
        }

        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual String ServerName
        {
            get;
            set;
        }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual String Login
        {
            get;
            set;
        }

        [DataMember(Order = 3, EmitDefaultValue = false)]
        public virtual Byte[] Password
        {
            get;
            set;
        }

        [DataMember(Order = 4, EmitDefaultValue = false)]
        public virtual Boolean MoveToDeleted
        {
            get;
            set;
        }

        [DataMember(Order = 5, EmitDefaultValue = false)]
        public virtual Int32 Port
        {
            get;
            set;
        }

        [DataMember(Order = 6, EmitDefaultValue = false)]
        public virtual Boolean AskPassword
        {
            get;
            set;
        }

        [DataMember(Order = 7, EmitDefaultValue = false)]
        public virtual SSLMode SSLMode
        {
            get;
            set;
        }

        public void ReadXml(XmlReader reader)
        {
            ServerName = reader.GetAttribute("ServerName");
            Login = reader.GetAttribute("Login");
            // A missing or non-numeric Port falls back to 110. Because WriteXml skips 110, a port
            // of 995 round-trips as "995" while 110 leaves no attribute.
            if(Int32.TryParse(reader.GetAttribute("Port"), out Int32 port))
                Port = port;
            else
                Port = 110;

            // A non-empty UseSSL attribute takes precedence over SSLMode: "True" selects Implicit,
            // and any other text leaves SSLMode unchanged. SSLMode is parsed only when UseSSL is
            // absent or empty.
            string ssl = reader.GetAttribute("UseSSL");
            if(!String.IsNullOrEmpty(ssl))
            {
                if(ssl == Boolean.TrueString)
                    SSLMode = SSLMode.Implicit;
            }
            else if(Enum.TryParse(reader.GetAttribute("SSLMode"), out SSLMode sslMode))
                this.SSLMode = sslMode;

            MoveToDeleted = reader.GetAttribute("MoveToDeleted") == Boolean.TrueString;
            AskPassword = reader.GetAttribute("AskPassword") == Boolean.TrueString;

            // IsEmptyElement must be read before ReadStartElement moves past the start tag,
            // because a self-closing element has no end tag to consume.
            var isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();

            if (isEmpty)
                return;

            // Reads the Password child in 100-byte chunks until ReadElementContentAsBinHex returns
            // 0, then consumes this element's end tag.
            if (!AskPassword)
            {
                using (var stream = new MemoryStream(100))
                {
                    var buffer = new Byte[100];

                    while (true)
                    {
                        var written = reader.ReadElementContentAsBinHex(buffer, 0, buffer.Length);

                        if (written <= 0)
                            break;

                        stream.Write(buffer, 0, written);
                    }

                    Password = stream.ToArray();
                }

                reader.ReadEndElement();
            }
        }

        /// <summary>
        /// ServerName and Login are always written. A set AskPassword suppresses the Password
        /// element.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("ServerName", ServerName);
            writer.WriteAttributeString("Login", Login);
            if (Port != 110)
                writer.WriteAttributeString("Port", Port.ToString());
            if(SSLMode != SSLMode.None)
                writer.WriteAttributeString("SSLMode", SSLMode.ToString());
            if (MoveToDeleted)
                writer.WriteAttributeString("MoveToDeleted", Boolean.TrueString);
            if (AskPassword)
                writer.WriteAttributeString("AskPassword", Boolean.TrueString);
            if (!AskPassword)
                if (Password != null)
                {
                    writer.WriteStartElement("Password");
                    writer.WriteBinHex(Password, 0, Password.Length);
                    writer.WriteEndElement();
                }
        }
    }
}
