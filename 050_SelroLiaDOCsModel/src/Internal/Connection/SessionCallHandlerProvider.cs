/*
 * Tells the RPC client which call failures it may retry and passes every failure to
 * ServerConnectionErrors for translation.
 */
using System;

using SelroLia.DOCs.Model.Diagnostics;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Exceptions;

namespace SelroLia.DOCs.Model.Internal.Connection
{
    internal sealed class SessionCallHandlerProvider : CallHandlerProvider
    {
        public override bool CanRetryOnError( Exception exception ) =>
            exception is SessionExpiredException ||
            exception is ServerNotFoundException ||
            exception is ServiceNotFoundException ||
            exception is ServiceConnectionLostException;

        public override void OnError( Exception exception, ClientCallContext context )
        {
            // Only a ModelCallContext supplies the OnFault callback; for any other context the
            // callback is null.
            ServerConnectionErrors.OnError( exception, ( context as ModelCallContext )?.OnFault );
        }
    }
}
