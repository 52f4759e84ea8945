/*
 * Numbers the kinds of entity a generated Guid can belong to, with explicit values 1 to 7; 0 has
 * no member, so default(InstancesGeneratedGuidEntityType) matches no name.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Data;
using CoreResources = SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.Data.Structure;
using SelroLia.DOCs.Server.Common;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.DatabaseObjects.Gateways.Parameters;
using SelroLia.DOCs.Resources;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    public enum InstancesGeneratedGuidEntityType
    {
        MainGroup           = 1,
        MainClass           = 2,
        DefaultParameter    = 3,
        LinkToObject        = 4,
        LinkToHierarchy     = 5,
        LinkToInstancesMapping
                            = 6,
        LinkToAltRep        = 7,
    }
}
