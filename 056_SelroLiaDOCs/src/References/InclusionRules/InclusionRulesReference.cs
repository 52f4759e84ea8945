/*
 * Finds inclusion rules for a given object and maps each stored class to its rule object type.
 * FindRules builds a filter on the objects list or the source reference, plus an optional class
 * and the active flag. It then walks the priorities from highest down and returns the matching
 * rules of the first priority that has any. FindProjectElementRules picks a rule set by
 * identifier, or any rule set when none is given, and lets that rule set choose its rules. The
 * nested factory builds the reference and its class tree from a parameter group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.ProjectManagement;

namespace SelroLia.DOCs.References.InclusionRules
{
    public class InclusionRulesReference : SpecialReference<InclusionRuleObjectBase>
    {
        public IEnumerable<InclusionRuleObject> FindRules(ReferenceObject referenceObject, Guid rulesetId, InclusionRulesType classObject = null)
        {
            if (referenceObject == null)
                throw new ArgumentNullException("referenceObject");

            Find(rulesetId);

            var filter = new Filter(ParameterGroup.ReferenceInfo);

            // For an object in a slave one-to-many table, the filter keeps rules whose objects
            // list text ends with that table's group identifier in square brackets. Otherwise it
            // keeps rules whose source reference equals the object's reference group identifier.
            if (referenceObject.Reference.IsSlave && referenceObject.Reference.LinkInfo.IsTableOneToMany == true)
            {
                filter.Terms.AddTerm(ParameterGroup.OneToOneParameters.Find(InclusionRuleObjectBase.FieldKeys.ObjectsList),
                    ComparisonOperator.EndsWithSubstring, $"[{referenceObject.Reference.ParameterGroup.Guid}]");
            }
            else
            {
                filter.Terms.AddTerm(ParameterGroup.OneToOneParameters.Find(InclusionRuleObjectBase.FieldKeys.SourceReference), ComparisonOperator.Equal,
                    referenceObject.Reference.ParameterGroup.Guid);
            }
            // The class term narrows results to one rule class and its descendants. With a null
            // class, rules of every class pass this step.
            if (classObject != null)
            {
                filter.Terms.AddTerm(ParameterGroup.SystemParameters.Find(SystemParameterType.Class), ComparisonOperator.IsInheritFrom,
                    classObject).LogicalOperator = LogicalOperator.And;
            }
            filter.Terms.AddTerm(ParameterGroup.OneToOneParameters.Find(InclusionRuleObjectBase.FieldKeys.IsActive), ComparisonOperator.Equal, true).LogicalOperator = LogicalOperator.And;

            // Only InclusionRuleObject instances are kept, so rule set objects that pass the
            // filter drop out here.
            var rules = Find(filter).OfType<InclusionRuleObject>();
            if (rules.Any())
            {
                // Priorities are tried from highest to lowest, and the first level where any rule
                // matches the object wins. For example, with active rules at 5, 3 and 1, if no
                // priority 5 rule matches but two priority 3 rules do, those two are returned and
                // priority 1 is never checked.
                foreach (var priority in rules.Select(o=>o.Priotity.Value).Distinct().OrderByDescending(p=>p))
                {
                    var results = rules.Where(o=>o.Priotity.Value == priority);
                    if (results.Any(o => o.Match(referenceObject)))
                    {
                        return results.Where(o => o.Match(referenceObject));
                    }
                }
            }
            
            // Reached when no rule passed the filter or none matched at any priority.
            return Enumerable.Empty<InclusionRuleObject>();
        }

        public IEnumerable<ProjectElementInclusionRuleObject> FindProjectElementRules(ProjectManagementType projectManagementType, Guid rulesetId)
        {
            if (projectManagementType == null)
                throw new ArgumentNullException("projectManagementType");

            InclusionRulesetObject rulesetObject =null;
            // A default identifier means no rule set was named, so whichever object FindOne
            // returns among those inheriting the rule set class is used.
            if(rulesetId != default)
                rulesetObject = Find(rulesetId) as InclusionRulesetObject;
            else
                rulesetObject = FindOne(ParameterGroup[SystemParameterType.Class],
                    ComparisonOperator.IsInheritFrom, Classes.InclusionRuleSet) as InclusionRulesetObject;

            if(rulesetObject != null)
                return rulesetObject.FindProjectElementRules(projectManagementType);

            return Enumerable.Empty<ProjectElementInclusionRuleObject>();
        }

        public IEnumerable<InclusionRulesetObject> GetAllRulesets()
        {
            var filter = new Filter(ParameterGroup.ReferenceInfo);
            filter.Terms.AddTerm(ParameterGroup.SystemParameters.Find(SystemParameterType.Class), ComparisonOperator.IsInheritFrom,
                    ParameterGroup.Classes.Find(InclusionRulesTypes.Keys.InclusionRuleset));

            return Find(filter).OfType<InclusionRulesetObject>();
        }

        public InclusionRulesReference(ServerConnection connection)
            : base(connection, ReferenceId)
        {
        }

        private InclusionRulesReference(ParameterGroup masterGroup)
            : base(masterGroup)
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
        /// Checks run in a fixed order and the first true flag decides the object type, so a class
        /// inheriting several rule keys gets the type listed first. Any other rules class falls
        /// back to InclusionRuleObject, and a class that is not an InclusionRulesType yields null.
        /// </summary>
        protected override InclusionRuleObjectBase CreateReferenceObjectForClass(ClassObject classObject)
        {
            var rulesType = classObject as InclusionRulesType;
            if (rulesType == null)
                return null;

            if (rulesType.IsProjectElementInclusionRuleObject)
                return new ProjectElementInclusionRuleObject(this);
            if (rulesType.IsTechnologyInclusionRuleObject)
                return new TechnologyInclusionRuleObject(this);
            if (rulesType.IsOperationInclusionRuleObject)
                return new OperationInclusionRuleObject(this);
            if (rulesType.IsPositionInclusionRuleObject)
                return new PositionInclusionRuleObject(this);
            if(rulesType.IsInclusionRuleset)
                return new InclusionRulesetObject(this);
            if (rulesType.IsInclusionRuleObject)
                return new InclusionRuleObject(this);

            return new InclusionRuleObject(this);
        }

        /// <summary>
        /// Builds the reference and its class tree around a given master parameter group. The
        /// internal constructor keeps creation of the factory inside this assembly.
        /// </summary>
        public class Factory : SpecialReferenceFactory<InclusionRulesReference, InclusionRulesTypes>
        {
            internal Factory()
            { }

            public override InclusionRulesReference CreateReference(ParameterGroup masterGroup)
            {
                return new InclusionRulesReference(masterGroup);
            }

            public override InclusionRulesTypes CreateClassTree(ParameterGroup masterGroup)
            {
                return new InclusionRulesTypes(masterGroup);
            }
        }

        public static readonly Guid ReferenceId = new Guid("84c51d0b-3700-409b-9b81-912b548cbadf");
    }
}
