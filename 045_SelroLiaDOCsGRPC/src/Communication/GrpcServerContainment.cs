namespace SelroLia.DOCs.GRPC.Communication;

using global::Grpc.Core;

using SelroLia.DOCs.RPC.Server;

internal sealed class GrpcServerContainment(ServerSettings settings, Server server) : ServerContainment(settings)
{
    readonly Server _server = server;
    protected override void StartCore()
    {
        _server.Ports.Add("[::]", Settings.Port, ServerCredentials.Insecure);
        _server.Start();
    }
    public override async Task ShutdownAsync()
    {
        // The server takes no new calls once asked to shut down; the notification calls it holds
        // open are then released, as the shutdown waits for every open call.
        var shutdown = _server.ShutdownAsync();
        OnStop();
        await shutdown.ConfigureAwait(false);
        RaiseClosed();
    }
    public override async Task KillAsync()
    {
        OnStop();
        await _server.KillAsync().ConfigureAwait(false);
        RaiseClosed();
    }
    public override void AddLogger(Action<string> logMethod) => TraceLogger.Instance.AddLogger(logMethod);
}
