/*
 * Refreshes stage access rights for every command.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class RefreshStagesAccesses : SetupAction
	{
		private readonly string _name;

		/// <summary>
		/// The action appears in the list only when it is created with a non-empty name, so the
		/// default instance stays hidden.
		/// </summary>
		public override bool Visible => !string.IsNullOrEmpty(_name);

		public override string ActionComment => Texts.RefreshingStagesAccesses;

		public RefreshStagesAccesses(string name = null)
		{
			_name = name;
		}

		protected override void Run(DatabaseSession session)
		{
			AccessRightsCacheGateway.RefreshStages(Database, AccessCommandId.Any);
		}
	}
}
