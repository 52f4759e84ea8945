using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.IoC.ActiveDirectory.Interfaces;

namespace SelroLia.DOCs.IoC.ActiveDirectory.Services;

public interface IActiveDirectoryService
{
    /// <summary>
    /// Resolves a security identifier to its directory object asynchronously; honours cancellation.
    /// </summary>
    Task<IDirectoryObject> GetInfoFromSid(string sid, CancellationToken cancellationToken = default);

    /// <summary>
    /// Convert a SID to a name based on the AD account info.
    /// </summary>
    string SidToUserName(string sidText, bool includeDomain, bool errorReturnsSid);

    /// <summary>
    /// Lists the users found under the given LDAP path.
    /// </summary>
    Task<IDirectoryObject[]> GetDomainUsers(string ldapUrl);
    /// <summary>
    /// Lists every user beneath the given parent container; cancellation stops the enumeration.
    /// </summary>
    Task<IDirectoryObject[]> GetAllUsers(
        IDirectoryObject parent,
        CancellationToken cancellationToken = default);
}
