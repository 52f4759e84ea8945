/*
 * Repairs stored parameter definitions that ParameterInfoValidator.FixErrors reports as changed,
 * then saves them back. Before a save, it looks up the Reference group above the parameter's
 * group. If that group is in Normal status, it is switched off for the saves and switched back on
 * after all parameters are processed.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class FixParameterErrorsAction : SetupAction
	{
		public FixParameterErrorsAction()
		{
		}

		protected override void Run(DatabaseSession session)
		{
			var parameterGroupsGateway = new ParameterGroupsGateway(session.Database, DefaultSession);
			var parametersGateway = new ParametersGateway(session.Database, DefaultSession);
			var unlockedSystemParameters = new List<int>();

			var parameters = parametersGateway.GetParameters();
			int groupId = 0;
			foreach (var parameter in parameters)
			{
				if (ParameterInfoValidator.FixErrors(parameter))
				{
					// The lookup is reused only while consecutive fixed parameters share a group.
					if (groupId != parameter.GroupId)
					{
						groupId = parameter.GroupId;
						var parameterGroup = parameterGroupsGateway.GetParameterGroup(groupId, true);
						while (parameterGroup != null && parameterGroup.GroupType != ParameterGroupType.Reference)
						{
							parameterGroup = parameterGroupsGateway.GetParameterGroup(parameterGroup.MasterGroupId, true);
						}

						if (parameterGroup == null)
						{
							// A parameter with no Reference group above it is skipped unsaved.
							// groupId is reset to 0 so the next parameter repeats the lookup.
							groupId = 0;
							continue;
						}

						if (parameterGroup.ActivityStatus == GroupActivityStatus.Normal)
						{
							parameterGroupsGateway.SetReferenceActivityStatus(parameterGroup.Key.Id, false);
							unlockedSystemParameters.Add(parameterGroup.Key.Id);
						}
					}

					parametersGateway.SaveParameterInfo(parameter);
				}
			}

			// Only groups that this run switched off are switched back on.
			foreach (var parameterGroupId in unlockedSystemParameters)
			{
				parameterGroupsGateway.SetReferenceActivityStatus(parameterGroupId, true);
			}
		}

		public override bool Visible => false;

		public override string ActionComment => Strings.Texts.FixParameterErrorsAction;
	}
}
