/*
 * XML shape of an object class's properties as recorded in the structure log.
 * ReferenceClassPropertiesLog wraps an instance and exposes each value read-only. Related classes,
 * groups and stages are referenced by plain int codes, and several settings are kept as raw
 * strings.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Logging
{
    [XmlRoot("ReferenceProperties")]
    public class ReferenceClassPropertiesXml
    {
        internal ReferenceClassPropertiesXml()
        {
        }

        public Guid ClassGuid { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public int BaseClassId { get; set; }

        public string ClassObjectOptions { get; set; }

        public int GroupId { get; set; }

        public string SystemType { get; set; }

        public string PropertiesDisplayType { get; set; }

        public int UniqueIndexId { get; set; }

        public int SchemeId { get; set; }

        public int DefaultStageId { get; set; }

        public int LinkedClassId { get; set; }

        public string Attributes { get; set; }

        public string CanChange { get; set; }

        /// <summary>
        /// With no XmlElement attribute, each Guid list is written as a wrapper element named after
        /// the property, with one child per item. None of the lists is pre-created.
        /// </summary>
        public List<Guid> ParameterGroups { get; set; }

        public List<Guid> ChildObjectClasses { get; set; }

        public List<Guid> MasterObjectClasses { get; set; }

        public string ObjectFormat { get; set; }

        /// <summary>
        /// XmlSerializer writes a byte array as base64 text.
        /// </summary>
        public byte[] Icon { get; set; }
    }
}
