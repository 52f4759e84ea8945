/*
 * Abstract root of the XML payloads stored with data-log events, holding the action attribute and
 * the user, object and folder elements that every event shares. The XmlInclude list names the
 * derived payload types, so XmlSerializer can map each listed event class onto the same "Object"
 * root. Subclasses override GetDump: each prints its own fields first, then a new line, then this
 * base dump.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using SelroLia.DOCs.Common.Interfaces;

namespace SelroLia.DOCs.Model.Logging
{
    /// <summary>
    /// Every payload class uses the "Object" root, so the root name cannot tell the event kinds
    /// apart; the deserializer chooses the class from the event type instead.
    /// </summary>
    [XmlRoot("Object")]
    [XmlInclude(typeof(ObjectCreateXmlDescription))]
    [XmlInclude(typeof(ObjectUpdateXmlDescription))]
    [XmlInclude(typeof(ObjectDeleteXmlDescription))]
    [XmlInclude(typeof(ObjectCheckInXmlDescription))]
    [XmlInclude(typeof(ObjectCheckOutXmlDescription))]
	[XmlInclude(typeof(ObjectCheckOutUndoXmlDescription))]
    [XmlInclude(typeof(ObjectMoveToRecycleBinXmlDescription))]
    [XmlInclude(typeof(ObjectDeleteFromRecycleBinXmlDescription))]
    [XmlInclude(typeof(ObjectRestoreFromRecycleBinXmlDescription))]
    [XmlInclude(typeof(ObjectCreateLinkXmlDescription))]
    [XmlInclude(typeof(ObjectUpdateLinkXmlDescription))]
    [XmlInclude(typeof(ObjectDeleteLinkXmlDescription))]
    [XmlInclude(typeof(SignatureAddXmlDescription))]
    [XmlInclude(typeof(SignatureUpdateXmlDescription))]
    [XmlInclude(typeof(SignatureDeleteXmlDescription))]
    [XmlInclude(typeof(SignatureSetXmlDescription))]
    [XmlInclude(typeof(SignatureCreateNewVersionXmlDescription))]
    [XmlInclude(typeof(UpdateObjectStageXmlDescription))]
    [XmlInclude(typeof(SetObjectAccessXmlDescription))]
    [XmlInclude(typeof(ClearObjectAccessXmlDescription))]
    [XmlInclude(typeof(ObjectChangeOwnerXmlDescription))]
    public abstract class DataLogBaseXmlDescription : IInternalStateDump
    {
        [XmlAttribute("Action")]
        public string Action { get; set; }

        [XmlElement("User")]
        public UserElement User { get; set; }

        [XmlElement("ReferenceObject")]
        public ReferenceObjectElement ReferenceObject { get; set; }

        [XmlElement("Reference")]
        public ReferenceElement Reference { get; set; }

        /// <summary>
        /// Builds a semicolon-separated summary; the User, ReferenceObject and Reference elements
        /// are printed through their own ToString, so their text depends on those types.
        /// </summary>
        public virtual string GetDump()
        {
            return $"Type: {GetType().Name};" +
                $"Action = {Action};" +
                $"User = {User};" +
                $"ReferenceObject = {ReferenceObject};" +
                $"Reference = {Reference}";
        }
    }
}
