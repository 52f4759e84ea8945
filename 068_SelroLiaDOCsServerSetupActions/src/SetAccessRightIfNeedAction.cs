/*
 * Adds a missing command permission to every access group of one type. The code queries groups of
 * _accessType left-joined to their row for _accessCommand. Each group whose Enable value reads
 * below zero gets a new row with Enable set to 1 or 0 from _allow. Groups that already have a
 * non-negative Enable value are left unchanged.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	internal class SetAccessRightIfNeedAction : SetupAction
	{
		private readonly AccessCommandType _accessType;
		private readonly AccessCommandId _accessCommand;
		private readonly bool _allow;

		public SetAccessRightIfNeedAction(AccessCommandType accessType, AccessCommandId accessCommand, bool allow)
		{
			_accessType       = accessType;
			_accessCommand    = accessCommand;
			_allow            = allow;
        }

		protected override void Run(DatabaseSession session)
		{
			SetAccessRightIfNeedProcessing(session.Database);
		}

		private void SetAccessRightIfNeedProcessing(DatabaseGateway database)
		{
			var naming = database.Naming;
			var accessGroupCommandsSelect =
				SelectQueryBuilder.Create(SystemTables.AccessGroups, database).AddField(naming.GetFieldName(AccessGroups.PK)).AddField(naming.GetFieldName(AccessGroupCommands.Enable))
				.WithTerm(naming.GetFieldName(AccessGroups.TypeID), "=", (int)_accessType)
				.WhenIsNull(naming.GetFieldName(AccessGroupCommands.Enable));

			// A left outer join keeps groups that have no row for this command, so they still
			// appear in the result.
			var joinTerms = accessGroupCommandsSelect.AddJoin(naming.GetTableName(SystemTables.AccessGroupCommands), JoinType.LeftOuter).On;
			joinTerms.AddTerm(naming.GetFieldName(AccessGroups.PK), "=", naming.GetFieldName(AccessGroupCommands.GroupID));
			// The command condition sits in the join, not the WHERE clause, so groups with rows
			// for other commands are not filtered out.
			joinTerms.AddTerm(naming.GetFieldName(AccessGroupCommands.CommandID), "=", (int)_accessCommand);

			var accessGroupCommandsRecords = accessGroupCommandsSelect.ExecuteListTuple<int, int>();

			foreach (var (groupId, allowValue) in accessGroupCommandsRecords)
			{
				// Only positive group ids with a negative Enable get an insert. Existing
				// non-negative settings are never overwritten.
				if (groupId > 0 && allowValue < 0)
				{
					InsertQueryBuilder.Create(SystemTables.AccessGroupCommands, database).
						SetFieldValue(naming.GetFieldName(AccessGroupCommands.CommandID), (int)_accessCommand).
						SetFieldValue(naming.GetFieldName(AccessGroupCommands.GroupID), groupId).
						SetFieldValue(naming.GetFieldName(AccessGroupCommands.Enable), _allow ? 1 : 0).
						ExecuteNonQuery();
				}
			}
		}

		public override bool Visible => false;

		public override string ActionComment => SelroLia.DOCs.ServerResources.Strings.Texts.SetAccessRightIfNeedAction;
	}
}
