using System.Collections;
using System.Collections.Concurrent;
using System.Security.Cryptography;

using SelroLia.DOCs.AuthenticationService.Contract;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Authorization;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.Server.AuthToken;
using SelroLia.DOCs.Server.EventServer;

namespace SelroLia.DOCs.Server;

/// <summary>
/// Logins of the RPC services: password, Windows SID (from the call's domain user) or access
/// token; access and refresh tokens.
/// </summary>
public static partial class SessionManager
{
    /// <summary>
    /// Lifetime of a refresh token; the client renews its access token with it until then.
    /// </summary>
    private static readonly TimeSpan _refreshTokenLifetime = TimeSpan.FromDays(1);

    private static readonly ConcurrentDictionary<string, (Guid UserGuid, string ClientId, DateTimeOffset Expires)> _refreshTokens
        = new ConcurrentDictionary<string, (Guid, string, DateTimeOffset)>();

    /// <summary>
    /// Checks the credentials and opens a session on the user's workspace (the host and client
    /// view are added when missing). A refused login returns no session, with the user and host
    /// ids found so far for the refusal log.
    /// </summary>
    internal static ValueTask<(ClientSessionData sessionData, int hostId, int userId)> OpenSession(ConnectionParameters parameters,
        ServerCallContext context, DatabaseGateway database, int hostId, int userId)
    {
        var login = Login(parameters, context, database);
        if (login == null || !login.Successful || login.UserId < 1)
            return new ValueTask<(ClientSessionData, int, int)>((null, login?.HostId ?? hostId, login?.UserId ?? userId));

        userId = login.UserId;
        using (var session = new DatabaseSession(database))
        {
            hostId = login.HostId;
            if (hostId < 1 && !login.SharedWorkspace)
                hostId = new HostsGateway(session.Database, null).GetHostIdAddIfNotExist(parameters.Host);

            var viewsGateway = new ClientViewsGateway(session.Database, null);
            var viewId = login.ClientViewId;
            if (viewId < 1)
            {
                viewId = viewsGateway.GetClientViewId(userId, hostId, parameters.Sid, !string.IsNullOrEmpty(parameters.Login),
                    parameters.IsWebServer ? parameters.ConfigurationGuid : Guid.Empty, login.SharedWorkspace);
                if (viewId < 1)
                    throw new ApplicationException($"Client view '{userId} : {hostId}' not found");
            }

            var clientView = viewsGateway.GetClientView(viewId, false);
            viewsGateway.UpdateCurrentUserVisits(clientView, viewId);

            var result = new ClientSessionData(userId, hostId, viewId, session.Database)
            {
                IpAddress = context.GetClientAddress(),
                OperationTimeout = context.OperationTimeout,
            };

            lock ((_sessions as ICollection).SyncRoot)
                _sessions.Add(result.Id, result);

            return new ValueTask<(ClientSessionData, int, int)>((result, hostId, userId));
        }
    }

    /// <summary>
    /// The open session that the parameters' session id names, when the credentials are those
    /// of its user on the same workspace; otherwise null.
    /// </summary>
    internal static ClientSessionData GetSession(ConnectionParameters parameters, DatabaseGateway database, ServerCallContext context)
    {
        var login = Login(parameters, context, database);
        if (login == null || !login.Successful || login.ClientViewId < 1)
            return null;

        ClientSessionData session;
        lock ((_sessions as ICollection).SyncRoot)
        {
            if (!_sessions.TryGetValue(parameters.SessionId, out session))
                return null;
        }

        return session.ClientViewId == login.ClientViewId ? session : null;
    }

    /// <summary>
    /// The user the credentials name, with no session kept (null when they are refused).
    /// </summary>
    internal static ClientSessionData GetUserInfo(ConnectionParameters parameters, DatabaseGateway database, ServerCallContext context)
    {
        var login = Login(parameters, context, database);
        if (login == null || !login.Successful || login.UserId < 1)
            return null;

        return new ClientSessionData(login.UserId, login.HostId, login.ClientViewId, database);
    }

    /// <summary>
    /// An access token and a refresh token for the user the credentials name; empty tokens when
    /// they are refused.
    /// </summary>
    internal static AuthTokenData GenerateAuthToken(string clientId, ConnectionParameters parameters, DatabaseGateway database)
    {
        if (parameters == null)
            throw Fault.Build(FaultType.UnsupportedValue, $"{nameof(parameters)} is null");

        PrepareCredentials(parameters, null);
        var login = new LoginGateway(database, null, EventServerConnection.Instance).PerformLogin(parameters, null, true);
        if (login == null || !login.Successful || login.UserGuid == Guid.Empty)
            return new AuthTokenData();

        return IssueTokens(login.UserGuid, clientId);
    }

    /// <summary>
    /// New tokens for a refresh token that this server issued to the same client and that has
    /// not expired; a refresh token serves once.
    /// </summary>
    internal static AuthTokenData RefreshAuthToken(string refreshToken, string clientId, DatabaseGateway database)
    {
        if (string.IsNullOrEmpty(refreshToken) || !_refreshTokens.TryRemove(refreshToken, out var entry)
            || entry.ClientId != clientId || entry.Expires < DateTimeOffset.UtcNow)
            throw Fault.Build(FaultType.AccessDenied);

        // The user must still exist and be connected.
        var parameters = new ConnectionParameters();
        var login = new LoginGateway(database, null, EventServerConnection.Instance).PerformLogin(parameters, entry.UserGuid.ToString(), true);
        if (login == null || !login.Successful || login.UserGuid == Guid.Empty)
            throw Fault.Build(FaultType.AccessDenied);

        return IssueTokens(entry.UserGuid, clientId);
    }

    private static AuthTokenData IssueTokens(Guid userGuid, string clientId)
    {
        foreach (var expired in _refreshTokens.Where(item => item.Value.Expires < DateTimeOffset.UtcNow).ToArray())
            _refreshTokens.TryRemove(expired.Key, out _);

        var bytes = new byte[32];
        using (var random = RandomNumberGenerator.Create())
            random.GetBytes(bytes);

        var refreshToken = Convert.ToBase64String(bytes);
        var expires = DateTimeOffset.UtcNow + _refreshTokenLifetime;
        _refreshTokens[refreshToken] = (userGuid, clientId, expires);

        return new AuthTokenData
        {
            AccessToken = JwtTokenManager.GenerateAuthToken(userGuid),
            RefreshToken = refreshToken,
            RefreshTokenLifetime = expires.ToUnixTimeSeconds(),
        };
    }

    private static LoginResult Login(ConnectionParameters parameters, ServerCallContext context, DatabaseGateway database)
    {
        if (parameters == null)
            throw Fault.Build(FaultType.UnsupportedValue, $"{nameof(parameters)} is null");

        string userGuidFromToken = null;
        if (!string.IsNullOrEmpty(parameters.AccessToken))
        {
            try
            {
                userGuidFromToken = JwtTokenManager.ValidateToken(parameters.AccessToken);
            }
            catch (Exception exception)
            {
                throw Fault.Build(FaultType.AccessDenied, exception.Message);
            }
        }
        else
        {
            PrepareCredentials(parameters, context);
        }

        return new LoginGateway(database, null, EventServerConnection.Instance).PerformLogin(parameters, userGuidFromToken);
    }

    /// <summary>
    /// Windows logins take the SID of the call's domain user; other logins need a login name.
    /// </summary>
    private static void PrepareCredentials(ConnectionParameters parameters, ServerCallContext context)
    {
        if (parameters.WindowsAuthentication)
        {
            var sid = context?.GetUserId();
            if (string.IsNullOrEmpty(sid))
                throw Fault.Build(FaultType.WrongLogin);

            parameters.Sid = sid;
            return;
        }

        if (string.IsNullOrEmpty(parameters.Login))
            throw Fault.Build(FaultType.WrongLogin);

        if (parameters.Sid == null)
            parameters.Sid = string.Empty;
    }
}
