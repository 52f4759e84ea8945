/*
 * Copies macro run history rows into the macro run log table with one INSERT ... SELECT. Run
 * builds a select over the history reference group and joins it to users, hosts, the link group
 * between history and macros, and the macros group. It then maps the twelve select columns in
 * order onto twelve log columns. The select list and the insert list pair by position, so both
 * must keep the same order and count.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public sealed class FillMacroRunLogAction : SetupAction
	{
		public FillMacroRunLogAction()
		{
			ActionGuid = new System.Guid("736BB855-9C01-4310-BB56-3A8236CA05EE");
		}

		public override bool Visible => true;

		public override string ActionComment => ServerResources.Strings.Texts.FillMacrosRunLog;

		protected override void Run(DatabaseSession session)
		{
			var parameterGroupsGateway = new ParameterGroupsGateway(Database, DefaultSession);
			// Link-type groups are loaded only to find the one that joins the history reference,
			// as master, to macros, as slave.
			var parameterGroups = parameterGroupsGateway.GetParameterGroups(ParameterGroupType.Link, 0, false, true);
			var historyMacroParameterGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.MacroRunHistoryReference, true);

			var selectBuilder = SelectQueryBuilder.Create(historyMacroParameterGroup, "h", Database);
			var userParameterGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Users, true);
			// These joins are inner joins, so a history row whose User or ClientView has no
			// matching user or host is not copied.
			selectBuilder.AddJoin(userParameterGroup, "u", JoinType.Inner).On.AddTerm("u", Users.s_ObjectID, OperationType.Equal, "h", Field("User"));
			selectBuilder.AddJoin(SystemTables.Hosts, "hs", JoinType.Inner, false).On.AddTerm("hs", Hosts.HostID, OperationType.Equal, "h", Field("ClientView"));

			var macrosParameterGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Macros, true);

			var macroReferenceParameterGroup = parameterGroups.Find((parameterGroup) =>
					parameterGroup.SlaveGroupId == macrosParameterGroup.Key.Id && parameterGroup.MasterGroupId == historyMacroParameterGroup.Key.Id
			);

			selectBuilder.AddJoin(macroReferenceParameterGroup, "l", JoinType.Inner)
				.On.AddTerm("l", LinkSystemFields.MasterID, OperationType.Equal, "h", SystemFields.Id);

			// The macro join uses an AND block, so its condition combines the link's SlaveID match
			// with MainSystemFloatAttribute = 1. Only macros with that value are joined.
			var linkParameterGroupTerm = selectBuilder.AddJoin(macrosParameterGroup, "m", JoinType.Inner)
					.On.AddBlock(LogicalOperatorType.And, "", "");
			linkParameterGroupTerm.AddTerm("l", LinkSystemFields.SlaveID, OperationType.Equal, "m", SystemFields.Id);
			linkParameterGroupTerm.AddTerm("m", SystemFields.MainSystemFloatAttribute, OperationType.Equal, "1");

			// The constant 1 fills EventType for every copied row. By position, the macro's
			// MainSystemFloatAttribute is written as MacroVersion and the history EntryPoint as
			// MacroMethod.
			selectBuilder
				.AddValueField(1, "EventType")
				.AddField("h", Field(SystemFields.RowId))
				.AddField("hs", Field("HostID"))
				.AddField("u", Field(SystemFields.GlobalID))
				.AddField("m", Field(SystemFields.Id))
				.AddField("m", Field(SystemFields.MainSystemFloatAttribute))
				.AddField("m", Field("Name"))
				.AddField("h", Field("EntryPoint"))
				.AddField("h", Field("Duration"))
				.AddField("h", Field("ErrorText"))
				.AddField("h", Field("StartTime"))
				.AddField("h", Field("EndTime"));

			// Each AddInsertField pairs with the select field at the same position. For example,
			// the history RowId becomes MacroRunLog.PK.
			var insertSelectBuilder = InsertSelectQueryBuilder.Create(Table(SystemTables.MacroRunLog), selectBuilder, Database);
			insertSelectBuilder
				.AddInsertField(Field(MacroRunLog.EventType))
				.AddInsertField(Field(MacroRunLog.PK))
				.AddInsertField(Field(MacroRunLog.HostId))
				.AddInsertField(Field(MacroRunLog.UserId))
				.AddInsertField(Field(MacroRunLog.MacroId))
				.AddInsertField(Field(MacroRunLog.MacroVersion))
				.AddInsertField(Field(MacroRunLog.MacroName))
				.AddInsertField(Field(MacroRunLog.MacroMethod))
				.AddInsertField(Field(MacroRunLog.Duration))
				.AddInsertField(Field(MacroRunLog.ErrorText))
				.AddInsertField(Field(MacroRunLog.StartTime))
				.AddInsertField(Field(MacroRunLog.EndTime));

			insertSelectBuilder.ExecuteNonQuery();
		}
	}
}
