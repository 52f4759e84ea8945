/*
 * Describes one child entry of a log link: an action string, a child reference and name, and two
 * Guids, all serialized as XML attributes. Identity rests only on ChildReferenceGuid and
 * ChildGuid, which drive Equals, GetHashCode and the operators. CompareTo orders entries by all
 * five fields, placing deletions before creations. Strings default to empty and Guids to
 * Guid.Empty, so an instance built by the XML serializer has no null fields until something
 * assigns one.
 */
using System;
using System.Xml.Serialization;

using SelroLia.DOCs.Common.Interfaces;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    [Serializable]
    [XmlRoot("LogLinkedObject")]
    [System.Diagnostics.DebuggerDisplay("Ref: {ChildReference}; Name: {ChildName}; Action: {Action}")]
    public class LogLinkedObjectXML : IEquatable<LogLinkedObjectXML>, IComparable<LogLinkedObjectXML>, IInternalStateDump
    {
        [XmlAttribute("Action")]
        public String Action { get; set; } = "";

        [XmlAttribute("ChildReference")]
        public String ChildReference { get; set; } = "";

        [XmlAttribute("ChildReferenceGuid")]
        public Guid ChildReferenceGuid { get; set; } = Guid.Empty;

        [XmlAttribute("ChildName")]
        public String ChildName { get; set; } = "";

        [XmlAttribute("ChildGuid")]
        public Guid ChildGuid { get; set; } = Guid.Empty;

        /// <summary>
        /// XmlSerializer needs this constructor and then fills the properties from the attributes.
        /// </summary>
        public LogLinkedObjectXML()
        {
        }

        public LogLinkedObjectXML(String action, String childReference, Guid childReferenceGuid, String childName, Guid childGuid)
        {
            Action = action;
            ChildReference = childReference;
            ChildReferenceGuid = childReferenceGuid;
            ChildName = childName;
            ChildGuid = childGuid;
        }

        /// <summary>
        /// Shallow copy; every field declared here is a string or a Guid, so changing the clone's
        /// properties leaves the original untouched.
        /// </summary>
        public LogLinkedObjectXML Clone()
        {
            return (LogLinkedObjectXML)MemberwiseClone();
        }

        public virtual String GetDump()
        {
            return $"Type: {GetType().Name}; Action = {Action};" +
                   $"ChildReference = {ChildReference}; ChildReferenceGuid = {ChildReferenceGuid};" +
                   $"ChildName = {ChildName}; ChildGuid = {ChildGuid}";
        }

        public bool Equals(LogLinkedObjectXML other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Action, ChildReference and ChildName are ignored, so two entries with the same Guids
            // but different actions are equal.
            return ChildReferenceGuid == other.ChildReferenceGuid && ChildGuid == other.ChildGuid;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires the exact runtime type, so a derived instance never equals a base instance
            // through this overload.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((LogLinkedObjectXML)obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply by 397 wrap on overflow instead of throwing.
            unchecked
            {
                var hashCode = ChildReferenceGuid.GetHashCode();
                hashCode = (hashCode * 397) ^ ChildGuid.GetHashCode();

                return hashCode;
            }
        }

        /// <summary>
        /// The static object.Equals returns true for two nulls and false for one null, and
        /// otherwise calls the Equals(object) override.
        /// </summary>
        public static Boolean operator ==(LogLinkedObjectXML left, LogLinkedObjectXML right)
        {
            return Equals(left, right);
        }

        public static Boolean operator !=(LogLinkedObjectXML left, LogLinkedObjectXML right)
        {
            return !Equals(left, right);
        }

        public int CompareTo(LogLinkedObjectXML other)
        {
            if (ReferenceEquals(this, other))
            {
                return 0;
            }
            // A null other sorts before any instance.
            if (other is null)
            {
                return 1;
            }

            // Ordinal order would put "CREATE_LINK" before "DELETE_LINK" since 'C' < 'D', so these
            // two cases reverse it and deletions sort first; any other pair of actions falls
            // through to the ordinal comparison.
            if (Action == "DELETE_LINK" && other.Action == "CREATE_LINK")
            {
                return -1;
            }
            if (Action == "CREATE_LINK" && other.Action == "DELETE_LINK")
            {
                return 1;
            }

            var actionsCompareResult = String.Compare(Action, other.Action, StringComparison.Ordinal);
            if (actionsCompareResult != 0)
            {
                return actionsCompareResult;
            }

            // Ties on Action are broken by ChildReference, ChildReferenceGuid, ChildName and
            // ChildGuid in turn, so only entries equal in all five fields compare as 0.
            var childReferenceCompareResult = String.Compare(ChildReference, other.ChildReference, StringComparison.Ordinal);
            if (childReferenceCompareResult != 0)
            {
                return childReferenceCompareResult;
            }

            var childReferenceGuidCompareResult = ChildReferenceGuid.CompareTo(other.ChildReferenceGuid);
            if (childReferenceGuidCompareResult != 0)
            {
                return childReferenceGuidCompareResult;
            }

            var childNameCompareResult = String.Compare(ChildName, other.ChildName, StringComparison.Ordinal);
            if (childNameCompareResult != 0)
            {
                return childNameCompareResult;
            }

            return ChildGuid.CompareTo(other.ChildGuid);
        }
    }
}
