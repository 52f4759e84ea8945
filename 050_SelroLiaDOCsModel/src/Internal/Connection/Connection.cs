#if DESKTOP || STANDALONE || NEW_SHELL_EXTENSION
using System;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Exceptions;
using SelroLia.DOCs.RPC.Services;
using SelroLia.DOCs.Model.Diagnostics;

namespace SelroLia.DOCs.Model.Internal.Connection
{
    internal abstract class Connection<T> where T : ServiceClient
    {
        private T? _server;

        protected readonly ServerConnection _connection;

        protected Connection(ServerConnection connection)
        {
            _connection = connection ?? throw new ArgumentNullException(nameof(connection));
        }

        public abstract string Name { get; }

        public T? Server
        {
            get => _server;
            private set
            {
                if (_server != null)
                {
                    _server.Channel.Restore -= Restore;
                }

                _server = value;

                if (value != null)
                {
                    value.Channel.Restore += Restore;
                }
            }
        }

        public virtual bool IsConnected => (Server as ServiceClient)?.Channel.IsConnected == true;

        protected internal ConnectionResult? ConnectionResult { get; protected set; }

        private void Restore(object? sender, EventArgs e)
        {
            OnRestore();
        }

        protected virtual void OnRestore()
        {
        }

        public virtual void Connect()
        {
            void connection(T server, Data.ConnectionParameters d, ModelCallContext context)
            {
                ConnectionResult = Connect(server, d, context);
            }

            ConnectionCore(connection);
        }

        public virtual Task ConnectAsync(CancellationToken token)
        {
            async ValueTask connection(T server, Data.ConnectionParameters d, ModelCallContext context)
            {
                ConnectionResult = await ConnectAsync(server, d, context).ConfigureAwait(false);
            }

            return ConnectionCoreAsync(connection, token);
        }

        protected virtual ConnectionResult? Connect(T server, Data.ConnectionParameters parameters, ClientCallContext context)
        {
            return null;
        }

        protected virtual ValueTask<ConnectionResult?> ConnectAsync(T server, Data.ConnectionParameters parameters, ClientCallContext context)
        {
            return default;
        }

        public AuthToken GenerateAuthToken(string clientId)
        {
            if (Server != null)
            {
                var parameters = _connection.ConnectionParameters.ToServerParameters(_connection);

                return GenerateAuthToken(Server, clientId, parameters, null);
            }
            else
            {
                AuthToken? authToken = null;

                void connection(T server, Data.ConnectionParameters d, ModelCallContext context)
                {
                    authToken = GenerateAuthToken(server, clientId, d, context);
                }

                ConnectionCore(connection);

                Disconnect();

                return authToken!;
            }
        }

        protected virtual AuthToken? GenerateAuthToken(T server, string clientId, Data.ConnectionParameters parameters, ClientCallContext? context)
        {
            return null;
        }

        public async Task<AuthToken> GenerateAuthTokenAsync(string clientId, CancellationToken token)
        {
            if (Server != null)
            {
                var parameters = _connection.ConnectionParameters.ToServerParameters(_connection);

                return await GenerateAuthTokenAsync(Server, clientId, parameters, token).ConfigureAwait(false);
            }
            else
            {
                AuthToken? authToken = null;

                async ValueTask connection(T server, Data.ConnectionParameters d, ModelCallContext context)
                {
                    authToken = await GenerateAuthTokenAsync(server, clientId, d, context).ConfigureAwait(false);
                }

                await ConnectionCoreAsync(connection, token).ConfigureAwait(false);

                await DisconnectAsync().ConfigureAwait(false);

                return authToken!;
            }
        }

        protected virtual ValueTask<AuthToken?> GenerateAuthTokenAsync(T server, string clientId, Data.ConnectionParameters parameters, ClientCallContext? context)
        {
            return default;
        }

        public AuthToken RefreshAuthToken(string refreshToken, string clientId)
        {
            if (Server != null)
            {
                var parameters = _connection.ConnectionParameters.ToServerParameters(_connection);

                return RefreshAuthToken(refreshToken, clientId, Server, parameters, null);
            }
            else
            {
                AuthToken? authToken = null;

                void connection(T server, Data.ConnectionParameters d, ModelCallContext context)
                {
                    authToken = RefreshAuthToken(refreshToken, clientId, server, d, context);
                }

                ConnectionCore(connection);

                Disconnect();

                return authToken!;
            }
        }

        protected virtual AuthToken? RefreshAuthToken(string refreshToken, string clientId, T server, Data.ConnectionParameters parameters, ClientCallContext? context)
        {
            return null;
        }

        public async Task<AuthToken> RefreshAuthTokenAsync(string refreshToken, string clientId, CancellationToken token)
        {
            if (Server != null)
            {
                var parameters = _connection.ConnectionParameters.ToServerParameters(_connection);

                return await RefreshAuthTokenAsync(refreshToken, clientId, Server, parameters, token).ConfigureAwait(false);
            }
            else
            {
                AuthToken? authToken = null;

                async ValueTask connection(T server, Data.ConnectionParameters d, ModelCallContext context)
                {
                    authToken = await RefreshAuthTokenAsync(refreshToken, clientId, server, d, context).ConfigureAwait(false);
                }

                await ConnectionCoreAsync(connection, token).ConfigureAwait(false);

                await DisconnectAsync().ConfigureAwait(false);

                return authToken!;
            }
        }

        protected virtual ValueTask<AuthToken?> RefreshAuthTokenAsync(string refreshToken, string clientId, T server, Data.ConnectionParameters parameters, ClientCallContext? context)
        {
            return default;
        }

        private void CreateServer(ref T? server, ConnectionParameters parameters)
        {
            if (server != null)
            {
                return;
            }

            var address = parameters.GetServerAddress();

            if (address.Contains("\\"))
            {
                throw new ServerNotFoundException(address, new ServiceNotFoundException(Name, address));
            }

            var trafficMeter = new TrafficMeter(_connection);

            var settings = new ClientSettings(
                address,
                parameters.Communication,
                GetDataSerializer(parameters),
                GetCompression(parameters),
                ClientCallHandlerProvider.Instance,
                DateTimeKind.Unspecified,
                DateTimeKind.Unspecified,
                trafficMeter,
                parameters.Proxy,
                parameters.WindowsAuthentication,
                parameters.Server);

            server = CreateConnection(settings);
        }

        protected abstract T CreateConnection(ClientSettings settings);

        private void ConnectionCore(Action<T, Data.ConnectionParameters, ModelCallContext> executableMethod)
        {
            var server = Server?.Channel.SupportRestore == true ? Server : null;
            var parameters = _connection.ConnectionParameters;

            try
            {
                CreateServer(ref server, parameters);

                var d = parameters.ToServerParameters(_connection);
                var context = new ModelCallContext(ConnectionTimeouts.Login, null, null);

                try
                {
                    server!.Channel.OperationTimeout = ServiceTimeouts.Default;

                    executableMethod(server, d, context);
                }
                catch (OperationNotFoundException e)
                {
                    throw OnServiceNotFound(parameters, e);
                }

                Server = server; server = null;
            }
            catch (TimeoutException e)
            {
                if (Server == null)
                {
                    throw new ServerNotRespondingException(parameters.Server, e);
                }
                else
                {
                    throw new ConnectionLostException(e);
                }
            }
            catch (ServiceNotFoundException e)
            {
                if (Server == null)
                {
                    throw OnServiceNotFound(parameters, e);
                }
                else
                {
                    throw new ConnectionLostException(e);
                }
            }
            catch (ServerNotFoundException e)
            {
                if (Server == null)
                {
                    throw OnServiceNotFound(parameters, e.InnerException!);
                }
                else
                {
                    throw new ConnectionLostException(e.InnerException!);
                }
            }
            catch (ServiceDetailException e)
            {
                if (e.Code == AdvancedEnumsExtensions.EnumToString(FaultType.ReferenceNotAvailable))
                {
                    throw new UserReferenceNotAvailableException();
                }
                else
                {
                    ServerConnectionErrors.OnError(e, null);
                }
            }
            catch (ServiceAuthorizationException)
            {
                throw new AuthorizationErrorException();
            }
            catch (ServiceCommunicationException e)
            {
                throw new CommunicationErrorException(e);
            }
            finally
            {
                server?.Channel.Close();
            }
        }

        private async Task ConnectionCoreAsync(Func<T, Data.ConnectionParameters, ModelCallContext, ValueTask> executableMethod, CancellationToken token)
        {
            T? server = Server?.Channel.SupportRestore == true ? Server : null;
            var parameters = _connection.ConnectionParameters;

            try
            {
                CreateServer(ref server, parameters);

                var d = parameters.ToServerParameters(_connection);
                var context = new ModelCallContext(ConnectionTimeouts.Login, token, null, null);

                try
                {
                    server!.Channel.OperationTimeout = ServiceTimeouts.Default;

                    await executableMethod(server, d, context).ConfigureAwait(false);
                }
                catch (OperationNotFoundException e)
                {
                    throw OnServiceNotFound(parameters, e);
                }

                Server = server; server = null;
            }
            catch (TimeoutException e)
            {
                if (Server == null)
                {
                    throw new ServerNotRespondingException(parameters.Server, e);
                }
                else
                {
                    throw new ConnectionLostException(e);
                }
            }
            catch (ServiceNotFoundException e)
            {
                if (Server == null)
                {
                    throw OnServiceNotFound(parameters, e);
                }
                else
                {
                    throw new ConnectionLostException(e);
                }
            }
            catch (ServerNotFoundException e)
            {
                if (Server == null)
                {
                    throw OnServiceNotFound(parameters, e.InnerException!);
                }
                else
                {
                    throw new ConnectionLostException(e.InnerException!);
                }
            }
            catch (ServiceDetailException e)
            {
                if (e.Code == AdvancedEnumsExtensions.EnumToString(FaultType.ReferenceNotAvailable))
                {
                    throw new UserReferenceNotAvailableException();
                }
                else
                {
                    ServerConnectionErrors.OnError(e, null);
                }
            }
            catch (ServiceAuthorizationException)
            {
                throw new AuthorizationErrorException();
            }
            catch (ServiceCommunicationException e)
            {
                throw new CommunicationErrorException(e);
            }
            finally
            {
                if (server != null)
                {
                    await server.Channel.CloseAsync().ConfigureAwait(false);
                }
            }
        }

        protected virtual DataSerializerAlgorithm GetDataSerializer(ConnectionParameters parameters)
        {
            return parameters.DataSerializer;
        }

        protected virtual CompressionAlgorithm GetCompression(ConnectionParameters parameters)
        {
            return parameters.Compression;
        }

        protected virtual Exception? OnServiceNotFound(ConnectionParameters parameters, Exception? innerException)
        {
            return new ServerNotFoundException(parameters.Server, innerException!);
        }

        public void Disconnect()
        {
            var server = Server;

            if (server == null)
            {
                return;
            }

            Server = null;

            OnDisconnect(server);

            server.Channel.Close();
        }

        public async ValueTask DisconnectAsync()
        {
            var server = Server;

            if (server == null)
            {
                return;
            }

            Server = null;

            OnDisconnect(server);

            await server.Channel.CloseAsync().ConfigureAwait(false);
        }

        protected virtual void OnDisconnect(T server)
        {
        }
    }
}

#endif
