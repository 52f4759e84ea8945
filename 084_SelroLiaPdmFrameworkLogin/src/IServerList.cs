/*
 * Receives servers one at a time through AddServer between OnLoading and OnLoaded, which reports
 * cancellation or an error.
 */
using System;

namespace SelroLia.PdmFramework.Login
{
    internal interface IServerList
    {
        void OnLoading();
        bool AddServer(string serverName);
        void OnLoaded(bool cancelled, Exception error);
        TimeSpan LoadTimeout { get; }
    }
}
