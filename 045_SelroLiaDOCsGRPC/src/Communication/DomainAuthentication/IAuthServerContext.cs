/*
 * Server side of a token handshake: Accept is fed client tokens until Completed, then the
 * authenticated user identity can be read.
 */
namespace SelroLia.DOCs.GRPC.Communication.DomainAuthentication;

/// <summary>
/// Обертка для SspiServerContext
/// </summary>
internal interface IAuthServerContext: IDisposable
{
    bool Completed { get; }

    byte[] Accept(byte[] token);

    bool IsWindowsDomain { get; }

    string GetWindowsUserSid();

    string GetLinuxUserId();

    string? LdapUrl { get; }

}
