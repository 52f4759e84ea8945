/*
 * Holds the custom criterion values stored with a configuration and moves them to and from XML.
 * WriteXml emits one CustomCriteriaValue element per stored value and an optional
 * SelectRevisionsFilterCriteriaValue element, and leaves the enclosing element to the caller.
 * ReadXml expects that enclosing CustomCriteriaValueData element and hands each child's subtree to
 * CustomCriteriaValue.ReadXml.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.References.Configurators;

namespace SelroLia.DOCs.Model.References.Configurators.Criterias
{
    public class CustomCriteriaValueData : IXmlSerializable
    {
        public CustomCriteriaValueData()
        {
        }

        public List<CustomCriteriaValue> CustomCriteriaValues { get; set; } = new List<CustomCriteriaValue>();

        public CustomCriteriaValue SelectRevisionsFilterCriteriaValue { get; set; }

        #region IXmlSerializable

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Leaves the reader untouched when it is not on a CustomCriteriaValueData start tag.
            if (!reader.IsStartElement() || reader.Name != "CustomCriteriaValueData")
                return;

            var connection = reader.GetConnection();
            // Criterion lookups need a server connection; without one the whole element is skipped
            // and both properties keep their current values.
            if (connection == null)
            {
                reader.Skip();
                return;
            }

            reader.ReadStartElement();

            // Accepts a second, nested CustomCriteriaValueData wrapper and steps into it as well.
            if (reader.NodeType == XmlNodeType.Element && reader.IsStartElement() && reader.Name == "CustomCriteriaValueData")
                reader.ReadStartElement();

            while (reader.NodeType != XmlNodeType.EndElement && reader.Name != "CustomCriteriaValueData" && connection != null)
            {
                if (reader.Name == "CustomCriteriaValue")
                {
                    var value = new CustomCriteriaValue(connection);
                    value.ReadXml(reader.ReadSubtree());
                    // A value whose criterion could not be resolved is dropped rather than kept in
                    // the list.
                    if (value.Criteria != null)
                        CustomCriteriaValues.Add(value);
                    // Once the subtree has been read through, this consumes the wrapper's end tag.
                    reader.ReadEndElement();
                }
                else if (reader.Name == "SelectRevisionsFilterCriteriaValue")
                {
                    var value = new CustomCriteriaValue(connection);
                    value.ReadXml(reader.ReadSubtree());
                    // Unlike list entries, this value is kept even when its criterion is not
                    // resolved.
                    SelectRevisionsFilterCriteriaValue = value;
                    reader.ReadEndElement();
                }
            }

            if (reader.Name == "CustomCriteriaValueData")
                reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            if (!CustomCriteriaValues.IsNullOrEmpty())
            {
                foreach (var criteriaValue in CustomCriteriaValues)
                {
                    writer.WriteStartElement("CustomCriteriaValue");
                    criteriaValue.WriteXml(writer);
                    writer.WriteEndElement();
                }
            }

            if (SelectRevisionsFilterCriteriaValue != null)
            {
                writer.WriteStartElement("SelectRevisionsFilterCriteriaValue");
                SelectRevisionsFilterCriteriaValue.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        #endregion
    }
}
