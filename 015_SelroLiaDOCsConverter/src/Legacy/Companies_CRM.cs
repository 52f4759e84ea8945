using System;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Converter.OldDatabaseMetods;

namespace SelroLia.DOCs.Converter.Legacy
{
    /// <summary>
    /// Default import map for the Companies_CRM legacy group (the companies of the old CRM): the group is
    /// imported on its own, onto a group of the same guid.
    /// </summary>
    class Companies_CRM : LegacyGroups
    {
        public Companies_CRM(DatabaseGateway database)
            : base(database)
        {
        }

        public override void CreateDefaults()
        {
            Insert(new LegacyGroup(OldGroupsGuid.Companies_CRM, OldGroupsGuid.Companies_CRM, OldGroupsGuid.Companies_CRM, 0, SourceImport.auto));
        }
    }
}
