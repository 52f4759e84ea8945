/*
 * A rule set object that picks, among its own child objects, the active project element rules for
 * a given project management type, keeping only those with the highest priority.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.ProjectManagement;

namespace SelroLia.DOCs.References.InclusionRules
{
    public class InclusionRulesetObject : InclusionRuleObjectBase
    {
        internal InclusionRulesetObject(InclusionRulesReference reference)
            : base(reference)
        {
        }

        public IEnumerable<ProjectElementInclusionRuleObject> FindProjectElementRules(ProjectManagementType projectManagementType)
        {
            if (projectManagementType == null)
                throw new ArgumentNullException("projectManagementType");

            // The filter is matched in memory against this object's children, so only rules placed
            // under this rule set are considered.
            var filter = new Filter(Reference.ParameterGroup.ReferenceInfo);
            filter.Terms.AddTerm(Reference.ParameterGroup.OneToOneParameters.Find(FieldKeys.SourceType), ComparisonOperator.Equal, projectManagementType.Guid);
            filter.Terms.AddTerm(Reference.ParameterGroup.SystemParameters.Find(SystemParameterType.Class), ComparisonOperator.IsInheritFrom,
                Reference.ParameterGroup.Classes.Find(InclusionRulesTypes.Keys.ProjectElementInclusionRuleObject)).LogicalOperator = LogicalOperator.And;
            filter.Terms.AddTerm(Reference.ParameterGroup.OneToOneParameters.Find(FieldKeys.IsActive), ComparisonOperator.Equal, true).LogicalOperator = LogicalOperator.And;

            // ToArray evaluates the filter once, so the Max and the later Where work on the same
            // set.
            var resultRules = Children.Where(x => filter.Match(x)).OfType<ProjectElementInclusionRuleObject>().ToArray();
            if (resultRules.Any())
            {
                // Every rule sharing the top priority is returned: for priorities 2, 7 and 7, the
                // two rules at 7 come back. No per-object match is applied here.
                var maxPriority = resultRules.Max(o => o.Priotity.Value);
                return resultRules.Where(o => o.Priotity.Value == maxPriority);
            }

            return Enumerable.Empty<ProjectElementInclusionRuleObject>();
        }
    }
}
