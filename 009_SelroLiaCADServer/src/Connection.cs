/*
 * Client-side entry point to the running CAD server process. Open obtains a ServerProxy from
 * ServerService, and every later call takes one lock object before it is forwarded through that
 * proxy. Methods that return documents turn a nonzero server handle into a Model.Document bound to
 * this connection, and a handle of 0 into null. Open sets the proxy and Close clears it;
 * ServerCallback calls Close when the server exits or the channel faults, and Close then raises
 * the Closed event. Callers must call Open before any member that uses the proxy.
 */
using System;

namespace SelroLia.CAD.Server
{
    public delegate void ConnectionClosed( Connection connection );

    public class Connection : IDisposable
    {
        ServerProxy _proxy;
        object _syncRoot = new object();

        /// <summary>
        /// Creates the hidden control that ServerCallback uses to move server-exit notifications
        /// onto the thread constructing this connection; Control.Invoke needs that thread to
        /// process window messages.
        /// </summary>
        public Connection()
        {
            ServerCallback.Initialize();
        }

        internal ServerProxy Proxy
        {
            get { return _proxy; }
        }

        public bool IsOpen
        {
            // A proxy counts as open while its channel is in the Created or Opened state.
            get { return _proxy != null && _proxy.IsAvailable; }
        }

        public void Open()
        {
            Open( true );
        }

        /// <summary>
        /// Replaces any earlier proxy. Returns false when startIfAbsent is false and no server is
        /// running, because Connect then returns null.
        /// </summary>
        public bool Open( bool startIfAbsent )
        {
            lock ( _syncRoot )
            {
                _proxy = ServerService.Connect( this, startIfAbsent );
                return IsOpen;
            }
        }

        public Version ServerVersion
        {
            get
            {
                lock ( _syncRoot )
                {
                    return _proxy.GetVersion();
                }
            }
        }

        public Model.Document GetActiveDocument()
        {
            lock ( _syncRoot )
            {
                int handle = _proxy.GetActiveDocument();
                // A handle of 0 means the server has no active document.
                if ( handle != 0 )
                    return new Model.Document( handle, this );

                return null;
            }
        }

        public Model.Document CreateNewDocument( string prototype )
        {
            lock ( _syncRoot )
            {
                int handle = _proxy.CreateNewDocument( prototype );
                if ( handle != 0 )
                    return new Model.Document( handle, this );

                return null;
            }
        }

        public Model.Document OpenDocument( string fileName, bool visible = true, bool readOnly = false )
        {
            lock ( _syncRoot )
            {
                int handle = _proxy.OpenDocument( fileName, visible, readOnly );
                if ( handle != 0 )
                    return new Model.Document( handle, this );

                return null;
            }
        }

        public Model.Document OpenAsDocument(string fileName, bool visible = true, bool readOnly = false)
        {
            lock (_syncRoot)
            {
                int handle = _proxy.OpenAsDocument(fileName, visible, readOnly);
                if (handle != 0)
                    return new Model.Document(handle, this);

                return null;
            }
        }

		public bool CallPluginRestService( string pluginName, string id, string format, string data, out string outStatus, out string outFormat, out string outData )
        {
            // Outputs start as empty strings so they are defined even when the server returns no
            // response.
            outStatus = "";
            outFormat = "";
            outData = "";

            lock (_syncRoot)
            {
                Contract.Rest.Response response = _proxy.CallPluginRestService( pluginName, new Contract.Rest.Request() { Id = id, Format = format, Data = data } );
                if ( response != null )
                {
                    outStatus = response.Status.ToString();
                    outFormat = response.Format;
                    outData = response.Data;
                }
                // True only for a non-null response with Success status; a failure status still
                // fills the outputs.
                return response != null && response.Status == Contract.Rest.ResponseStatus.Success;
            }
        }

        public Model.Rest.Response CallPluginRestService( string pluginName, Model.Rest.Request request )
        {
            lock ( _syncRoot )
            {
                // Defaults to NoHandler, which is what the caller gets when the server returns
                // null.
                Model.Rest.Response response = new Model.Rest.Response( Model.Rest.ResponseStatus.NoHandler );
                Contract.Rest.Response responseContract = _proxy.CallPluginRestService( pluginName, new Contract.Rest.Request()
                {
                    Id = request.Id,
                    Format = request.Format,
                    Data = request.Data
                } );

                if ( responseContract != null )
                {
                    // Converted by underlying value, so the model and contract status enums must
                    // list their members in the same order.
                    response.Status = (Model.Rest.ResponseStatus)responseContract.Status;
                    response.Format = responseContract.Format;
                    response.Data = responseContract.Data;
                }
                return response;
            }
        }
        
        public void Close()
        {
            lock ( _syncRoot )
            {
                // Clearing the proxy makes IsOpen false; handlers of Closed run while the lock is
                // still held.
                _proxy = null;
                if ( Closed != null )
                    Closed( this );
            }
        }

        // Event

        public event ConnectionClosed Closed;

        // IDisposable

        public void Dispose()
        {
        }
    }
}
