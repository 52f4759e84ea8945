/*
 * Drops the DML trigger that removes access rights when access groups are deleted.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class DropAccessGroupsAfterDeleteTriggerAction : SetupAction
	{
		override protected void Run(DatabaseSession session)
		{
			// Must equal the name the create action builds from the AccessGroups table name plus
			// "_AfterDelete".
			const string триггер = "AccessGroups_AfterDelete";
			new DropTriggerQueryBuilder(session.Database,
					триггер,
					triggerType: TriggerType.DML)
				.ExecuteNonQuery();
		}

		public override bool Visible => false;

		public override string ActionComment => Texts.DropAccessGroupsAfterDeleteTriggerAction;
	}
}
