/*
 * Replaces a stored view GUID with the view's name in one parameter group loaded by a fixed key.
 * Run finds the old GUID parameter and the new name parameter. It fills the name from the Settings
 * row whose Guid equals the stored value. It then deletes the old parameter through a child
 * DeleteParametersFromGroupAction whose Parent is this action.
 */
using System;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using Settings = SelroLia.DOCs.DatabaseObjects.Fields.Settings;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class ConvertViewGuidFieldAction : SetupAction
	{
		public override bool Visible => false;

		protected override void Run(DatabaseSession session)
		{
			var parameterGroupsGateway = new ParameterGroupsGateway(Database, DefaultSession);
			var parameterGroup = parameterGroupsGateway.GetParameterGroup(Keys.AssignmentFolderReference, true, true);
			if (parameterGroup == null)
				return;
			var oldParameter = parameterGroup.Parameters.Find(Keys.OldViewGuidParameter);
			var newParameter = parameterGroup.Parameters.Find(Keys.NewViewNameParameter);
			// A missing group or parameter ends the action without changes, for example when an
			// earlier run already deleted the old parameter.
			if (oldParameter == null || newParameter == null)
				return;
			var alias = Alias(parameterGroup);
			var update = UpdateQueryBuilder.Create(alias, Database);
			update.FromTable = update.Table(parameterGroup, alias);
			update.SetFieldValue(Field(alias, newParameter), Field<SystemTables, Settings>(SystemTables.Settings, Settings.Name));
			// Settings is left outer joined on its Guid against the stored value. This update must
			// run before the deletion below, because it reads the old parameter's column.
			update.AddJoin(update.Table(SystemTables.Settings), JoinType.LeftOuter, "").On.AddTerm(Field<SystemTables, Settings>(SystemTables.Settings, Settings.Guid), "=", Field(alias, oldParameter));
			update.ExecuteNonQuery();

			new DeleteParametersFromGroupAction(parameterGroup.Key.Guid, Keys.OldViewGuidParameter) { Parent = this }.Run();
		}

		private static class Keys
		{
			public static readonly Guid AssignmentFolderReference = new Guid("cb825bbe-a119-4712-a610-e86a59ad1450");
			public static readonly Guid OldViewGuidParameter = new Guid("ab793103-086a-4909-b8e9-e7d1d9830eee");
			public static readonly Guid NewViewNameParameter = new Guid("da0f2359-ba06-4829-81d8-a8af2716712b");
		}
	}
}
