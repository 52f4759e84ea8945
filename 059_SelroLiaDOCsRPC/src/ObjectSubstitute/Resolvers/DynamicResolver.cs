/*
 * Marker type argument that selects the separate formatter cache for dynamic types.
 */
namespace SelroLia.DOCs.RPC.ObjectSubstitute.Resolvers
{
    public class DynamicResolver : Resolver
    {}
}
