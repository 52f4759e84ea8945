/*
 * Narrows reference re-activation to parameter groups of simple hierarchy type. The base filter on
 * reference type is kept, and a hierarchy-type term is added against the same "pg" alias.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    public class ActivateSimpleHierarchyReferencesAction : ActivateReferencesAction
    {
        public ActivateSimpleHierarchyReferencesAction(string name = null)
            : base(name)
        {
        }

        protected override void BuildSelectGroupsQuery(SelectQueryBuilder groupsSelect)
        {
            base.BuildSelectGroupsQuery(groupsSelect);
            // `HierarchyType` = Simple
            groupsSelect.Where.AddTerm("pg", ParameterGroups.HierarchyType, "=", (int)SelroLia.DOCs.Data.ParameterGroupHierarchyType.Simple);
        }
    }
}
