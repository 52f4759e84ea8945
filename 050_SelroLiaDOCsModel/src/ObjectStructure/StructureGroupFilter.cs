/*
 * A filter for a structure group that is tied to a StructureConfigurationData owner and uses that
 * owner's variables instead of keeping its own. Each constructor rejects a null owner. Clone
 * passes this instance to the base copy constructor and keeps the same owner.
 */
using System;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Configuration.Variables;

namespace SelroLia.DOCs.Model.ObjectStructure
{
    public class StructureGroupFilter : Filter
    {
        public StructureGroupFilter(StructureConfigurationData owner)
            : base(owner.Connection)
        {
            if (owner == null)
                throw new ArgumentNullException(nameof(owner));

            Owner = owner;
        }

        public StructureGroupFilter(StructureConfigurationData owner, Filter filter)
            : base(filter)
        {
            if (owner == null)
                throw new ArgumentNullException(nameof(owner));

            Owner = owner;
        }

        public StructureGroupFilter(StructureConfigurationData owner, Structure.ParameterGroup parameterGroup)
            : base(parameterGroup)
        {
            if (owner == null)
                throw new ArgumentNullException(nameof(owner));

            Owner = owner;
        }

        public StructureConfigurationData Owner { get; private set; }

        /// <summary>
        /// The variables belong to the owner, so they are left out of this filter's serialization.
        /// </summary>
        protected override bool SerializeVariables => false;

        /// <summary>
        /// Reads always go to the owner's current collection, so every clone sharing the owner sees
        /// the same variables.
        /// </summary>
        public override VariableCollection Variables => Owner.Variables;

        public override Filter Clone()
        {
            return new StructureGroupFilter(Owner, this);
        }
    }
}
