/*
 * Visible step that rebuilds the access-rights cache and its object change-stage entries, then
 * runs a query that purges invalid links. All of this happens inside a scope that sets the
 * gateway's CommandTimeout to 3600 through FixValue.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    public class RefreshAccessRightsCache : SetupAction
    {
        public RefreshAccessRightsCache() 
        { }

        public override bool Visible
        {
            get { return true; }
        }

        public override string ToString()
        {
            return Properties.Resources.RefreshingAccessRightsCache;
        }

        protected override void Run(DatabaseSession session)
        {
            DatabaseGateway database = session.Database;

            using (new FixValue<Int32>(database, "CommandTimeout", 3600, true))
            {
                Boolean acrcisEnabled = AccessRightsCacheGateway.Enabled;
                // DatabaseConverter.ExecuteActions switches the cache off before running actions.
                // So it is forced on here for the refresh, and the earlier value is put back
                // afterwards.
                AccessRightsCacheGateway.Enabled = true;
                AccessRightsCacheGateway.RefreshCache(database, false, true);
                AccessRightsCacheGateway.RefreshStages(database, AccessCommandId.ObjectChangeStage, false, true);
                AccessRightsCacheGateway.Enabled = acrcisEnabled;

                var command = xRefs_Helper.xPreparePurgeInvalidLinksQuery(database);
                // When the helper returns null there is nothing to execute, and the call is
                // skipped.
                command?.ExecuteNonQuery(false);
            }
        }
    }
}
