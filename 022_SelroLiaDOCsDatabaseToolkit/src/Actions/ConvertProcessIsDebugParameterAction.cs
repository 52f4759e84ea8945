/*
 * Migrates the IsDebug value from an old numeric parameter to a new boolean parameter on the
 * master group of a group tree loaded by a fixed key, then drops the old parameter. Run finds both
 * parameters and maps 0 to false and 1 to true with two filtered updates. It then deletes the old
 * parameter's info while the reference's activity status is set to false, and sets it back to true
 * afterwards.
 */
using System;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using System.Linq;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class ConvertProcessIsDebugParameterAction : SetupAction
	{
		protected override void Run(DatabaseSession session)
		{
			var parameterGroupsGateway = new ParameterGroupsGateway(Database, DefaultSession);
			var parametersGateway = new ParametersGateway(Database, DefaultSession);
			var tree = parameterGroupsGateway.GetParameterGroupTree(new GuidKey(0, Keys.ProcedureReference), LoadChildParameterGroupsMode.All, true);
			// With no tree, or an empty one, there is nothing to convert and the action ends
			// without changes.
			if (tree == null || !tree.Any())
				return;
			var referenceGroup = tree.GetMasterGroup();
			var oldParameter = referenceGroup.Parameters.Find(Keys.OldIsDebugParameter);
			var newParameter = referenceGroup.Parameters.Find(Keys.NewIsDebugParameter);
			// Both parameters must exist. If either is gone, for example because an earlier run
			// already deleted the old one, nothing is changed.
			if (oldParameter == null || newParameter == null)
				return;
			var updateQuery = UpdateQueryBuilder.Create(referenceGroup, Database);
			updateQuery.Where.AddTerm(oldParameter, "=", 0);
			updateQuery.SetFieldValue(newParameter, updateQuery.Escape(false));
			updateQuery.ExecuteNonQuery();

			updateQuery = UpdateQueryBuilder.Create(referenceGroup, Database);
			updateQuery.Where.AddTerm(oldParameter, "=", 1);
			updateQuery.SetFieldValue(newParameter, updateQuery.Escape(true));
			updateQuery.ExecuteNonQuery();

			// The old parameter is deleted only after both updates, because they read its column.
			// Rows holding any value other than 0 or 1 keep the new parameter's prior value.
			parameterGroupsGateway.SetReferenceActivityStatus(referenceGroup.Key.Id, false);
			parametersGateway.DeleteParameterInfo(oldParameter.Key.Id);
			parameterGroupsGateway.SetReferenceActivityStatus(referenceGroup.Key.Id, true);
		}

		public override string ToString()
		{
			return Properties.Resources.ConvertWorkflowAction;
		}

		public override string TransactionName => "ConvertProcessIsDebugParameter";

		static class Keys
		{
			public static readonly Guid ProcedureReference = new Guid("61d922d0-4d60-49f1-a6a0-9b6d22d3d8b3");
			public static readonly Guid OldIsDebugParameter = new Guid("f59b509d-60ad-461e-a281-4cddcfd579e6");
			public static readonly Guid NewIsDebugParameter = new Guid("a3d0b63e-9a6e-4128-98c8-3f35cb7c1bb0");
		}
	}
}
