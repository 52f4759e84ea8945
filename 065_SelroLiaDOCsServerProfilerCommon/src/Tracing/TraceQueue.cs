using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace SelroLia.DOCs.ServerProfiler.Common.Tracing
{
    /// <summary>
    /// Представляет очередь.
    /// </summary>
    /// <typeparam name="T">Тип конечных данных.</typeparam>
    public sealed class TraceQueue<T>:IDisposable
    {
        #region Fields

        /// <summary>
        /// Counts queued items: every Add releases it once, every Take waits on it once.
        /// </summary>
        private bool _disposed;
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(0);
        private readonly ConcurrentQueue<T> _queue = new ConcurrentQueue<T>();

        #endregion

        #region Methods

        /// <summary>
        /// Добавляет элемент.
        /// </summary>
        /// <param name="item">Элемент добавляемой информации.</param>
        public void Add(T item)
        {
            // Release sits in finally so the semaphore is always signalled, even if Enqueue
            // throws.
            try
            {
                _queue.Enqueue(item);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Извлекает элемент.
        /// </summary>
        /// <param name="cancellationToken">Уведомляет о том, что операция должна быть отменена.</param>
        /// <param name="timeout">Временной интервал для ожидания или значение <see cref="TimeSpan"/>.MinusOne для бесконечного ожидания.</param>
        /// <returns>Значение <typeparamref name="T"/>.</returns>
        public async Task<T> Take(CancellationToken cancellationToken, TimeSpan timeout = default)
        {
            // A default timeout (TimeSpan.Zero) means wait with no limit, not zero wait; pass
            // TimeSpan.MinusOne or a positive value for a bounded wait.
            bool hasItem = true;
            if (timeout == default)
            {
                await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            }
            else
            {
                // False here means the timeout passed with no item.
                hasItem = await _semaphore.WaitAsync(timeout, cancellationToken).ConfigureAwait(false);
            }
            // Returns default(T) on timeout or when no item could be dequeued, so for reference
            // types callers must expect null.
            if (hasItem && _queue.TryDequeue(out var item))
                return item;
            return default;
        }

        /// <summary>
        /// Возвращает число заполненность очереди.
        /// </summary>
        public int Count => _queue.Count;

        #endregion

        #region IDisposable

        /// <summary>
        /// No finalizer exists, so disposing is always true in practice; only the semaphore is
        /// released.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _semaphore.Dispose();
                }
                _disposed = true;
            }
        }

        public void Dispose()
        {
            // Не изменяйте этот код. Разместите код очистки в методе "Dispose(bool disposing)".
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
