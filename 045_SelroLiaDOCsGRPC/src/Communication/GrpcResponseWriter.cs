/*
 * Writes wrapped values to a gRPC server stream and reports with a bool whether the write
 * happened.
 */
namespace SelroLia.DOCs.GRPC.Communication;

using global::Grpc.Core;

using SelroLia.DOCs.RPC.Data;
using SelroLia.DOCs.RPC.Server;

using ServerCallContext = global::Grpc.Core.ServerCallContext;

public sealed class GrpcResponseWriter<TResponse>(IServerStreamWriter<ParametersWrapper<TResponse>> responseStream, ServerCallContext context) : ResponseWriter<TResponse>
{
    private readonly IServerStreamWriter<ParametersWrapper<TResponse>> _responseStream = responseStream;
    private readonly ServerCallContext _context = context;

    public async override ValueTask<bool> WriteAsync(TResponse data)
    {
        if (_context.CancellationToken.IsCancellationRequested)
        {
            return false;
        }

        try
        {
            await _responseStream.WriteAsync(new ParametersWrapper<TResponse>(data)).ConfigureAwait(false);
        }
        catch
        {
            // A write that fails after the client cancelled is reported as false instead of
            // thrown, and any other failure is rethrown unchanged. A cancellation before the write
            // also skips it and returns false.
            if (_context.CancellationToken.IsCancellationRequested)
            {
                return false;
            }
            else
            {
                throw;
            }
        }

        return true;
    }
}
