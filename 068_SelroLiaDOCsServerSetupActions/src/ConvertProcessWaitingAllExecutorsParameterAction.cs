/*
 * Sets the waiting-all-executors parameter of the agreement procedure group to false, as a setup
 * step. Run loads the group tree of the procedure reference, finds the agreement group in it and
 * then the parameter inside that group, all by fixed GUIDs. If the tree is empty or either lookup
 * fails, it returns without changing anything. The update adds no term, so its rows are not
 * narrowed to particular records.
 */
using System;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Resources;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class ConvertProcessWaitingAllExecutorsParameterAction : SetupAction
	{
		/// <summary>
		/// Fixed GUIDs for the reference, the group and the parameter that Run looks up.
		/// </summary>
		private static class Keys
		{
			public static readonly Guid AgreementGroup = new Guid("c77065e7-a5c1-4066-b951-1320f7ccb1f1");
			public static readonly Guid ProcedureReference = new Guid("61d922d0-4d60-49f1-a6a0-9b6d22d3d8b3");
			public static readonly Guid WaitingAllExecutorsParameter = new Guid("60ccad0d-ee39-4877-a464-a9af8089dc11");
		}
		
		public ConvertProcessWaitingAllExecutorsParameterAction()
		{
		}

		protected override void Run(DatabaseSession session)
		{
			ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(Database, DefaultSession);
			
			// The tree is loaded with every child group (LoadChildParameterGroupsMode.All), so the
			// agreement group is found even when it is nested below the top level.
			ParameterGroupCollection parameterGroups = parameterGroupsGateway.GetParameterGroupTree(new GuidKey(0, Keys.ProcedureReference), LoadChildParameterGroupsMode.All, true, true);
			if (parameterGroups is null || !parameterGroups.Any())
			{
				return;
			}
			
			ParameterGroup agreementProcedureParameterGroup = parameterGroups.Find(Keys.AgreementGroup);
			if (agreementProcedureParameterGroup is null)
			{
				return;
			}
			
			ParameterInfo waitingAllExecutors = agreementProcedureParameterGroup.Parameters.Find(Keys.WaitingAllExecutorsParameter);
			if (waitingAllExecutors is null)
			{
				return;
			}
			
			// The update is built on the agreement group and only its one field is set;
			// Escape(false) passes the value through the builder instead of as raw text.
			UpdateQueryBuilder updateQueryBuilder = UpdateQueryBuilder.Create(agreementProcedureParameterGroup, Database);
			updateQueryBuilder.SetFieldValue(waitingAllExecutors, updateQueryBuilder.Escape(false));
			updateQueryBuilder.ExecuteNonQuery();
		}
		
		public override string ActionComment => Strings.Texts.ConvertWorkflowAction;
		
		/// <summary>
		/// Fixed name under which this action's transaction runs.
		/// </summary>
		public override string TransactionName => "ConvertWaitingAllExecutorsParameter";
	}
}
