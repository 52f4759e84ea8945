/*
 * Abstract base for the rules attached to term group items. The KnownType list lets the
 * data-contract serializer read each of the three rule kinds wherever a SearchRule is declared.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Search.Rules
{
    [DataContract]
    [KnownType(typeof(GroupingSearchRule))]
    [KnownType(typeof(OrderingSearchRule))]
    [KnownType(typeof(QuantitySearchRule))]
    public abstract class SearchRule : ICloneable
    {
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual Operand Value { get; set; }

        public override string ToString()
        {
            // Throws when Value is null.
            return Value.ToString();
        }

        public virtual object Clone()
        {
            // The base returns the same instance, not a copy. All three rule kinds override this.
            return this;
        }
    }
}
