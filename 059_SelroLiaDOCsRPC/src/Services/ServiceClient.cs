/*
 * Abstract client bound to its settings and to a channel that subclasses supply.
 */
using System;

namespace SelroLia.DOCs.RPC.Services
{
    using Client;

    public abstract class ServiceClient : IDisposable
    {
        protected ServiceClient(ClientSettings settings)
        {
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        public ClientSettings Settings { get; }
        public abstract ClientChannel Channel { get; }

        public override String ToString()
        {
            return $"{Settings} {Channel}";
        }

        /// <summary>
        /// Reachable only through an IDisposable reference or a using block; disposal goes to the
        /// channel, whose own guard makes repeated calls harmless.
        /// </summary>
        void IDisposable.Dispose()
        {
            Channel.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
