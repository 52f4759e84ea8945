/*
 * Root of a comparison rule tree, with an empty Key and ReferencePath. It only holds child rules,
 * and calling Run on it throws NotImplementedException.
 */
using System;

namespace SelroLia.DOCs.Model.ObjectsComparison.ComparisonRules
{
    public class ComparisonRulesRoot : ComparisonRuleBase
    {
        public ComparisonRulesRoot()
        {
            ReferencePath = string.Empty;
            Key = string.Empty;
        }

        public override IObjectsComparisonNode Run(IObjectNode left, IObjectNode right)
        {
            throw new NotImplementedException();
        }
    }
}
