/*
 * Export settings for links that look up a relation in the connection's reference catalog, by
 * integer id or by Guid, and use that relation's Description as the link's parameter group.
 */
using System;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.DataExchange.Settings
{
    public class AnyLinkExportSettings : LinkExportSettings
    {
        internal AnyLinkExportSettings( ExportSettings owner, ParameterGroup linkGroup )
            : base( owner, linkGroup )
        {
        }

        protected override ParameterGroup FindLink( int relationId )
        {
            // If the catalog finds no matching relation, the null-conditional access returns null
            // instead of throwing.
            return Connection.ReferenceCatalog.Find( relationId )?.Description;
        }

        protected override ParameterGroup FindLink( Guid relationGuid )
        {
            // The Guid overload resolves the same way and likewise returns null when no relation
            // matches.
            return Connection.ReferenceCatalog.Find( relationGuid )?.Description;
        }
    }
}
