/*
 * Base entry of a routing table, holding an immutable Value, two flags serialized as XML
 * attributes, an optional Root and a nested SubTable. Equality and hashing follow Value, so the
 * entry can be stored in the HashSet-based RoutingTable.
 */
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Processes.Objects
{
    public class RoutingTableObject
    {
        public RoutingTableObject(object value)
        {
            Value = value;
        }

        [XmlAttribute]
        public bool AllowSubTree { get; set; }

        [XmlAttribute]
        public bool AllowRoot { get; set; }

        public RoutingTableObject Root { get; set; }

        public object Value { get; }

        public RoutingTable SubTable { get; set; }

        public override bool Equals(object obj)
        {
            var rtOther = obj as RoutingTableObject;

            if (rtOther == null)
            {
                // Here obj is not a RoutingTableObject, so the base reference check returns false.
                return base.Equals(obj);
            }

            // Both sides are typed object, so == compares Value references and ignores any
            // overloaded equality.
            return rtOther.Value == Value;
        }

        public override int GetHashCode()
        {
            return Value?.GetHashCode() ?? base.GetHashCode();
        }
    }
}
