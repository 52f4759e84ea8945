/*
 * Converts stored view references in one parameter group from GUIDs to names. Run finds the group
 * and its old-GUID and new-name parameters by fixed keys. It fills each group row's name parameter
 * from the Settings row whose Guid equals that row's old value. Then it removes the old parameter
 * through a child action.
 */
using System;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.ServerResources.Strings;
using SelroLia.DOCs.ServerSetup.Configuration;
using Settings = SelroLia.DOCs.DatabaseObjects.Fields.Settings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class ConvertViewGuidFieldAction : SetupAction
	{
		/// <summary>
		/// Fixed keys naming the parameter group and the two parameters this conversion reads and
		/// writes.
		/// </summary>
		static class Keys
		{
			public static readonly Guid AssignmentFolderReference = new Guid("{CB825BBE-A119-4712-A610-E86A59AD1450}");
			public static readonly Guid NewViewNameParameter = new Guid("{DA0F2359-BA06-4829-81D8-A8AF2716712B}");
			public static readonly Guid OldViewGuidParameter = new Guid("{AB793103-086A-4909-B8E9-E7D1D9830EEE}");
		}

		public ConvertViewGuidFieldAction()
		{
		}

		protected override void Run(DatabaseSession session)
		{
			ParameterGroupsGateway gateway = new ParameterGroupsGateway(Database, DefaultSession);
			ParameterGroup assignmentFolderReferenceParameterGroup = gateway.GetParameterGroup(Keys.AssignmentFolderReference, true, true, true, true);
			if (assignmentFolderReferenceParameterGroup == null)
				return;

			var oldViewGuidParameterInfo = assignmentFolderReferenceParameterGroup.Parameters.Find(Keys.OldViewGuidParameter);
			var newViewNameParameterInfo = assignmentFolderReferenceParameterGroup.Parameters.Find(Keys.NewViewNameParameter);
			// Ends without changes when the group or either parameter is absent.
			if (oldViewGuidParameterInfo == null || newViewNameParameterInfo == null)
				return;

			var attribute = Alias(assignmentFolderReferenceParameterGroup);
			UpdateQueryBuilder query = UpdateQueryBuilder.Create(attribute, Database);
			query.FromTable = query.Table(assignmentFolderReferenceParameterGroup, attribute);
			query.SetFieldValue(Field(attribute, newViewNameParameterInfo), Field<SystemTables, Settings>(SystemTables.Settings, Settings.Name));
			// Because the join is inner, only rows whose old GUID matches a Settings Guid get a
			// name; other rows keep their current value.
			query.AddJoin(query.Table<SystemTables>(SystemTables.Settings), JoinType.Inner).On.AddTerm(Field<SystemTables, Settings>(SystemTables.Settings, Settings.Guid), "=", Field(attribute, oldViewGuidParameterInfo));
			query.ExecuteNonQuery();

			// Runs only after the update, because the join reads the old parameter.
			new DeleteParametersFromGroupAction(assignmentFolderReferenceParameterGroup.Key.Guid, Keys.OldViewGuidParameter) { Parent = this }.Run();
		}

		public override bool Visible => false;

		public override string ActionComment => Texts.ConvertViewGuidFieldAction;
	}
}
