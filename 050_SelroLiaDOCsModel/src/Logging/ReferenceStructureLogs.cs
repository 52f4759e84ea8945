/*
 * Defines the XML payloads that describe structure-log events on a reference: create, update,
 * delete, enable, disable, create link and set access. Each class derives from
 * StructureLogBaseXmlDescription and uses the root element "Reference", so the root name does not
 * tell them apart; the reader must pick the class from the event type. Event-specific data lives
 * in child elements. Create, delete and create link carry a ReferencePropertiesXml snapshot,
 * update carries a PropertiesDiffXmlDescription, and set access carries a list of access objects.
 * Enable and disable carry only the base attributes.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Logging
{
    /// <summary>
    /// Payload for a reference creation. The internal constructor keeps code outside this assembly
    /// from creating instances directly.
    /// </summary>
    [XmlRoot("Reference")]
    public class ReferenceCreateXmlDescription : StructureLogBaseXmlDescription
    {
        internal ReferenceCreateXmlDescription() { }

        /// <summary>
        /// Full snapshot of the new reference's properties, written as the child element
        /// "ReferenceProperties".
        /// </summary>
        [XmlElement("ReferenceProperties")]
        public ReferencePropertiesXml ReferenceProperties { get; set; }
        /// <summary>
        /// Prefixes the base dump with the runtime type name, so the name appears twice. For
        /// example, the result is "Type: ReferenceCreateXmlDescription;" followed by a newline and
        /// then "Base dump: Type: ReferenceCreateXmlDescription;Action = ...".
        /// </summary>
        public override String GetDump()
        {
            String dump = base.GetDump();

            return $"Type: {GetType().Name};{Environment.NewLine}" +
                   $"Base dump: {dump}";
        }
    }

    [XmlRoot("Reference")]
    public class ReferenceUpdateXmlDescription : StructureLogBaseXmlDescription
    {
        internal ReferenceUpdateXmlDescription() { }

        /// <summary>
        /// Holds only the changed properties as a diff, not a full snapshot as the create and
        /// delete payloads do.
        /// </summary>
        [XmlElement("ReferencePropertiesDiff")]
        public PropertiesDiffXmlDescription ReferencePropertiesDiff { get; set; }

        public override String GetDump()
        {
            String dump = base.GetDump();

            return $"Type: {GetType().Name};{Environment.NewLine}" +
                   $"Base dump: {dump}";
        }
    }

    [XmlRoot("Reference")]
    public class ReferenceDeleteXmlDescription : StructureLogBaseXmlDescription
    {
        internal ReferenceDeleteXmlDescription() { }

        /// <summary>
        /// Snapshot of the reference's properties as they were when it was deleted.
        /// </summary>
        [XmlElement("ReferenceProperties")]
        public ReferencePropertiesXml ReferenceProperties { get; set; }

        public override String GetDump()
        {
            String dump = base.GetDump();

            return $"Type: {GetType().Name};{Environment.NewLine}" +
                   $"Base dump: {dump}";
        }
    }

    /// <summary>
    /// Enable and disable payloads add no elements of their own. Everything they record comes from
    /// the base attributes: Action, ReferenceGuid, ReferenceCaption and TableName.
    /// </summary>
    [XmlRoot("Reference")]
    public class ReferenceEnableXmlDescription : StructureLogBaseXmlDescription
    {
        internal ReferenceEnableXmlDescription() { }

        public override String GetDump()
        {
            String dump = base.GetDump();

            return $"Type: {GetType().Name};{Environment.NewLine}" +
                   $"Base dump: {dump}";
        }
    }

    [XmlRoot("Reference")]
    public class ReferenceDisableXmlDescription : StructureLogBaseXmlDescription
    {
        internal ReferenceDisableXmlDescription() { }

        public override String GetDump()
        {
            String dump = base.GetDump();

            return $"Type: {GetType().Name};{Environment.NewLine}" +
                   $"Base dump: {dump}";
        }
    }

    [XmlRoot("Reference")]
    public class ReferenceCreateLinkXmlDescription : StructureLogBaseXmlDescription
    {
        /// <summary>
        /// Payload for creating a link. It stores the same property snapshot as creation, in which
        /// the link-related members of ReferencePropertiesXml apply.
        /// </summary>
        internal ReferenceCreateLinkXmlDescription() { }

        [XmlElement("ReferenceProperties")]
        public ReferencePropertiesXml ReferenceProperties { get; set; }

        public override String GetDump()
        {
            String dump = base.GetDump();

            return $"Type: {GetType().Name};{Environment.NewLine}" +
                   $"Base dump: {dump}";
        }
    }

    [XmlRoot("Reference")]
    public class ReferenceSetAccessXmlDescription : StructureLogBaseXmlDescription
    {
        internal ReferenceSetAccessXmlDescription() { }

        /// <summary>
        /// XmlElement on a list makes XmlSerializer write each item as its own sibling
        /// "AccessObjects" element, without a wrapping element.
        /// </summary>
        [XmlElement("AccessObjects")]
        public List<AccessObjectXmlDescription> AccessObjects { get; set; }

        public override String GetDump()
        {
            String dump = base.GetDump();

            return $"Type: {GetType().Name};{Environment.NewLine}" +
                   $"Base dump: {dump}";
        }
    }

    /// <summary>
    /// Property snapshot of a reference. None of its members carries an XML attribute, so each
    /// property is written as a child element named after the property. Enum members such as
    /// LinkType and SystemType are written by their enum member names.
    /// </summary>
    [XmlRoot("ReferenceProperties")]
    public class ReferencePropertiesXml
    {
        internal ReferencePropertiesXml() { }

        public String Name { get; set; }
        public String TableName { get; set; }
        public Boolean LogData { get; set; }
        public String LogDataTableName { get; set; }
        public Boolean SupportsDesktop { get; set; }
        public String Comment { get; set; }
        public String Type { get; set; }
        public Int32 MasterGroupID { get; set; }
        public Int32 SlaveGroupID { get; set; }
        public Structure.LinkType LinkType { get; set; }
        public Structure.LinkVisibility LinkVisibility { get; set; }
        public String ObjectFormat { get; set; }
        public Structure.ParameterGroupVisibility Visibility { get; set; }
        public Structure.ParameterGroupHierarchyType HierarchyType { get; set; }
        public Structure.GroupActivityStatus ActivityStatus { get; set; }
        public Int32 CheckAccess { get; set; }
        public Boolean SupportsClasses { get; set; }
        public Boolean SupportsRecycleBin { get; set; }
        public Boolean SupportsSystemObjects { get; set; }
        public Boolean SupportsPrototype { get; set; }
        public Boolean SupportsOwner { get; set; }
        public Boolean SupportsRevisions { get; set; }
        public Boolean SupportsExtendedParameters { get; set; }
        public Boolean SupportsOrder { get; set; }
        public Boolean SupportsNomenclature { get; set; }
        public Structure.SystemObjectType SystemType { get; set; }
        public Boolean SupportsSignature { get; set; }
        public Boolean UseAllSignatureTypes { get; set; }
        public Boolean SupportsStages { get; set; }
        public Int32 UniqueIndexId { get; set; }
        public Int32 SchemeId { get; set; }
        public Int32 DefaultStageId { get; set; }
        public Int32 PrivateFolderPrototypeId { get; set; }
        public Boolean DoubleDirectionLink { get; set; }
        public String UserControl { get; set; }
        public String SelectionPath { get; set; }
        public Boolean CanChangeClass { get; set; }
        public Structure.LinkRequired LinkRequired { get; set; }
    }
}
