using System;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Converter.OldDatabaseMetods;

namespace SelroLia.DOCs.Converter.Legacy
{
    /// <summary>
    /// Default import map for the Sellers_CRM legacy group (the sellers of the old CRM): the group is
    /// imported on its own, onto a group of the same guid.
    /// </summary>
    class Sellers_CRM : LegacyGroups
    {
        public Sellers_CRM(DatabaseGateway database)
            : base(database)
        {
        }

        public override void CreateDefaults()
        {
            Insert(new LegacyGroup(OldGroupsGuid.Sellers_CRM, OldGroupsGuid.Sellers_CRM, OldGroupsGuid.Sellers_CRM, 0, SourceImport.auto));
        }
    }
}
