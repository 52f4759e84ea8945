/*
 * Adapts a gRPC client stream to the RequestReader enumeration and unwraps each message's Item1
 * into Current. Once the call is cancelled it returns false without reading, and at the end of the
 * stream Current is reset to default.
 */
namespace SelroLia.DOCs.GRPC.Communication;

using global::Grpc.Core;

using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.RPC.Data;
using SelroLia.DOCs.RPC.Exceptions;
using SelroLia.DOCs.RPC.Server;

using ServerCallContext = global::Grpc.Core.ServerCallContext;

public sealed class GrpcRequestReader<TRequest>(IAsyncStreamReader<ParametersWrapper<TRequest>> requestStream, ServerCallContext context) : RequestReader<TRequest>
{
    private readonly IAsyncStreamReader<ParametersWrapper<TRequest>> _requestStream = requestStream;
    private readonly ServerCallContext _context = context;

    public async override ValueTask<bool> MoveNextAsync()
    {
        if (_context.CancellationToken.IsCancellationRequested)
        {
            return false;
        }

        // The call's token also aborts a read that is already waiting.
        var result = await _requestStream.MoveNext(_context.CancellationToken).ConfigureAwait(false);

        Current = result ? _requestStream.Current.Item1 : default!;

        return result;
    }
}
