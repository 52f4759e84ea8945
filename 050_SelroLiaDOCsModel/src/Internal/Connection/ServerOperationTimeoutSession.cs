/*
 * Sets a ServerConnection's ServerOperationTimeout for the length of a using block: the
 * constructor saves the old value and applies the new one, and Dispose puts the old one back. With
 * change false the session does nothing, and the restore is skipped once the connection is no
 * longer connected.
 */
using System;

namespace SelroLia.DOCs.Model.Internal.Connection
{
    class ServerOperationTimeoutSession : IDisposable
    {
        private ServerConnection _connection;
        private TimeSpan _prevTimeout;
        private Boolean _change;

        public ServerOperationTimeoutSession(ServerConnection connection, TimeSpan timeout, bool change = true)
        {
            _connection = connection;
            if(_change = change)
                {
                _prevTimeout = _connection.ServerOperationTimeout;
                _connection.ServerOperationTimeout = timeout;
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            if ( _change && _connection.IsConnected)
                _connection.ServerOperationTimeout = _prevTimeout;
        }

        #endregion
    }
}
