/*
 * Adapts a named-pipe server to the common server lifecycle. Shutdown has no graceful path and
 * simply kills: OnStop runs first, then the pipe server is killed, then Closed is raised.
 */
namespace SelroLia.DOCs.GRPC.Communication;

using SelroLia.DOCs.GRPC.NamedPipe;
using SelroLia.DOCs.RPC.Server;

internal sealed class GrpcNamedPipeServerContainment(ServerSettings settings, NamedPipeServer server) : ServerContainment(settings)
{
    readonly NamedPipeServer _server = server;

    protected override void StartCore()
    {
        _server.Start();
    }

    public override Task ShutdownAsync()
    {
        return KillAsync();
    }

    public override Task KillAsync()
    {
        OnStop();
        _server.Kill();
        RaiseClosed();
        return Task.CompletedTask;
    }

    public override void Dispose()
    {
        base.Dispose();
        _server.Dispose();
    }

    public override void AddLogger(Action<string> logMethod) => TraceLogger.Instance.AddLogger(logMethod);
}
