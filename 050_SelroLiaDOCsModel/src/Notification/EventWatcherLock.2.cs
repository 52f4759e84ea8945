/*
 * Abstract handle for an event subscription: callers check IsAlive and end it with StopWatching or
 * Dispose, which the finalizer also calls.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SelroLia.DOCs.Model.Notification
{
    public abstract class EventWatcherLock : IDisposable
    {
        public abstract bool IsAlive { get; }

        public abstract ValueTask StopWatching(CancellationToken token = default);

        public abstract void Dispose();

        internal EventWatcherLock()
        { }

        ~EventWatcherLock()
        {
            this.Dispose();
        }
    }
}
