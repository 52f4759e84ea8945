/*
 * Server-side call context for one gRPC operation that exposes the raw call's deadline,
 * cancellation, peer and session data to the RPC layer. Initialize must be called before
 * SessionId, IsWindowsDomain, GetUserId, GetLdapUrl or GetChannel, since they dereference the
 * session and channel it sets. Initialize also writes the session bytes into the response
 * trailers.
 */
namespace SelroLia.DOCs.GRPC.Communication;

using global::Grpc.Core;

using SelroLia.DOCs.GRPC.Communication.DomainAuthentication;
using SelroLia.DOCs.GRPC.InstanceHolder;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.RPC.Data;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Services;

using ServerCallContext = global::Grpc.Core.ServerCallContext;

public sealed class GrpcServerCallContext : RPC.Server.ServerCallContext
{
    /// <summary>
    /// Captured at construction, so OperationTimeout measures from the creation of this context to
    /// the call's deadline.
    /// </summary>
    private readonly DateTime _operationStart = DateTime.UtcNow;
    private readonly IParametersWrapper _parameters;

    private SessionChannel? _wrapper;
    private ServiceServer? _channel;

    private string? _clientAddress;

    public GrpcServerCallContext(string operationName, IParametersWrapper parameters, ServerCallContext context)
        : base(operationName)
    {
        _parameters = parameters;
        GrpcContext = context;
    }

    public GrpcServerCallContext(string operationName, ServerCallContext context)
        : base(operationName)
    {
        // Operations without parameters share the single empty wrapper.
        _parameters = ParametersWrapper.Instance;
        GrpcContext = context;
    }

    internal ServerCallContext GrpcContext { get; }

    internal SessionChannel? SessionChannel => _wrapper;

    public sealed override string SessionId => _wrapper!.SessionId;
    public sealed override TimeSpan OperationTimeout => GrpcContext.Deadline - _operationStart;
    public sealed override CancellationToken CancellationToken => GrpcContext.CancellationToken;

    public override bool IsWindowsDomain => _wrapper!.AuthServerContext?.IsWindowsDomain == true;

    public sealed override object?[] GetOperationParameters() => _parameters.GetParameters();

    /// <summary>
    /// The peer is read once and cached; a read that failed caches an empty string.
    /// </summary>
    public sealed override string GetClientAddress() => _clientAddress ??= GetClientAddressCore();

    private string GetClientAddressCore()
    {
        try
        {
            return GrpcContext.Peer;
        }
        catch (Exception) // Ignore exception after communication error
        {
            return string.Empty;
        }
    }

    public sealed override string GetEndpointAddress()
    {
        var method = GrpcContext.Method;
        // Keeps the method path up to its second slash: host "localhost:5000" with method
        // "/Orders/Get" gives "localhost:5000/Orders".
        return GrpcContext.Host + method.Substring(0, method.IndexOf('/', 1));
    }

    public override string GetUserId()
    {
        // When there is no auth context, either branch yields an empty string.
        return IsWindowsDomain ? _wrapper!.AuthServerContext?.GetWindowsUserSid() ?? string.Empty : _wrapper!.AuthServerContext?.GetLinuxUserId() ?? string.Empty;
    }

    public override string GetLdapUrl()
    {
        return _wrapper!.AuthServerContext?.LdapUrl ?? string.Empty;
    }

    internal void Initialize(SessionChannel wrapper, ServiceServer channel)
    {
        _wrapper = wrapper;
        _channel = channel;

        // AppendSession does nothing if the trailers already hold a session entry or the bytes are
        // null.
        SessionManager.AppendSession(GrpcContext.ResponseTrailers, wrapper.SessionBytes);
    }

    public TChannel? GetChannel<TChannel>() where TChannel : ServiceServer
    {
        return (TChannel)_channel!;
    }

    public sealed override void Dispose()
    {
        GC.SuppressFinalize(this);
    }
}
