/*
 * Wraps a ReferenceObject as a routing-table entry and hashes it by the object's Guid. Equality is
 * still the base check, which compares Value by reference.
 */
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Processes.Objects
{
    public class ReferenceObjectRoutingTableObject : RoutingTableObject<ReferenceObject>
    {
        public ReferenceObjectRoutingTableObject(ReferenceObject value) : base(value)
        {
        }

        public override int GetHashCode()
        {
            if (Value != null)
            {
                return Value.Guid.GetHashCode();
            }
            return base.GetHashCode();
        }
    }
}
