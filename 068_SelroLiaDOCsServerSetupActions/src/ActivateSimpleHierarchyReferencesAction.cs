/*
 * Narrows the parent action's group selection: the base filter HierarchyType <> 0 is kept and
 * HierarchyType = 1 is added.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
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
            // The literal "pg" must match the base class alias.
            groupsSelect.Where.AddTerm("pg", ParameterGroups.HierarchyType, "=", 1);
		}

		public override string ActionComment => Texts.ActivateSimpleHierarchyReferencesAction;
	}
}
