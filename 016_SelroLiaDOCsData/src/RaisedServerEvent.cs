/*
 * Describes a fired server event: its handler Guid, object id, date and an EventArgs string. That
 * string holds XML shaped as an ExtendedInfo root with one ChangedLinkInfo element per link group.
 * The Group, Added and Removed values sit in attributes, with the id lists joined by ';'.
 * SerializeExtendedInfo builds that text from a list, and DeserializeExtendedInfo, used by
 * GetChangedLinks, turns it back into ChangedLinkInfo objects. ChangedLinkInfo reads and writes
 * its own attributes through IXmlSerializable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data
{
    [DataContract]
    public class RaisedServerEvent
    {
        #region Свойства

        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual int Id
        {
            get;
            set;
        }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual Guid Handler
        {
            get;
            set;
        }

        [DataMember(Order = 3, EmitDefaultValue = false)]
        public virtual int Object
        {
            get;
            set;
        }

        [DataMember(Order = 4, EmitDefaultValue = false)]
        public virtual DateTime? Date
        {
            get;
            set;
        }

        [DataMember(Order = 5, EmitDefaultValue = false)]
        public virtual string EventArgs
        {
            get;
            set;
        }

        /// <summary>
        /// Parses EventArgs again on every call and returns a new list, or null when EventArgs is
        /// null or empty.
        /// </summary>
        public List<ChangedLinkInfo> GetChangedLinks()
        {
            return DeserializeExtendedInfo(EventArgs);
        }
        #endregion

        #region Сериализация / Десериализация EventArgs.ExtendedInfo

        /// <summary>
        /// The list must not be null because it is enumerated directly. ToString runs after the
        /// using block disposes the writer, which flushes the closing tags into the builder first.
        /// </summary>
        public static string SerializeExtendedInfo(List<ChangedLinkInfo> changedLinks)
        {
            StringBuilder stringBuilder = new StringBuilder();

            using (XmlWriter writer = XmlWriter.Create(stringBuilder))
            {
                writer.WriteStartElement("ExtendedInfo");

                foreach (ChangedLinkInfo changedLinkInfo in changedLinks)
                {
                    writer.WriteStartElement("ChangedLinkInfo");
                    changedLinkInfo.WriteXml(writer);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }

            return stringBuilder.ToString();
        }

        public static List<ChangedLinkInfo> DeserializeExtendedInfo(string extendedInfo)
        {
            // Empty input gives null, not an empty list, so callers must handle both results.
            if (string.IsNullOrEmpty(extendedInfo)) return null;

            List<ChangedLinkInfo> changedLinks = new List<ChangedLinkInfo>();

            using (StringReader stringReader = new StringReader(extendedInfo))
            using (XmlReader reader = XmlReader.Create(stringReader))
            {
                // Every element in the document is checked, however deeply it is nested. The root
                // and any other names are skipped, and only ChangedLinkInfo elements are read.
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.Name)
                        {
                            case "ChangedLinkInfo":
                                ChangedLinkInfo changedLink = new ChangedLinkInfo();
                                // ReadXml reads only attributes and does not move the reader, so
                                // the loop's next Read continues from this element.
                                changedLink.ReadXml(reader);
                                changedLinks.Add(changedLink);
                                break;
                        }
                    }
                }
            }

            return changedLinks;
        }

        #endregion
    }

    [DataContract]
    public class ChangedLinkInfo : System.Xml.Serialization.IXmlSerializable
    {
        #region Свойства

        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual int GroupId
        {
            get;
            set;
        }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual List<int> Added
        {
            get;
            set;
        }

        [DataMember(Order = 3, EmitDefaultValue = false)]
        public virtual List<int> Removed
        {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// Returning null is allowed by IXmlSerializable when no schema is supplied.
        /// </summary>
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // The GetIntAttribute helper is called with 0 as the fallback for Group.
            GroupId = reader.GetIntAttribute("Group", 0);

            string addedAttr = reader.GetAttribute("Added");
            if (!string.IsNullOrEmpty(addedAttr))
            {
                // Entries that do not parse become 0, and Distinct keeps the first occurrence of
                // each value, so "3;x;3;5" gives [3, 0, 5]. When the attribute is missing or
                // empty, Added keeps its current value.
                Added = addedAttr.Split(new[] { ';' }).Select(str => { int id; return int.TryParse(str, out id) ? id : 0; }).Distinct().ToList();
            }

            string removedAttr = reader.GetAttribute("Removed");
            if (!string.IsNullOrEmpty(removedAttr))
            {
                Removed = removedAttr.Split(new[] { ';' }).Select(str => { int id; return int.TryParse(str, out id) ? id : 0; }).Distinct().ToList();
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // Group is always written, even when it is 0. Empty id lists are left out, so an empty
            // list reads back as null.
            writer.WriteAttributeString("Group", GroupId.ToString());

            if (!Added.IsNullOrEmpty())
            {
                writer.WriteAttributeString("Added", string.Join(";", Added));
            }

            if (!Removed.IsNullOrEmpty())
            {
                writer.WriteAttributeString("Removed", string.Join(";", Removed));
            }
        }
    }
}
