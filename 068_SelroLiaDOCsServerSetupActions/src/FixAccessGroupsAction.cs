/*
 * Adds an enabled ObjectEdit command row to every object-type access group that lacks one.
 * GetAccessGroupsWithoutCommand finds those group ids with an anti-join, and
 * BuildCreateAccessCommandQuery makes one insert per id. Run queues all the inserts in a batch
 * that executes once at the end.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class FixAccessGroupsAction : SetupAction
	{
		protected override void Run(DatabaseSession session)
		{
			var accessTypeId = AccessTypeID.Object;
			var commandID = AccessCommandId.ObjectEdit;

			var batch = new Batch(session.Database);
			var accessGroupIds = GetAccessGroupsWithoutCommand(session.Database, accessTypeId, commandID);
			accessGroupIds.ForEach((groupId) =>
			{
				var createAccessCommandQuery = BuildCreateAccessCommandQuery(session.Database, groupId, commandID, true);
				batch.AddQuery(createAccessCommandQuery);
			});

			// Nothing reaches the database until Execute runs, so all the inserts are sent
			// together.
			batch.Execute();
		}

		public override bool Visible => false;

		public override string ActionComment => Strings.Texts.CopySettingsAction;

		private static List<int> GetAccessGroupsWithoutCommand(DatabaseGateway database, AccessTypeID accessTypeID, AccessCommandId commandId)
		{
			string accessGroupsSystemTable = AliasBuilder.BuildForEnumTable(SystemTables.AccessGroups);
			string accessGroupCommandsSystemTable = AliasBuilder.BuildForEnumTable(SystemTables.AccessGroupCommands);

			var naming = database.Naming;

			// The CommandID IS NULL term keeps only groups for which the left join found no row,
			// that is, groups that lack this command.
			var queryBuilder = SelectQueryBuilder
				.Create(SystemTables.AccessGroups, accessGroupsSystemTable, database)
				.AddField(AccessGroups.PK)
				.WithTerm(AccessGroups.TypeID, OperationType.Equal, (int) accessTypeID)
				.WithTerm(AccessGroupCommands.CommandID, OperationType.Is, database.ValuesManager.NullValueString);

			// The left outer join matches on both group id and command id. Matching on group id
			// alone would give any group holding some other command a non-null CommandID, and that
			// group would be excluded.
			TermBlock blockTerm = queryBuilder.AddJoin(
					SystemTables.AccessGroupCommands,
					accessGroupCommandsSystemTable,
					JoinType.LeftOuter,
					false
				).On;

			blockTerm.AddTerm(
				naming.GetFieldName(accessGroupsSystemTable, AccessGroups.PK),
				OperationType.Equal,
				naming.GetFieldName(accessGroupCommandsSystemTable, AccessGroupCommands.GroupID));

			blockTerm.AddTerm(
				naming.GetFieldName(accessGroupCommandsSystemTable, AccessGroupCommands.CommandID),
				OperationType.Equal,
				(int) commandId);

			return queryBuilder.Get<List<int>>(false);
		}

		/// <summary>
		/// Builds an insert of one AccessGroupCommands row but does not run it; enable is stored as
		/// 1 or 0.
		/// </summary>
		private static InsertQueryBuilder BuildCreateAccessCommandQuery(DatabaseGateway database, int accessGroupId, AccessCommandId commandId, bool enable)
		{
			var result = InsertQueryBuilder.Create(SystemTables.AccessGroupCommands, database);
			result.SetFieldValue(AccessGroupCommands.GroupID, accessGroupId);
			result.SetFieldValue(AccessGroupCommands.CommandID, (int) commandId);
			result.SetFieldValue(AccessGroupCommands.Enable, enable ? 1 : 0);

			return result;
		}
	}
}
