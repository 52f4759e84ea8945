/*
 * Holds SPN and LdapUrl strings, each defaulting to an empty string.
 */
namespace SelroLia.DOCs.RPC.Server
{
    public class DomainSettings
    {
        public string SPN { get; set; } = string.Empty;
        public string LdapUrl { get; set; } = string.Empty;
    }
}
