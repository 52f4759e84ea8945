/*
 * Base marker type argument whose Formatter defaults serve ordinary types.
 */
namespace SelroLia.DOCs.RPC.ObjectSubstitute.Resolvers
{
    public class Resolver
    {}
}
