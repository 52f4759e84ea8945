#if DESKTOP || STANDALONE || NEW_SHELL_EXTENSION
using System;
using Microsoft.Extensions.Logging;
using SelroLia.DOCs.Common.Errors;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Exceptions;

namespace SelroLia.DOCs.Model.Internal.Connection
{
    internal sealed class ClientCallHandlerProvider : CallHandlerProvider
    {
        public static ClientCallHandlerProvider Instance { get; } = new ClientCallHandlerProvider();

        private CallHandlerLogger _logger;

        private ClientCallHandlerProvider()
        {
        }

        public override CallHandlerLogger Logger => _logger;

        public override bool CanRetryOnError(Exception exception)
        {
            return exception is ServiceDetailException serviceException &&
                   serviceException.Error is InternalErrorData errorData &&
                   errorData.DatabaseErrorType == DatabaseErrorType.DatabaseConnectionRestored;
        }

        public override void OnError(Exception exception, ClientCallContext context)
        {
            ServerConnectionErrors.OnError(exception, (context as ModelCallContext)?.OnFault);
        }

        internal void SetRequestLogger(ILogger logger)
        {
            _logger = logger == null ? null : new StructuredCallHandlerLogger(logger);
        }
    }
}
#endif
