/*
 * Server context that performs no authentication: it reports completion at once, answers any token
 * with an empty one, reports no Windows domain and returns empty user ids.
 */
namespace SelroLia.DOCs.GRPC.Communication.DomainAuthentication;

internal class EmptyAuthServerContext : IAuthServerContext
{
    public bool Completed => true;
    public bool IsWindowsDomain => false;
    public string? LdapUrl { get; set; }

    public byte[] Accept(byte[] token)
    {
        return [];
    }

    public string GetLinuxUserId()
    {
        return string.Empty;
    }

    public string GetWindowsUserSid()
    {
        return string.Empty;
    }

    public void Dispose()
    {
    }
}
