/*
 * Class node of the inclusion rules class tree. Its flags tell which kind of rule object a stored
 * class stands for, each by asking whether the class inherits from one of the fixed class keys.
 */
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.References.InclusionRules
{
    public class InclusionRulesType : ClassObject
    {
        internal InclusionRulesType(InclusionRulesTypes owner)
            : base(owner)
        {
        }

        public new InclusionRulesTypes Classes
        {
            get
            {
                return (InclusionRulesTypes)base.Classes;
            }
        }


        /// <summary>
        /// The flags are based on inheritance, so one class may report more than one of them as
        /// true. InclusionRulesReference acts on the first true flag in its own order of checks.
        /// </summary>
        public bool IsInclusionRuleObject
        {
            get
            {
                return IsInherit(InclusionRulesTypes.Keys.InclusionRuleObject);
            }
        }

        public bool IsPositionInclusionRuleObject
        {
            get
            {
                return IsInherit(InclusionRulesTypes.Keys.PositionInclusionRuleObject);
            }
        }

        public bool IsOperationInclusionRuleObject
        {
            get
            {
                return IsInherit(InclusionRulesTypes.Keys.OperationInclusionRuleObject);
            }
        }

        public bool IsTechnologyInclusionRuleObject
        {
            get
            {
                return IsInherit(InclusionRulesTypes.Keys.TechnologyInclusionRuleObject);
            }
        }

        public bool IsProjectElementInclusionRuleObject
        {
            get
            {
                return IsInherit(InclusionRulesTypes.Keys.ProjectElementInclusionRuleObject);
            }
        }

        public bool IsInclusionRuleset
        {
            get
            {
                return IsInherit(InclusionRulesTypes.Keys.InclusionRuleset);
            }
        }
    }
}
