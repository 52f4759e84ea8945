namespace SelroLia.DOCs.GRPC.Communication.DomainAuthentication;

/// <summary>
/// Обертка для SspiClientContext
/// </summary>
internal interface IAuthClientContext : IDisposable
{
    bool Completed { get; }

    byte[] Initiate(byte[] token);

}
