/*
 * Services the writers rely on: running fire-and-forget async work, refreshing a session's last
 * call time, and reporting disposal.
 */
namespace SelroLia.DOCs.GRPC.Communication;

using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Services;

public interface IGrpcChannelService
{
    void AsyncExecute(Func<Task> action);
    void AsyncExecute<TResponse>(Func<TResponse, Task> action, TResponse state);
    void UpdateSessionLastCallTime(GrpcServerCallContext context);
    bool Disposed { get; }
}
