/*
 * Base class for the service clients of one ServerConnection. Connect builds the endpoint address
 * from the connection parameters and picks a net.tcp or dual HTTP binding depending on whether a
 * proxy is set. It then lets the subclass create the typed client and run its handshake, and
 * stores the client in Server only when that succeeds. WCF failures are turned into the model's
 * own exceptions. Traffic counted by every binding is written back into the shared
 * ServerConnection through TrafficMeter, and Disconnect clears Server and the callback context so
 * IsConnected reports false.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Security;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Exceptions;
using SelroLia.DOCs.Model.Diagnostics;
using SelroLia.DOCs.WCFExtensions;
using SelroLia.DOCs.WCFExtensions.Bindings;
using SelroLia.DOCs.WCFExtensions.Endpoint;

namespace SelroLia.DOCs.Model.Internal.Connection
{
    /// <summary>
    /// T is the concrete client and TChannel its contract; one instance keeps a single live client
    /// in Server.
    /// </summary>
    internal abstract class Connection<T, TChannel> where T : ClientBase<TChannel> where TChannel : class
    {
        /// <summary>
        /// Supplies the connection parameters and receives the traffic counts; it is set once in
        /// the constructor and never null.
        /// </summary>
        protected readonly ServerConnection _connection;
        /// <summary>
        /// Filled through the out parameter of CreateConnection; IsConnected and Disconnect treat
        /// null as having no callback to check or close.
        /// </summary>
        protected InstanceContext _callback;

        public Connection(ServerConnection connection)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");

            _connection = connection;
        }

        /// <summary>
        /// Assigned only after the handshake in Connect succeeds and cleared by Disconnect; while
        /// it is null, timeouts and missing endpoints in Connect are reported as server failures
        /// rather than lost connections.
        /// </summary>
        public T Server { get; private set; }

        protected abstract string ServiceName { get; }

        protected virtual bool UseDefaultSessionId
        {
            get { return true; }
        }

        internal ConnectionResult ConnectionResult { get; private set; }

        protected abstract T CreateConnection(Binding binding, EndpointAddress address, out InstanceContext callback);

        protected abstract ConnectionResult Connect(T server, SelroLia.DOCs.Data.ConnectionParameters parameters);

        /// <summary>
        /// Compression and DataSerializer feed both the address built in Connect and every binding
        /// created below, so an override changes them together.
        /// </summary>
        protected virtual CompressionAlgorithm Compression
        {
            get { return _connection.ConnectionParameters.Compression; }
        }

        protected virtual DataSerializerAlgorithm DataSerializer
        {
            get { return _connection.ConnectionParameters.DataSerializer; }
        }

        public virtual void Connect()
        {
            // Holds the new client until it is handed to Server; whatever is still here when the
            // method exits is closed in finally.
            T connection = null;

            var connectionParameters = _connection.ConnectionParameters;

            try
            {
                var serverAdress = connectionParameters.GetServerAddress();
                // An address containing a backslash is rejected as not found; the catch below
                // turns that into ServerNotFoundException, or into ConnectionLostException if
                // Server was already set.
                if (serverAdress.Contains(@"\"))
                    throw new EndpointNotFoundException();

                // The Proxy test passed first is the same condition CreateBinding uses to choose
                // between net.tcp and dual HTTP, so address and binding follow from one setting.
                var uri = new Uri(EndpointConfigurator.GetAddress(
                    connectionParameters.Proxy == null,
                    serverAdress,
                    ServiceName,
                    connectionParameters.WindowsAuthentication,
                    Compression,
                    DataSerializer));


                // The identity depends on the same WindowsAuthentication flag that decides TCP
                // security in CreateBinding.
                var remoteAddress = new EndpointAddress(uri, ConnectionParameters.CreateIdentity(
                    connectionParameters.WindowsAuthentication));

                // Any callback context the subclass creates lands in _callback at once and stays
                // there even if the handshake later fails.
                connection = CreateConnection(CreateBinding(), remoteAddress, out _callback);

                EndpointConfigurator.ConfigureEndpoint(connection.Endpoint, DataSerializer);

                var serverParameters = connectionParameters.ToServerParameters(_connection);

                try
                {
                    // The handshake gets a 10-second limit so a silent server fails fast with
                    // TimeoutException; once it succeeds, later calls on this channel get 5
                    // minutes.
                    connection.InnerChannel.OperationTimeout = TimeSpan.FromSeconds(10);

                    ConnectionResult = Connect(connection, serverParameters);

                    connection.InnerChannel.OperationTimeout = TimeSpan.FromMinutes(5);

                }
                catch (ActionNotSupportedException)
                {
                    // A handshake action the server does not support is reported as
                    // ConcurrencyException with zero, null, false and empty arguments.
                    throw new ConcurrencyException(0, null, false, string.Empty);
                }

                // Moving the client into Server and nulling the local keeps finally from closing
                // the live connection.
                Server = connection;
                connection = null;
            }
            catch (TimeoutException te)
            {
                // Server is only set after success, so on a first connect it is still null and the
                // timeout means the server never answered; with a client already stored it counts
                // as a lost connection.
                if (Server == null)
                    throw new ServerNotRespondingException(connectionParameters.Server, te);
                else
                    throw new ConnectionLostException(te);
            }
            catch (EndpointNotFoundException enfe)
            {
                if (Server == null)
                    throw new ServerNotFoundException(connectionParameters.Server, enfe);
                else
                    throw new ConnectionLostException(enfe);
            }
            catch (FaultException ex)
            {
                // FaultException must be caught before CommunicationException, its base type; a
                // fault whose code name equals ReferenceNotAvailable becomes
                // UserReferenceNotAvailableException.
                if (ex.Code.Name == FaultType.ReferenceNotAvailable.ToString())
                    throw new UserReferenceNotAvailableException();
                
                // Other faults go to ServerConnection.OnError; Server is not assigned on this
                // path.
                ServerConnection.OnError(ex);
            }
            catch (SecurityNegotiationException)
            {
                throw new AuthorizationErrorException();
            }
            catch (CommunicationException e)
            {
                // Reached only by communication errors not matched above;
                // EndpointNotFoundException, FaultException and SecurityNegotiationException
                // derive from it, so those catches must stay before this one.
                throw new CommunicationErrorException(e);
            }
            finally
            {
                // Errors while closing are swallowed so they cannot replace the exception already
                // leaving the try block.
                try
                {
                    if (connection != null)
                        connection.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Each binding gets its own TrafficMeter, but every one of them writes to the counters of
        /// the same ServerConnection.
        /// </summary>
        protected DOCsNetTcpBinding CreateNetTcpBinding()
        {
            return new DOCsNetTcpBinding(new TrafficMeter(_connection), Compression, DataSerializer, transferMode: TransferMode.Buffered);
        }

        protected DOCsBasicHttpBinding CreateBasicHttpBinding()
        {
            return new DOCsBasicHttpBinding(new TrafficMeter(_connection), Compression, DataSerializer);
        }

        protected DOCsDualHttpBinding CreateDualHttpBinding()
        {
            return new DOCsDualHttpBinding(new TrafficMeter(_connection), Compression, DataSerializer);
        }

        /// <summary>
        /// Without a proxy a net.tcp binding is returned, otherwise a dual HTTP binding.
        /// </summary>
        protected virtual Binding CreateBinding()
        {
            if (_connection.ConnectionParameters.Proxy == null)
            {
                var netTcpBinding = CreateNetTcpBinding();
                // TimeSpan.MaxValue keeps the reliable session from being dropped while the
                // connection sits idle.
                netTcpBinding.ReliableSession.InactivityTimeout = TimeSpan.MaxValue;
                netTcpBinding.MaxBufferSize = DefaultMaxBufferSize;
                netTcpBinding.MaxReceivedMessageSize = DefaultMaxBufferSize;
                netTcpBinding.ReaderQuotas.MaxArrayLength = DefaultMaxBufferSize;
                netTcpBinding.ReaderQuotas.MaxBytesPerRead = DefaultMaxBufferSize;
                netTcpBinding.ReaderQuotas.MaxStringContentLength = DefaultMaxBufferSize;
                // With Windows authentication the binding keeps its own security mode; otherwise
                // security is switched off.
                if (!_connection.ConnectionParameters.WindowsAuthentication)
                    netTcpBinding.Security.Mode = SecurityMode.None;
                return netTcpBinding;
            }
            var dualHttpBinding = CreateDualHttpBinding();
            dualHttpBinding.ReliableSession.InactivityTimeout = TimeSpan.MaxValue;
            // Through a proxy the system default web proxy is used, and security is off whatever
            // WindowsAuthentication says.
            dualHttpBinding.UseDefaultWebProxy = true;
            dualHttpBinding.MaxReceivedMessageSize = DefaultMaxBufferSize;
            dualHttpBinding.ReaderQuotas.MaxArrayLength = DefaultMaxBufferSize;
            dualHttpBinding.ReaderQuotas.MaxBytesPerRead = DefaultMaxBufferSize;
            dualHttpBinding.ReaderQuotas.MaxStringContentLength = DefaultMaxBufferSize;
            dualHttpBinding.Security.Mode = WSDualHttpSecurityMode.None;
            return dualHttpBinding;
        }

        /// <summary>
        /// 512 * 1024 * 1024 = 536,870,912 bytes, used for message sizes and reader quotas alike;
        /// it fits in int, whose maximum is 2,147,483,647.
        /// </summary>
        private const int DefaultMaxBufferSize = 512 * 1024 * 1024;

        /// <summary>
        /// Adapter that lets a binding read and write traffic counters while the totals live on the
        /// ServerConnection.
        /// </summary>
        internal class TrafficMeter : ITrafficMeter
        {
            internal TrafficMeter(ServerConnection connection)
            {
                if (connection == null)
                    throw new ArgumentNullException("connection");
                Connection = connection;
            }

            public ServerConnection Connection { get; private set; }

            /// <summary>
            /// Getters and setters pass straight through, so a value set here is at once the
            /// ServerConnection total.
            /// </summary>
            public long BytesSent
            {
                get { return Connection.BytesSent; }
                set { Connection.BytesSent = value; }
            }

            public long BytesReceived
            {
                get { return Connection.BytesReceived; }
                set { Connection.BytesReceived = value; }
            }

            public long UnzippedBytesSent
            {
                get { return Connection.UnzippedBytesSent; }
                set { Connection.UnzippedBytesSent = value; }
            }

            public long UnzippedBytesReceived
            {
                get { return Connection.UnzippedBytesReceived; }
                set { Connection.UnzippedBytesReceived = value; }
            }

            /// <summary>
            /// The compression ratios are read-only here and come from ServerConnection as they
            /// are.
            /// </summary>
            public double SentPercentsZipped
            {
                get { return Connection.SentPercentsZipped; }
            }

            public double ReceivedPercentsZipped
            {
                get { return Connection.ReceivedPercentsZipped; }
            }
        }

        public void Disconnect()
        {
            try
            {
                // Only opened objects are closed; a faulted or already closed client or context is
                // simply dropped.
                if (Server != null && Server.State == CommunicationState.Opened)
                { Server.Close(); }
                if (_callback != null && _callback.State == CommunicationState.Opened)
                { _callback.Close(); }
            }
            catch { }
            // Both fields are cleared even when Close throws, so IsConnected is false afterwards
            // and the next Connect is treated as a first connection.
            Server = null;
            _callback = null;
        }

        public bool IsConnected
        {
            get
            {
                try
                {
                    // A null callback context or one still in the Created state does not count
                    // against the connection; any exception while reading the states yields false.
                    return Server != null && Server.State == CommunicationState.Opened && (_callback == null || _callback.State == CommunicationState.Opened || _callback.State == CommunicationState.Created);
                }
                catch
                {
                    return false;
                }
            }
        }
    }
}
