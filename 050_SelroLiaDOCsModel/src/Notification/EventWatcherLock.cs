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

        /// <summary>
        /// Finalizer queues Dispose on the thread pool, so every subclass's Dispose must tolerate
        /// running after finalization has begun and being called a second time.
        /// </summary>
        ~EventWatcherLock()
        {
            _ = Task.Run(() => this.Dispose());
        }
    }
}
