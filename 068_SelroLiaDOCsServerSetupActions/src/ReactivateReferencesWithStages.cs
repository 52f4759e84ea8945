/*
 * Narrows the base reference-activation selection to parameter groups of the Reference type that
 * support stages; everything else is inherited from ActivateReferencesAction.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Reactivates only references that support stages,
	/// narrowing the base selection.
	/// </summary>
	internal class ReactivateReferencesWithStages : ActivateReferencesAction
	{
		public ReactivateReferencesWithStages(string name = null) : base(name)
		{
		}

		protected override void BuildSelectGroupsQuery(SelectQueryBuilder groupsSelect)
		{
			// The base query is built first, and both terms are added to its Where using the alias
			// "pg", which must name the parameter groups table in that query.
			base.BuildSelectGroupsQuery(groupsSelect);

			groupsSelect.Where.AddTerm("pg", ParameterGroups.Type, "=", (int)SelroLia.DOCs.Data.ParameterGroupType.Reference);
			groupsSelect.Where.AddTerm("pg", ParameterGroups.SupportsStages, "=", 1);
		}

		public override string ActionComment
		{
			get { return Texts.ReactivateReferencesWithStages; }
		}
	}
}
