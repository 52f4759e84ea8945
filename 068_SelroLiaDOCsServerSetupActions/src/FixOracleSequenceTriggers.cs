/*
 * For each parameter group stored as a table, resets that table's sequence and then asks the
 * gateway to repair the Oracle sequence triggers for the group, one group at a time.
 */
using System.Linq;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Sequences;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	class FixOracleSequenceTriggers : SetupAction
	{
		public override bool Visible => false;

		protected override void Run(DatabaseSession session)
		{
			var parameterGroupsGateway = new ParameterGroupsGateway(Database, DefaultSession);

			var allParameterGroups = parameterGroupsGateway.GetAllParameterGroups(false, false, false);
			foreach (ParameterGroup parameterGroup in allParameterGroups.Where(x => x.IsTable))
			{
				SequencesManager.ResetTableSequence(Database, parameterGroup.TableName, true);
				parameterGroupsGateway.TryFixOracleSequenceTriggers(parameterGroup);
			}
		}
	}
}
