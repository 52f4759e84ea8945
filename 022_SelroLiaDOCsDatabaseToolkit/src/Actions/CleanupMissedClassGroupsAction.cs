/*
 * Deletes ClassGroups rows whose GroupGuid matches no Guid in ParameterGroups, removing
 * class-group entries for groups that no longer exist.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class CleanupMissedClassGroupsAction : SetupAction
	{
		public CleanupMissedClassGroupsAction()
		{
		}

		protected override void Run(DatabaseSession session)
		{
			var signaturesTypeSubSelect = SelectQueryBuilder.Create(SystemTables.ParameterGroups, session.Database);
			signaturesTypeSubSelect.AddField<Fields.ParameterGroups>(Fields.ParameterGroups.Guid);

			var deleteQuery = DeleteQueryBuilder.Create(SystemTables.ClassGroups, session.Database);
			// Setting Not on the IN term turns it into NOT IN over the subselect of existing group
			// GUIDs.
			deleteQuery.Where.AddOneOfTerm(Fields.ClassGroups.GroupGuid, signaturesTypeSubSelect).Not = true;

			deleteQuery.ExecuteNonQuery();
		}

		public override bool Visible { get { return false; } }
	}
}
