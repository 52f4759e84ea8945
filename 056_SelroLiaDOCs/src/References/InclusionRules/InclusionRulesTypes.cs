/*
 * Class tree of the inclusion rules reference. It creates an InclusionRulesType for every class it
 * loads and exposes the six fixed rule classes by their keys. The reference and the rule set use
 * these keys in search filters, and the class nodes use them to report which kind of rule a class
 * is.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.InclusionRules
{
    public class InclusionRulesTypes : SpecialClassTree<InclusionRulesType>
    {
        internal InclusionRulesTypes(ParameterGroup group)
            : base(group)
        {
        }

        /// <summary>
        /// Each of these properties looks its class up by key on every access rather than caching
        /// it.
        /// </summary>
        public InclusionRulesType InclusionRuleObject
        {
            get
            {
                return Find(Keys.InclusionRuleObject);
            }
        }

        public InclusionRulesType PositionInclusionRuleObject
        {
            get
            {
                return Find(Keys.PositionInclusionRuleObject);
            }
        }

        public InclusionRulesType OperationInclusionRuleObject
        {
            get
            {
                return Find(Keys.OperationInclusionRuleObject);
            }
        }

        public InclusionRulesType TechnologyInclusionRuleObject
        {
            get
            {
                return Find(Keys.TechnologyInclusionRuleObject);
            }
        }

        public InclusionRulesType ProjectElementInclusionRuleObject
        {
            get
            {
                return Find(Keys.ProjectElementInclusionRuleObject);
            }
        }
        public InclusionRulesType InclusionRuleSet
        {
            get
            {
                return Find(Keys.InclusionRuleset);
            }
        }

        /// <summary>
        /// Every class in this tree gets the same node type whatever its identifier. The kind of
        /// rule is told apart later through the inheritance flags.
        /// </summary>
        protected override InclusionRulesType CreateClassObject(Guid classGuid)
        {
            return new InclusionRulesType(this);
        }

        /// <summary>
        /// Fixed class identifiers shared by the type flags, the lookups above and the search
        /// filters in the reference and the rule set.
        /// </summary>
        public class Keys
        {
            public static readonly Guid InclusionRuleObject = new Guid("7eb77fc1-35c3-442b-9fcf-d27f7c695161");
            public static readonly Guid PositionInclusionRuleObject = new Guid("43e50417-ceda-42b2-b294-332527ea4ffe");
            public static readonly Guid OperationInclusionRuleObject = new Guid("ec2a6ac3-cf00-4808-946b-5bdcb1d964c3");
            public static readonly Guid TechnologyInclusionRuleObject = new Guid("a90984eb-ff18-4ea5-a769-675c4e6a1951");
            public static readonly Guid ProjectElementInclusionRuleObject = new Guid("5f703952-d268-49c5-bcb8-826d30e08c74");
            public static readonly Guid InclusionRuleset = new Guid("6fc4a254-91d1-4740-b829-480a5b9dba2a");
        }
    }
}
