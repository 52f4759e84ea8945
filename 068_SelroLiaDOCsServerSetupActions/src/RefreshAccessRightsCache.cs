/*
 * Rebuilds the access-rights cache and the stage rights for all commands, then purges invalid
 * inherited links, all under the long setup command timeout.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class RefreshAccessRightsCache : SetupAction
	{
		public RefreshAccessRightsCache()
		{
		}

		public override bool Visible => true;

		public override string ActionComment => Texts.RefreshingAccessRightsCache;

		protected override void Run(DatabaseSession session)
		{
			DatabaseGateway database = session.Database;
			// The using block scopes the longer CommandTimeout value to the calls inside it.
			using(new FixValue<int>(database, "CommandTimeout", Timeouts.LongSetupOperationTimeout))
			{
				// Caching is switched on for the refresh, and the previous flag is restored
				// afterwards.
				var canUseCache = AccessRightsCacheGateway.Enabled;
				AccessRightsCacheGateway.Enabled = true;
				AccessRightsCacheGateway.RefreshCache(database);
				AccessRightsCacheGateway.RefreshStages(database, AccessCommandId.Any);
				AccessRightsCacheGateway.Enabled = canUseCache;

				var purgeQuery = LinkInheritedAccessHelper.PreparePurgeInvalidLinksQuery(database);
				// The purge query may be null, in which case nothing runs.
				purgeQuery?.ExecuteNonQuery();
			}
		}
	}
}
