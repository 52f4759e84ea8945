/*
 * Serves as Default when building a client formatter fails. It keeps the build exception and
 * rethrows it as the inner exception of an InvalidOperationException on every Create call.
 */
using System;
using System.ServiceModel.Channels;

using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Services;
using SelroLia.DOCs.WCF.Communication;

namespace SelroLia.DOCs.WCF.Formatters
{
    internal sealed class ErrorClientFormatter<T> : ClientFormatter<T>
        where T : ServiceClient
    {
        public ErrorClientFormatter(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception
        {
            get;
        }

        public override T Create(ClientSettings settings, Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
        {
            throw new InvalidOperationException(nameof(WcfServiceManager), Exception);
        }
    }
}
