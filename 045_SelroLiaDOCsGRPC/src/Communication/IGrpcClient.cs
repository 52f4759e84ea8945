using SelroLia.DOCs.RPC.Client;

namespace SelroLia.DOCs.GRPC.Communication;

/// <summary>
/// Интерфейс клиента GRpc для сериализации
/// </summary>
public interface IGrpcClient
{
    GrpcClientEnvelope S_GetEnvelope();

    GrpcMarshallerStorage S_GetStorage();
}
