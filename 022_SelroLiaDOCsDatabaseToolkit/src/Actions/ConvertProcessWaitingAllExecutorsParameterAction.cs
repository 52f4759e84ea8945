/*
 * Sets the waiting-all-executors parameter to false in the agreement parameter group of the
 * procedure reference. Run loads the parameter group tree, finds the group and then the parameter
 * by fixed GUID keys, and issues one update query. If the tree, group or parameter is absent, it
 * returns without writing anything.
 */
using System;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using System.Linq;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class ConvertProcessWaitingAllExecutorsParameterAction : SetupAction
	{
		protected override void Run(DatabaseSession session)
		{
			var parameterGroupsGateway = new ParameterGroupsGateway(Database, DefaultSession);
			var parametersGateway = new ParametersGateway(Database, DefaultSession);
			// The tree is rooted at key (0, ProcedureReference), and all child groups are loaded
			// so that Find can look beyond the root.
			var tree = parameterGroupsGateway.GetParameterGroupTree(new GuidKey(0, Keys.ProcedureReference), LoadChildParameterGroupsMode.All, true);
			// A null or empty tree means there is nothing to convert, so the action ends without
			// an error.
			if (tree == null || !tree.Any())
				return;
			// Both the group and the parameter found inside it are tested for null.
			var agreementGroup = tree.Find(Keys.AgreementGroup);
			if (agreementGroup == null)
				return;
			var waitingAllExecutorsParameter = agreementGroup.Parameters.Find(Keys.WaitingAllExecutorsParameter);
			if (waitingAllExecutorsParameter == null)
				return;
			var updateQuery = UpdateQueryBuilder.Create(agreementGroup, Database);
			// The false value goes through the builder's Escape before it is placed in the query.
			updateQuery.SetFieldValue(waitingAllExecutorsParameter, updateQuery.Escape(false));
			updateQuery.ExecuteNonQuery();

		}

		public override string ToString()
		{
			return Properties.Resources.ConvertWorkflowAction;
		}

		public override string TransactionName => "ConvertWaitingAllExecutorsParameter";

		/// <summary>
		/// These are fixed keys of the looked-up objects; if no object matches a key, the null
		/// checks in Run end the action early.
		/// </summary>
		static class Keys
		{
			public static readonly Guid ProcedureReference = new Guid("61d922d0-4d60-49f1-a6a0-9b6d22d3d8b3");
			public static readonly Guid AgreementGroup = new Guid("c77065e7-a5c1-4066-b951-1320f7ccb1f1");
			public static readonly Guid WaitingAllExecutorsParameter = new Guid("60ccad0d-ee39-4877-a464-a9af8089dc11");
		}
	}
}
