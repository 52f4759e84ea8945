/*
 * Base for the objects stored in the inclusion rules reference. It gives them typed access to the
 * name field and a table of field identifiers, which the reference, the rule set and the rule
 * objects use to build search filters and read parameters.
 */
using System;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Parameters;
namespace SelroLia.DOCs.References.InclusionRules
{
    public class InclusionRuleObjectBase : SpecialReferenceObject<InclusionRulesReference>
    {
        protected InclusionRuleObjectBase(InclusionRulesReference reference) :
            base(reference)
        {
        }

        public StringParameter Name
        {
            get
            {
                // Indexes the object's parameters by field identifier and casts the result, so a
                // parameter of another type under this key makes the cast throw.
                return (StringParameter)this[FieldKeys.Name];
            }
        }

        /// <summary>
        /// Search filters and the parameter indexer find rule fields by these identifiers rather
        /// than by name.
        /// </summary>
        public class FieldKeys
        {
            public static readonly Guid Name = new Guid("f28ac6b5-6df5-48d9-a1f9-cda3d02eacbf");
            public static readonly Guid SourceReference = new Guid("d7ac9351-7485-4c1e-a38a-5f261e185ebd");
            public static readonly Guid SourceType = new Guid("d5020853-c52a-4023-a43d-8757571dd218");
            public static readonly Guid UseInheritTypes = new Guid("d5020853-c52a-4023-a43d-8757571dd218");
            public static readonly Guid ApplicabilityCondition = new Guid("3ba94db4-c0ad-41b3-b455-a8b37e8fdf5a");
            public static readonly Guid RuleElements = new Guid("e9bb64ba-1406-4104-93f4-bbf5c5b7d72a");
            public static readonly Guid AssociatedParameters = new Guid("6cbfdd47-ee73-47c6-815b-d854b92a3a00");
            public static readonly Guid Priotity = new Guid("f30d4e7c-dde0-4b47-96e1-a96f6bb9afc1");
            public static readonly Guid IsActive = new Guid("8b2dc8ef-734e-4264-a260-bc748255c962");
            public static readonly Guid ObjectsList = new Guid("73e8b076-d45c-45d1-bd5b-9d71bb0149f4");
        }
    }
}
