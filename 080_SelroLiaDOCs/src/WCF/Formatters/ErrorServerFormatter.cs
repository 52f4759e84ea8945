using System;

using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.WCF.Communication;

namespace SelroLia.DOCs.WCF.Formatters
{
    /// <summary>
    /// Server-side counterpart of ErrorClientFormatter: holds a build failure and rethrows it when
    /// a server definition is requested.
    /// </summary>
    internal sealed class ErrorServerFormatter<T> : ServerFormatter<T>
    {
        public ErrorServerFormatter(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception
        {
            get;
        }

        public override WcfServerDefinition CreateServerDefinition(ServiceConfiguration service)
        {
            // The original failure is kept as the inner exception; the message is just the
            // manager's name.
            throw new InvalidOperationException(nameof(WcfServiceManager), Exception);
        }
    }
}
