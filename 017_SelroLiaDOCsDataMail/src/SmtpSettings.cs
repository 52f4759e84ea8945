/*
 * Holds outgoing-mail server settings and reads or writes them as attributes on the current XML
 * element for IMapAccountSettings. Five boolean switches are packed into one Flags enum, and each
 * is exposed as its own property. Only Options is a data member, so the switches travel through
 * the contract serializer as bits of that single value. The XML form stores a BinHex password only
 * when authentication uses its own credentials and is not prompted for. ReadXml and WriteXml apply
 * this same three-part condition, so they must change together.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Mail
{
	[DataContract]
    public class SmtpSettings
    {
        /// <summary>
        /// New instances start with Options equal to AuthenticationAsIncomingMail (4). ReadXml
        /// overwrites that bit from the attribute, so a missing attribute clears it.
        /// </summary>
        public SmtpSettings()
        {
            AuthenticationAsIncomingMail = true;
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

        /// <summary>
        /// Each member is a distinct power of two, so any combination fits in Options; for example,
        /// UseSSL together with CopyToSent is 9.
        /// </summary>
        [DataContract, Flags]
        public enum SmtpSettingsOptions
        {
            [EnumMember]
            None = 0,

            [EnumMember]
            UseSSL = 1,
            
            [EnumMember]
            UseAuthentication  = 2,
            
            [EnumMember]
            AuthenticationAsIncomingMail = 4,

            [EnumMember]
            CopyToSent = 8,

            [EnumMember]
            AskPassword = 16,
        }

        [DataMember(Order = 4, EmitDefaultValue = false)]
        public virtual SmtpSettingsOptions Options
        {
            get;
            set;
        }

        public bool UseSSL
        {
            get
            {
                return GetOptionValue(SmtpSettingsOptions.UseSSL);
            }

            set
            {
                SetOptionValue(SmtpSettingsOptions.UseSSL, value);
            }
        }

        public bool UseAuthentication
        {
            get
            {
                return GetOptionValue(SmtpSettingsOptions.UseAuthentication);
            }

            set
            {
                SetOptionValue(SmtpSettingsOptions.UseAuthentication, value);
            }
        }

        [DataMember(Order = 5, EmitDefaultValue = false)]
        public virtual String AuthenticationType
        {
            get;
            set;
        }

        public bool AuthenticationAsIncomingMail
        {
            get
            {
                return GetOptionValue(SmtpSettingsOptions.AuthenticationAsIncomingMail);
            }

            set
            {
                SetOptionValue(SmtpSettingsOptions.AuthenticationAsIncomingMail, value);
            }
        }

        [DataMember(Order = 6, EmitDefaultValue = false)]
        public virtual Int32 Port
        {
            get;
            set;
        }

        public bool CopyToSent
        {
            get
            {
                return GetOptionValue(SmtpSettingsOptions.CopyToSent);
            }

            set
            {
                SetOptionValue(SmtpSettingsOptions.CopyToSent, value);
            }
        }

        public bool AskPassword
        {
            get
            {
                return GetOptionValue(SmtpSettingsOptions.AskPassword);
            }

            set
            {
                SetOptionValue(SmtpSettingsOptions.AskPassword, value);
            }
        }

        public static XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            ServerName = reader.GetAttribute("ServerName");
            // A missing or non-numeric Port falls back to 25, the value WriteXml leaves out.
            if(Int32.TryParse(reader.GetAttribute("Port"), out Int32 port))
                Port = port;
            else
                Port = 25;
            // Each flag is set only when its attribute is exactly "True". AuthenticationType
            // becomes an empty string rather than null when absent.
            UseSSL = reader.GetAttribute("UseSSL") == Boolean.TrueString;
            UseAuthentication = reader.GetAttribute("UseAuthentication") == Boolean.TrueString;
            AuthenticationType = reader.GetAttribute("AuthenticationType") ?? String.Empty;
            CopyToSent = reader.GetAttribute("CopyToSent") == Boolean.TrueString;
            AuthenticationAsIncomingMail = reader.GetAttribute("AuthenticationAsIncomingMail") == Boolean.TrueString;
            Login = reader.GetAttribute("Login");
            AskPassword = reader.GetAttribute("AskPassword") == Boolean.TrueString;

            var isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();

            if (isEmpty)
                return;

            // Reads the password under the same condition WriteXml uses to write it. The Password
            // child is read in 100-byte chunks until ReadElementContentAsBinHex returns 0, after
            // which this element's end tag is consumed.
            if (UseAuthentication && !AuthenticationAsIncomingMail && !AskPassword)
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
        /// Port 25 and false flags are not written. When authentication shares the incoming-mail
        /// credentials, the method returns right after writing that flag, so Login and Password are
        /// not stored.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("ServerName", ServerName);
            if (Port != 25)
                writer.WriteAttributeString("Port", Port.ToString());
            if (UseSSL)
                writer.WriteAttributeString("UseSSL", Boolean.TrueString);
            writer.WriteAttributeString("AuthenticationType", AuthenticationType);
            if (CopyToSent)
                writer.WriteAttributeString("CopyToSent", Boolean.TrueString);
            if (UseAuthentication)
            {
                writer.WriteAttributeString("UseAuthentication", Boolean.TrueString);

                if (AuthenticationAsIncomingMail)
                {
                    writer.WriteAttributeString("AuthenticationAsIncomingMail", Boolean.TrueString);
                    return;
                }

                writer.WriteAttributeString("Login", Login);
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

        /// <summary>
        /// A flag counts as on only if all its bits are set. With Options 9, CopyToSent (8) gives 9
        /// &amp; 8 = 8 and is on, while UseAuthentication (2) gives 0 and is off.
        /// </summary>
        private bool GetOptionValue(SmtpSettingsOptions option)
        {
            return (Options & option) == option;
        }

        /// <summary>
        /// Sets or clears only the given bits and leaves the others intact; for example, clearing
        /// UseSSL from 9 gives 9 &amp; ~1 = 8.
        /// </summary>
        private void SetOptionValue(SmtpSettingsOptions option, bool value)
        {
            if (value)
                Options |= option;
            else
                Options = Options & ~option;
        }
    }
}
