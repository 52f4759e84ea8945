using System;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Converter.OldDatabaseMetods;

namespace SelroLia.DOCs.Converter.Legacy
{
    /// <summary>
    /// Default import map for the Opportunity_CRM legacy group (the sales opportunities of the old CRM): the group is
    /// imported on its own, onto a group of the same guid.
    /// </summary>
    class Opportunity_CRM : LegacyGroups
    {
        public Opportunity_CRM(DatabaseGateway database)
            : base(database)
        {
        }

        public override void CreateDefaults()
        {
            Insert(new LegacyGroup(OldGroupsGuid.Opportunity_CRM, OldGroupsGuid.Opportunity_CRM, OldGroupsGuid.Opportunity_CRM, 0, SourceImport.auto));
        }
    }
}
