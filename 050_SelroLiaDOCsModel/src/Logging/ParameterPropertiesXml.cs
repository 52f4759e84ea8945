/*
 * XML shape of a parameter's properties: its name, field name, numeric id, Guid, and type and
 * default value as strings, plus its aliases.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Logging
{
    [XmlRoot("ParameterProperties")]
    public class ParameterPropertiesXml
    {
        /// <summary>
        /// XmlElement on a list writes each alias as a repeated Aliases element directly inside the
        /// parent, with no wrapper; the list starts empty.
        /// </summary>
        [XmlElement("Aliases")] 
        public List<ParameterPropertiesAliasXml> Aliases { get; set; } = new List<ParameterPropertiesAliasXml>();
        
        internal ParameterPropertiesXml()
        {
        }

        public string Name { get; set; }

        public string FieldName { get; set; }

        public int Id { get; set; }

        public Guid Guid { get; set; }

        public string ParameterType { get; set; }

        public string ParameterDefaultValue { get; set; }
    }
}
