/*
 * Receives servers as they are found: a loading start, each server name, then the end with any
 * cancellation or error.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;

namespace SelroLia.DOCs.Common.Connection
{
    internal interface IServerList
    {
        void OnLoading();
        Boolean AddServer(String serverName);
        void OnLoaded(Boolean cancelled, Exception error);

        TimeSpan LoadTimeout { get; }
    }
}
