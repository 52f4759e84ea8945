/*
 * Moves a workflow debug flag from an old parameter to a new one inside the procedure reference's
 * master parameter group. Run loads the reference's group tree and finds both parameters in the
 * master group. It then issues two bulk updates that map old values 0 and 1 to false and true on
 * the new parameter. Finally it deletes the old parameter while the reference is switched
 * inactive. An empty tree or a missing parameter ends the run with no change, so once the old
 * parameter is deleted a later run does nothing.
 */
using System;
using System.Linq;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class ConvertProcessIsDebugParameterAction : SetupAction
	{
		private static class Keys
		{
			/// <summary>
			/// Both debug parameters must be found in the master group, not in a child group, for
			/// any conversion to happen.
			/// </summary>
			public static readonly Guid NewIsDebugParameter = new Guid("a3d0b63e-9a6e-4128-98c8-3f35cb7c1bb0");
			public static readonly Guid OldIsDebugParameter = new Guid("f59b509d-60ad-461e-a281-4cddcfd579e6");
			public static readonly Guid ProcedureReference = new Guid("61d922d0-4d60-49f1-a6a0-9b6d22d3d8b3");
		}

		public ConvertProcessIsDebugParameterAction()
		{
		}

		protected override void Run(DatabaseSession session)
		{
			ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(Database, DefaultSession);
			ParametersGateway parametersGateway = new ParametersGateway(Database, DefaultSession);
			
			ParameterGroupCollection parameterGroups = parameterGroupsGateway.GetParameterGroupTree(new GuidKey(0, Keys.ProcedureReference), LoadChildParameterGroupsMode.All, true, true);
			if (parameterGroups is null || !parameterGroups.Any())
			{
				return;
			}
			
			ParameterGroup workflowParameterGroup = parameterGroups.GetMasterGroup();
			
			ParameterInfo oldIsDebugParameter = workflowParameterGroup.Parameters.Find(Keys.OldIsDebugParameter);
			ParameterInfo newIsDebugParameter = workflowParameterGroup.Parameters.Find(Keys.NewIsDebugParameter);
			if (oldIsDebugParameter is null || newIsDebugParameter is null)
			{
				return;
			}
			
			UpdateQueryBuilder updateQueryBuilder = UpdateQueryBuilder.Create(workflowParameterGroup, Database);
			// Rows whose old value is neither 0 nor 1 match neither of the two updates and keep
			// whatever the new parameter already holds.
			updateQueryBuilder.Where.AddTerm(oldIsDebugParameter, OperationType.Equal, 0);
			updateQueryBuilder.SetFieldValue(newIsDebugParameter, updateQueryBuilder.Escape(false));
			updateQueryBuilder.ExecuteNonQuery();
			
			// A new builder is created here so this statement does not carry over the first
			// update's term and value.
			updateQueryBuilder = UpdateQueryBuilder.Create(workflowParameterGroup, Database);
			updateQueryBuilder.Where.AddTerm(oldIsDebugParameter, OperationType.Equal, 1);
			updateQueryBuilder.SetFieldValue(newIsDebugParameter,updateQueryBuilder.Escape(true));
			updateQueryBuilder.ExecuteNonQuery();
			
			// The delete sits between deactivating and reactivating the reference; if
			// DeleteParameterInfo throws, the reactivation call is never reached.
			parameterGroupsGateway.SetReferenceActivityStatus(workflowParameterGroup.Key.Id, false);
			parametersGateway.DeleteParameterInfo(oldIsDebugParameter.Key.Id);
			parameterGroupsGateway.SetReferenceActivityStatus(workflowParameterGroup.Key.Id, true);
		}
		
		/// <summary>
		/// Same display text as ConvertProcessWaitingAllExecutorsParameterAction uses.
		/// </summary>
		public override string ActionComment => Strings.Texts.ConvertWorkflowAction;
		
		public override string TransactionName => "ConvertProcessIsDebugParameter";
	}
}
