/*
 * Lets server code send a value to the client over an open bidirectional call and await the
 * client's reply. SetCall attaches the streams and call context, and Close detaches them.
 * WriteAsync does one write-then-read round trip and updates the session's last call time
 * afterwards. TRequest values flow from server to client and TResponse values from client to
 * server.
 */
namespace SelroLia.DOCs.GRPC.Communication;

using global::Grpc.Core;

using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.RPC.Data;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Services;

public sealed class GrpcFeedbackWriter<TRequest, TResponse>(IGrpcChannelService server, ServiceServer channel) : FeedbackWriter<TRequest, TResponse>
{
    private readonly IGrpcChannelService _server = server;
    private readonly ServiceServer _channel = channel;

    private IAsyncStreamReader<ParametersWrapper<TResponse>>? _requestStream = null;
    private IServerStreamWriter<ParametersWrapper<TRequest>>? _responseStream = null;
    private GrpcServerCallContext? _context = null;

    public void SetCall(
        IAsyncStreamReader<ParametersWrapper<TResponse>> requestStream,
        IServerStreamWriter<ParametersWrapper<TRequest>> responseStream,
        GrpcServerCallContext context
        )
    {
        _requestStream = requestStream;
        _responseStream = responseStream;
        _context = context;
    }

    public void Close()
    {
        _requestStream = null;
        _responseStream = null;
        _context = null;
    }

    public sealed async override Task<TResponse> WriteAsync(TRequest data)
    {
        // Fields are copied to locals so a concurrent Close cannot null them between the check and
        // their use.
        var requestStream = _requestStream;
        var responseStream = _responseStream;
        var context = _context;

        if (requestStream == null || responseStream == null || context == null)
        {
            var ex = new InvalidOperationException(Texts.ChannelIsClosed);
            GrpcEnvironment.Logger.Warning(ex, "Feedback");
            throw ex;
        }

        try
        {
            await responseStream.WriteAsync(new ParametersWrapper<TRequest>(data)).ConfigureAwait(false);

            TResponse response;

            // Reads exactly one client message per write; if the client stream has ended, the
            // result is default instead of an error.
            if (await requestStream.MoveNext(context.GrpcContext.CancellationToken).ConfigureAwait(false))
            {
                response = requestStream.Current.Item1;
            }
            else
            {
                response = default!;
            }

            _server.UpdateSessionLastCallTime(context);

            return response;
        }
        catch (Exception exception)
        {
            // Any failure, including cancellation of the call, is converted by
            // GrpcUtils.BuildFault into the exception thrown to the caller.
            throw GrpcUtils.BuildFault(_channel, context, exception);
        }
    }

    public sealed override bool IsOpened() => GrpcUtils.IsOpenedNotify(_context?.GrpcContext);
}
