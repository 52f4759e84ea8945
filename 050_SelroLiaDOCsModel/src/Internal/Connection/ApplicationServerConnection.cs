#if DESKTOP || STANDALONE || NEW_SHELL_EXTENSION
using System;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Plugins;
using SelroLia.DOCs.Data.Services;
using SelroLia.DOCs.Model.Internal.ServerPlugins;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.Model.Internal.Connection
{
    internal sealed class ApplicationServerConnection : Connection<AppClient>
    {
        private readonly object _restoreSync = new object();
        private readonly ServerPluginManager _pluginManager = new ServerPluginManager();

        public ApplicationServerConnection(ServerConnection connection) : base(connection)
        {
        }

        public override string Name => AppClient.Info.Name;

        public override bool IsConnected => base.IsConnected && ConnectionResult != null;

        protected override AppClient CreateConnection(ClientSettings settings)
        {
            var server = ServiceManager.Create<AppClient>(settings);

            server.Notify += Notify;
            server.PerformDisconnect += PerformDisconnect;
            server.NotifyPlugin += NotifyPlugin;

            return server;
        }

        protected override void OnDisconnect(AppClient server)
        {
            server.Notify -= Notify;
            server.PerformDisconnect -= PerformDisconnect;
            server.NotifyPlugin -= NotifyPlugin;
        }

        private void Notify(object sender, Data.Notification.NotificationData data)
        {
            _connection.EventWatcher.DoCallback(data);
        }

        private void PerformDisconnect(object sender, EventArgs e)
        {
            _connection.Close();
        }

        private ValueTask<PluginNotificationData?> NotifyPlugin(object sender, PluginNotificationData? e)
        {
            return new ValueTask<PluginNotificationData?>(_pluginManager.NotifyPlugin(e));
        }

        protected override ConnectionResult Connect(AppClient server, Data.ConnectionParameters parameters, ClientCallContext context)
        {
            _pluginManager.RegisterPlugins(server);

            parameters.SessionId = Guid.Empty;

            return server.Connect(parameters, context);
        }

        protected override async ValueTask<ConnectionResult?> ConnectAsync(AppClient server, Data.ConnectionParameters parameters, ClientCallContext context)
        {
            await _pluginManager.RegisterPluginsAsync(server, context.CancellationToken).ConfigureAwait(false);

            parameters.SessionId = Guid.Empty;

            return await server.ConnectAsync(parameters, context).ConfigureAwait(false);
        }

        protected override AuthToken GenerateAuthToken(AppClient server, string clientId, Data.ConnectionParameters parameters,
            ClientCallContext context)
        {
            var data = server.GenerateAuthToken(clientId, parameters, context);

            return new AuthToken(data.AccessToken, data.RefreshToken, data.RefreshTokenLifetime);
        }

        protected override async ValueTask<AuthToken?> GenerateAuthTokenAsync(AppClient server, string clientId,
            Data.ConnectionParameters parameters,
            ClientCallContext context)
        {
            var data = await server.GenerateAuthTokenAsync(clientId, parameters, context).ConfigureAwait(false);

            return new AuthToken(data.AccessToken, data.RefreshToken, data.RefreshTokenLifetime);
        }

        protected override AuthToken RefreshAuthToken(string refreshToken, string clientId, AppClient server,
            Data.ConnectionParameters parameters,
            ClientCallContext context)
        {
            var data = server.RefreshAuthToken(refreshToken, clientId, parameters, context);

            return new AuthToken(data.AccessToken, data.RefreshToken, data.RefreshTokenLifetime);
        }

        protected override async ValueTask<AuthToken?> RefreshAuthTokenAsync(string refreshToken, string clientId, AppClient server,
            Data.ConnectionParameters parameters,
            ClientCallContext context)
        {
            var data = await server.RefreshAuthTokenAsync(refreshToken, clientId, parameters, context).ConfigureAwait(false);

            return new AuthToken(data.AccessToken, data.RefreshToken, data.RefreshTokenLifetime);
        }

        public override void Connect()
        {
            base.Connect();

            PostConnect();
        }

        public override async Task ConnectAsync(CancellationToken token)
        {
            await base.ConnectAsync(token).ConfigureAwait(false);

            PostConnect();
        }

        private void PostConnect()
        {
            if (ConnectionResult == null || !IsConnected)
            {
                return;
            }

            if (ConnectionResult!.Configuration == null)
            {
                _connection.ConnectionParameters.ConfigurationGuid = Guid.Empty;
                _connection.CurrentConfiguration = _connection.DefaultConfiguration;
            }
            else
            {
                _connection.ConnectionParameters.ConfigurationGuid = ConnectionResult.Configuration.Guid;
                _connection.CurrentConfiguration = ConnectionResult.Configuration.Type == ConfigurationType.ClientConfiguration
                    ? (Model.Configuration.BaseConfiguration)new Model.Configuration.ClientConfiguration(_connection, ConnectionResult.Configuration)
                    : new Model.Configuration.WebConfiguration(_connection, ConnectionResult.Configuration);
            }
        }

        protected override void OnRestore()
        {
            if (IsConnected)
            {
                return;
            }

            lock (_restoreSync)
            {
                if (IsConnected)
                {
                    return;
                }

                ConnectionResult = null;

                _connection.OnRestore();
            }
        }

        protected override Exception? OnServiceNotFound(ConnectionParameters parameters, Exception innerException)
        {
            string? version = parameters.Version;
            int serverVersion = parameters.ServerVersion;

            if (version == null)
            {
                var detectedParameters = ServerDiscovery.Find(parameters.Server, true, default);

                version = detectedParameters.Version;
                serverVersion = ServerDiscovery.GetServerVersion(detectedParameters);
            }

            if (!string.IsNullOrEmpty(version) && 180003000 != serverVersion)
            {
                return new ConcurrencyException(serverVersion, version!);
            }

            return base.OnServiceNotFound(parameters, innerException);
        }
    }
}
#endif
