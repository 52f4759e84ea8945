/*
 * Pushes TRequest notifications to a gRPC client over a server stream. SetCall attaches the stream
 * and call context, and Write hands each item to the channel service to send asynchronously. After
 * Close, writes are logged as warnings and nothing is sent.
 */
namespace SelroLia.DOCs.GRPC.Communication;

using global::Grpc.Core;

using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.RPC.Data;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Services;

public sealed class GrpcNotifyWriter<TRequest>(IGrpcChannelService server, ServiceServer channel) : NotifyWriter<TRequest>
{
    private readonly IGrpcChannelService _server = server;
    private readonly ServiceServer _channel = channel;

    private IServerStreamWriter<ParametersWrapper<TRequest>>? _responseStream = null;
    private GrpcServerCallContext? _context = null;

    public void SetCall(IServerStreamWriter<ParametersWrapper<TRequest>> responseStream, GrpcServerCallContext context)
    {
        _responseStream = responseStream;
        _context = context;
    }

    public void Close()
    {
        _responseStream = null;
        _context = null;
    }

    public sealed override void Write(TRequest data)
    {
        // Checked here so no work is queued for a detached writer.
        if (_responseStream == null || _context == null)
        {
            LogChannelIsClosed();
            return;
        }

        _server.AsyncExecute(WriteCore, data);
    }

    private async Task WriteCore(TRequest data)
    {
        // Copied to locals because Close can clear the fields between Write queuing this work and
        // it running.
        var responseStream = _responseStream;
        var context = _context;

        if (responseStream == null || context == null)
        {
            LogChannelIsClosed();
            return;
        }

        try
        {
            await responseStream.WriteAsync(new ParametersWrapper<TRequest>(data)).ConfigureAwait(true);
            // Runs only after a successful write.
            _server.UpdateSessionLastCallTime(context);
        }
        catch (Exception exception)
        {
            // A failed write becomes a fault on the channel instead of being thrown to the caller.
            GrpcUtils.BuildFault(_channel, context, exception);
            return;
        }
    }

    private static void LogChannelIsClosed()
    {
        var exception = new InvalidOperationException(Texts.ChannelIsClosed);
        GrpcEnvironment.Logger.Warning(exception, "TNotify");
    }

    public sealed override bool IsOpened() => GrpcUtils.IsOpenedNotify(_context?.GrpcContext);
}
