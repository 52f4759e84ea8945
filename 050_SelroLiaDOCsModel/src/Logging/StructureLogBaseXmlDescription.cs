/*
 * Base XML shape shared by all structure-log payloads: four attributes on the "Reference" root,
 * plus a dump method that derived classes extend.
 */
using System;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Logging.Search;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Logging
{
    /// <summary>
    /// XmlInclude registers each derived payload type. With these in place, an XmlSerializer built
    /// for this base type can write and read derived instances, marking them with an xsi:type
    /// attribute.
    /// </summary>
    [XmlRoot("Reference")]
    [XmlInclude(typeof(ReferenceCreateXmlDescription))]
    [XmlInclude(typeof(ReferenceUpdateXmlDescription))]
    [XmlInclude(typeof(ReferenceDeleteXmlDescription))]
    [XmlInclude(typeof(ReferenceEnableXmlDescription))]
    [XmlInclude(typeof(ReferenceDisableXmlDescription))]
    [XmlInclude(typeof(ReferenceParameterCreateXmlDescription))]
    [XmlInclude(typeof(ReferenceParameterUpdateXmlDescription))]
    [XmlInclude(typeof(ReferenceParameterDeleteXmlDescription))]
    [XmlInclude(typeof(ReferenceClassCreateXmlDescription))]
    [XmlInclude(typeof(ReferenceClassUpdateXmlDescription))]
    [XmlInclude(typeof(ReferenceClassDeleteXmlDescription))]
    [XmlInclude(typeof(ReferenceCreateLinkXmlDescription))]
    [XmlInclude(typeof(ReferenceSetAccessXmlDescription))]
    public class StructureLogBaseXmlDescription
    {
        [XmlAttribute("Action")]
        public String Action { get; set; }
        [XmlAttribute("ReferenceGuid")]
        public Guid ReferenceGuid { get; set; }
        [XmlAttribute("ReferenceCaption")]
        public String ReferenceCaption { get; set; }
        [XmlAttribute("TableName")]
        public String TableName { get; set; }

        /// <summary>
        /// Returns one line. For example, it gives "Type: ReferenceEnableXmlDescription;Action = X;
        /// ReferenceCaption = Y; Guid = ...; TableName = Z"; null strings appear as empty text.
        /// </summary>
        public virtual String GetDump()
        {
            return $"Type: {GetType().Name};" +
                   $"Action = {Action}; ReferenceCaption = {ReferenceCaption}; Guid = {ReferenceGuid}; TableName = {TableName}";
        }
    }
}
