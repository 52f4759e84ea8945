/*
 * Relation rule for search-query links. Its AddToLoadSettings adds nothing, so such links put
 * nothing extra into the load settings.
 */
using System;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.ObjectsComparison.ComparisonRules
{
    [Serializable]
    public class ConditionRelationRule : RelationRule
    {
        internal override void AddToLoadSettings(LoadSettings loadSettings, ParameterGroup parameterGroup)
        {
        }
    }
}
