/*
 * Creates a trigger on AccessGroups, named after that table plus "_AfterDelete", whose body
 * deletes the xAccessRights rows that belong to the removed groups. As a result, access rights do
 * not remain after their group is deleted.
 */
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.ServerResources.Strings;
using Fields = SelroLia.DOCs.DatabaseObjects.Fields;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class CreateAccessGroupsAfterDeleteTriggerAction : SetupAction
	{
		protected override void Run(DatabaseSession session)
		{
			// This select over the trigger's "deleted" rows serves twice: as the key list of the
			// delete's one-of term, and as the trigger's dependent query.
			var selectDeletedAccessGropus = SelectQueryBuilder.Create("deleted", session.Database);
			selectDeletedAccessGropus.AddField(Fields.AccessGroups.PK);

			var deleteAccessGroupsQueryBuilder = DeleteQueryBuilder.Create(SystemTables.xAccessRights.EnumToString(), session.Database).DeleteWithRowLock();

			// Only xAccessRights rows whose AccessGroupID matches a deleted group's primary key
			// are removed.
			deleteAccessGroupsQueryBuilder.Where.AddOneOfTerm(Fields.xAccessRights.AccessGroupID, selectDeletedAccessGropus);
			// An AFTER DELETE trigger: the cleanup runs once the group rows are gone.
			new CreateTriggerQueryBuilder(session.Database,
					SystemTables.AccessGroups.EnumToString(),
					SystemTables.AccessGroups.EnumToString() + "_AfterDelete",
					creationMode: true,
					triggerBody: deleteAccessGroupsQueryBuilder,
					order: TriggerExecutionOrder.After,
					dmlType: TriggerDMLType.Delete,
					dependentQueries: selectDeletedAccessGropus)
				.ExecuteNonQuery();
		}

		public override string ActionComment => Texts.CreateAccessGroupsAfterDeleteTriggerAction;
	}
}
