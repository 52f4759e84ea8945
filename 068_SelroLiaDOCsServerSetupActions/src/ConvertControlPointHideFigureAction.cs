/*
 * Sets the HideFigure parameter of the project management control point parameter group to a
 * boolean CASE expression. Its condition is that the table's HideFigure column equals false. The
 * parameter group tree is loaded under a fixed reference key. The method returns early when that
 * tree is null or empty, or when the group has no HideFigure parameter. No filter terms are added,
 * so the update is not limited to particular rows.
 */
using System;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select.Fields;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class ConvertControlPointHideFigureAction : SetupAction
	{
		protected override void Run(DatabaseSession session)
		{
			ParameterGroupCollection parameterGroupTree = new ParameterGroupsGateway(Database, DefaultSession)
				.GetParameterGroupTree(new GuidKey(0, Keys.ProjectManagementReference), LoadChildParameterGroupsMode.All, true, true);
			// A null or empty tree leaves nothing to convert.
			if (parameterGroupTree == null || !parameterGroupTree.Any())
				return;

			ParameterGroup projectManagementControlPointParameterGroup = parameterGroupTree.Find(SystemParameterGroups.ProjectManagementControlPointParameters);
			ParameterInfo hideFigureParameter = projectManagementControlPointParameterGroup.Parameters.Find(Keys.HideFigureParameter);
			if (hideFigureParameter == null)
				return;

			UpdateQueryBuilder updateQuery = UpdateQueryBuilder.Create(projectManagementControlPointParameterGroup, Database);
			// PostgreSQL compares against the literal false, and other servers compare against the
			// escaped value 0.
			string falseString = Database.DatabaseServer == DatabaseServerType.PostgreSql ? "false" : (string)updateQuery.Escape(0);

			BoolCaseField boolCase = CaseFieldBuilder.BuildBoolCaseTemplate(updateQuery, null, BoolCaseFieldUsedType.Boolean);
			boolCase.Terms.AddTerm(updateQuery.Field("HideFigure"), "=", falseString);

			updateQuery.SetFieldValue(hideFigureParameter, boolCase);

			updateQuery.ExecuteNonQuery(false);
		}

		public override string ActionComment => Strings.Texts.ConvertControlPointHideFigureAction;

		private static class Keys
		{
			// Используем вместо SystemIDs,
			// т.к. его значения устанавливаются в тех же действиях и во время конвертации их ещё не будет существовать
			public static readonly Guid HideFigureParameter = new Guid("b66fa50e-1127-43f0-aae7-dfb85d6280af");
			/// <summary>
			/// This key, paired with 0 in a GuidKey, is the root from which the parameter group
			/// tree is loaded.
			/// </summary>
			public static readonly Guid ProjectManagementReference = new Guid("86ef25d4-f431-4607-be15-f52b551022ff");
		}
	}
}
