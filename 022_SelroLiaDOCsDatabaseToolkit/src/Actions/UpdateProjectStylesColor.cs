/*
 * In the ProjectStyles parameter group, sets two colour parameters, found by fixed ids, to "NULL"
 * on rows where they hold -1. It does nothing when the group is missing and skips any parameter
 * not found in it.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    public class UpdateProjectStylesColor : SetupAction
	{
		public UpdateProjectStylesColor()
		{
		}

		protected override void Run(DatabaseSession session)
		{
			var group = new ParameterGroupsGateway(Database, DefaultSession).GetParameterGroup(SystemParameterGroups.ProjectStyles, true, true);
			if (group == null)
				return;

			var editColorParam = group.Parameters.Find(new Guid("c2302613-096a-408c-9bc5-774f4c001606"));
			// Only rows equal to -1 change; other colour values stay as they are.
			if (editColorParam != null)
				UpdateQueryBuilder.Create(group, Database).SetFieldValue(editColorParam, "NULL").WithTerm(editColorParam, "=", -1, LogicalOperatorType.And).ExecuteNonQuery(false);

			var editBackColorParam = group.Parameters.Find(new Guid("799c669c-d999-4d9e-8e40-e0296abe5cd8"));
			if (editBackColorParam != null)
				UpdateQueryBuilder.Create(group, Database).SetFieldValue(editBackColorParam, "NULL").WithTerm(editBackColorParam, "=", -1, LogicalOperatorType.And).ExecuteNonQuery(false);
		}

		public override bool Visible { get { return false; } }
	}
}
