/*
 * Lets every parameter correct itself through FixErrors and saves the changed ones. Each save
 * first needs the nearest reference-type ancestor of the parameter's group, and a parameter
 * without one is skipped. Reference classes with Normal status stay deactivated until all saves
 * finish.
 */
namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	using System.Collections.Generic;
	using Common;
	using Data;
	using Database;
	using DatabaseObjects.Gateways;

	public class FixParameterErrorsAction : SetupAction
	{
		public FixParameterErrorsAction() { }

		protected override void Run(DatabaseSession session)
		{
			var parameterGroupsGateway = new ParameterGroupsGateway(session.Database, DefaultSession);
			var parametersGateway = new ParametersGateway(session.Database, DefaultSession);

			var nomenclatureClassIds = new List<int>();
			var parameters = parametersGateway.GetParameters();
			// Holds the last group looked up, so consecutive changed parameters of one group share
			// a single ancestor walk.
			int processedGroupId = 0;
			foreach (ParameterInfo parameter in parameters)
			{
				if (parameter.FixErrors())
				{
					// если группа сменилась
					if (processedGroupId != parameter.GroupId)
					{
						processedGroupId = parameter.GroupId;
						ParameterGroup pg = parameterGroupsGateway.GetParameterGroup(processedGroupId, false, true);
						// Walks up through MasterGroupId until a Reference group is found or the
						// chain ends in null.
						while (pg != null && pg.GroupType != ParameterGroupType.Reference)
							pg = parameterGroupsGateway.GetParameterGroup(pg.MasterGroupId, false, true);
						if (pg == null)
						{
							// Resetting to 0 makes the next parameter of this group repeat the
							// walk, and continue skips this parameter's save.
							processedGroupId = 0;
							continue;
						}
						// An active class is deactivated for the save and recorded, so it can be
						// activated again after all parameters are done.
						if (pg.ActivityStatus == GroupActivityStatus.Normal)
						{
							parameterGroupsGateway.SetReferenceActivityStatus(pg.Key.Id, false);
							nomenclatureClassIds.Add(pg.Key.Id);
						}
					}
					parametersGateway.SaveParameterInfo(parameter, null, null, true);
				}
			}

			// Reactivation runs only after every save has been made.
			foreach (int id in nomenclatureClassIds)
			{
				parameterGroupsGateway.SetReferenceActivityStatus(id, true);
			}
		}

		public override bool Visible
		{
			get { return false; }
		}
	}
}
