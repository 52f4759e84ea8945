/*
 * Receives callbacks from the server over the duplex channel and closes the owning Connection when
 * the server exits or the channel faults or closes. Concurrency is Multiple with no
 * synchronization context, so callbacks can arrive on any thread. For that reason ServerExited
 * calls itself again on the thread of a shared hidden control.
 */
using System;
using System.ServiceModel;
using System.Windows.Forms;
using SelroLia.CAD.Server.Contract;

namespace SelroLia.CAD.Server
{
    [CallbackBehavior( ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false, MaxItemsInObjectGraph = int.MaxValue )]
    class ServerCallback : IServerCallback
    {
        /// <summary>
        /// Shared by all instances; each call to Initialize replaces it.
        /// </summary>
        static Control _syncControl;

        static object _syncRoot = new object();
        Connection _connection;

        // Static

        public static void Initialize()
        {
            // Showing and then hiding the control forces its window handle to be created, which
            // Invoke needs.
            _syncControl = new Control();
            _syncControl.Visible = true;
            _syncControl.CreateControl();
            _syncControl.Visible = false;

            if ( !_syncControl.IsHandleCreated )
                throw new ApplicationException( "ServerCallback.Initialize" );
        }

        // Constructor

        public ServerCallback( Connection connection )
        {
            _connection = connection;
        }

        // IServerCallback

        public void ServerCallbackFaulted( object sender, EventArgs e )
        {
            ServerExited();
        }

        public void ServerExited()
        {
            if ( _syncControl.InvokeRequired )
            {
                // Runs this same method on the control's thread, where InvokeRequired is false.
                _syncControl.Invoke( (Action)ServerExited );
                return;
            }

            try
            {
                // The static lock serializes closes coming from the callbacks of all connections.
                lock ( _syncRoot )
                {
                    _connection.Close();
                }
            }
            catch ( Exception e )
            {
                // Rethrows any failure as a WCF fault that carries the exception details.
                throw new FaultException<FaultData>( new FaultData( e ), e.Message, new FaultCode( "Connection.Close" ) );
            }
        }
    }
}
