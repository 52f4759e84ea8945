/*
 * Serializable record of one linked child object inside a log entry. It holds the action and the
 * child's folder name, folder guid, name and guid as XML attributes.
 */
using System;
using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;
using SelroLia.DOCs.Common.Interfaces;

namespace SelroLia.DOCs.Model.Logging
{
    [XmlRoot("LogLinkedObject")]
    [DebuggerDisplay("Ref: {ChildReference}; Name: {ChildName}; Action: {Action}")]
    public class LogLinkedObjectXml : IInternalStateDump
    {
        internal LogLinkedObjectXml()
        {
        }

        /// <summary>
        /// A shallow copy is enough: every property is a string or a Guid, so the copy shares no
        /// mutable state with the source.
        /// </summary>
        public LogLinkedObjectXml Clone() => (LogLinkedObjectXml)MemberwiseClone();

        [XmlAttribute("Action")]
        public string Action { get; set; }

        [XmlAttribute("ChildReference")]
        public string ChildReference { get; set; }

        [XmlAttribute("ChildReferenceGuid")]
        public Guid ChildReferenceGuid { get; set; }

        [XmlAttribute("ChildName")]
        public string ChildName { get; set; }

        [XmlAttribute("ChildGuid")]
        public Guid ChildGuid { get; set; }

        public virtual string GetDump()
        {
            return $"Type: {GetType().Name}; Action = {Action};" +
                $"ChildReference = {ChildReference}; ChildReferenceGuid = {ChildReferenceGuid};" +
                $"ChildName = {ChildName}; ChildGuid = {ChildGuid}";
        }

        /// <summary>
        /// The hash combines ChildReference, ChildReferenceGuid, ChildName and ChildGuid but leaves
        /// out Action, so two records that differ only in Action hash the same. A null string adds
        /// 0. Each step multiplies the running value by 397 and XORs in the next field, and the
        /// unchecked block lets overflow wrap instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = ChildReference != null ? ChildReference.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ ChildReferenceGuid.GetHashCode();
                hashCode = (hashCode * 397) ^ (ChildName != null ? ChildName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ ChildGuid.GetHashCode();
                return hashCode;
            }
        }
    }
}
