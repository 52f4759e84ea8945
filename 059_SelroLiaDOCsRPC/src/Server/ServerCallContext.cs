/*
 * Abstract per-call context for one named server operation, exposing session, timeout,
 * cancellation, parameters, addresses, user and domain details, and released through Dispose.
 * Subclasses supply everything except OperationName, and ToString returns that name.
 */
using System;
using System.Threading;

namespace SelroLia.DOCs.RPC.Server
{
    public abstract class ServerCallContext : IDisposable
    {
        protected ServerCallContext(String operationName)
        {
            // Whitespace-only names are rejected as well, and every rejection throws
            // ArgumentNullException.
            if (String.IsNullOrWhiteSpace(operationName)) throw new ArgumentNullException(nameof(operationName));
            this.OperationName = operationName;
        }

        public String OperationName { get; }

        public abstract String SessionId { get; }
        public abstract TimeSpan OperationTimeout { get; }
        public abstract CancellationToken CancellationToken { get; }

        public abstract Object[] GetOperationParameters();
        public abstract String GetClientAddress();
        public abstract String GetEndpointAddress();
        public abstract String GetUserId();
        public abstract String GetLdapUrl();

        public abstract bool IsWindowsDomain { get; }

        public abstract void Dispose();
        public override String ToString()
        {
            return this.OperationName;
        }
    }
}
