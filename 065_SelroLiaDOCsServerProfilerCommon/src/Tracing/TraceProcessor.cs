/*
 * Collects completed profiler requests into a queue and saves them on a background loop. Turning
 * tracing on subscribes to the profiler's RequestComplete event. Each event builds a
 * ServerRequestInfo, records enrichment failures on the item instead of throwing, enqueues it
 * under a semaphore and raises this class's RequestComplete. The loop runs only if tracing was
 * enabled at construction. It saves every item queued when the count exceeds FlushCount or no
 * request arrived within LastRequestTimeout, and otherwise saves one item at a time. Dispose stops
 * tracing and cancels the loop, which saves the remaining items before resources are released.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Database.Profiler;
using SelroLia.DOCs.ServerProfiler.Common.Contracts;
using SelroLia.DOCs.ServerProfiler.Common.Services;

namespace SelroLia.DOCs.ServerProfiler.Common.Tracing
{
    public sealed class TraceProcessor : IDisposable
    {
        #region Fields

        /// <summary>
        /// Backing field for IsTracing, read directly by the background loop; items are taken from
        /// the queue only while it is true.
        /// </summary>
        private bool _isTracing;
        /// <summary>
        /// Updated under _queueLock on every enqueue; a queue that has been quiet longer than
        /// LastRequestTimeout is flushed as a batch.
        /// </summary>
        private DateTime _lastRequestTime;
        /// <summary>
        /// Single-slot semaphore that serialises enqueueing with a batch drain, so new events block
        /// while a batch is being saved.
        /// </summary>
        private readonly SemaphoreSlim _queueLock = new SemaphoreSlim(1, 1);
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private readonly TraceQueue<ServerRequestInfo> _queue = new TraceQueue<ServerRequestInfo>();
        private Task _processTask;

        #endregion

        #region Constructors

        public TraceProcessor(ServerProfilerService profiler, bool isTracingEnabled = false, bool isTracing = false)
        {
            _lastRequestTime = DateTime.UtcNow;
            Profiler = profiler;
            RateMeterService = new RateMeterService();
            DataRequest = new ServerRequestsInfo();
            IsTracingEnabled = isTracingEnabled;
            IsTracing = isTracing;
            if (IsTracingEnabled)
            {
                // Setting IsTracingEnabled after construction never starts this loop.
                _processTask = Task.Run(() => ProcessQueueAsync(_cancellationTokenSource.Token).AsTask());
            }
        }
        #endregion

        #region Properties

        public ServerProfilerService Profiler { get; set; }

        public ServerRequestsInfo DataRequest { get; set; }

        public bool IsTracingEnabled { get; set; } = true;

        public RateMeterService RateMeterService { get; set; }

        public int QueueSize => _queue.Count;

        #endregion

        #region Events

        public event ItemSavedDelegate ItemSaved;

        public event RequestCompleteDelegate RequestComplete;
        #endregion

        #region IsTracing

        public bool IsTracing
        {
            get => _isTracing;
            set
            {
                // Ignoring a repeated value keeps the handler from being subscribed twice or
                // removed when it was never added.
                if (_isTracing == value)
                    return;
                // While tracing is disabled the flag cannot change, so Dispose's reset to false is
                // also ignored.
                if (!IsTracingEnabled)
                    return;
                if (Profiler != null)
                {
                    if (value)
                    {
                        Profiler.RequestComplete += ServerProfilerRequestComplete;
                    }
                    else
                    {
                        Profiler.RequestComplete -= ServerProfilerRequestComplete;
                    }
                }

                // With a null Profiler the flag still changes, but no events will arrive.
                _isTracing = value;
            }
        }

        public void ServerProfilerRequestComplete(ServerProfilerService profiler, RequestInfo requestInfo)
        {
            var info = new ServerRequestInfo(requestInfo);

            // Any exception from enrichment or rate metering is caught, so the item is still
            // queued, flagged with Error and the formatted message.
            try
            {
                info.FillRequestInfo(Profiler, requestInfo);
                info.FillReferenceInfo(Profiler);

                RateMeterService.OnRequestCompleted(info);
            }
            catch (Exception ex)
            {
                info.Error = true;
                info.ErrorMessage = ExceptionHelper.ToStringCustom(ex);
            }

            // A synchronous wait, so the profiler's event thread blocks for as long as a batch
            // drain holds the lock.
            _queueLock.Wait();
            try
            {
                _queue.Add(info);
                _lastRequestTime = DateTime.UtcNow;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, nameof(ServerProfilerRequestComplete));
            }
            finally
            {
                _queueLock.Release();
            }

            // Raised after the item is queued and outside the lock.
            RequestComplete?.Invoke(info);
        }

        private async ValueTask ProcessQueueAsync(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                if (_isTracing)
                {
                    try
                    {
                        // Snapshot of the count: with 5 items queued and a quiet queue, exactly 5
                        // items are taken under the lock, and new events wait until the batch is
                        // done.
                        var pageSize = QueueSize;
                        var lastRequestTimeout = DateTime.UtcNow - TraceOptions.LastRequestTimeout;

                        if (pageSize > 0 && (pageSize > TraceOptions.FlushCount || lastRequestTimeout > _lastRequestTime))
                        {
                            await _queueLock.WaitAsync(token).ConfigureAwait(false);

                            try
                            {
                                for (var i = 0; i < pageSize; i++)
                                {
                                    var item = await _queue.Take(token, TraceOptions.FlushTimeout).ConfigureAwait(false);
                                    await SaveItemAsync(item, pageSize).ConfigureAwait(false);
                                }
                            }
                            finally
                            {
                                _queueLock.Release();
                            }
                        }
                        else
                        {
                            // Single-item path: takes without the lock, waiting up to
                            // FlushTimeout, and passes FlushCount as the batch hint.
                            var item = await _queue.Take(token, TraceOptions.FlushTimeout).ConfigureAwait(false);
                            await SaveItemAsync(item, TraceOptions.FlushCount).ConfigureAwait(false);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are logged and the loop keeps running.
                        Logger.LogError(ex, nameof(ProcessQueueAsync));
                    }
                }
            }

            try
            {
                // After cancellation the remaining items are saved with CancellationToken.None, so
                // shutdown does not drop queued entries.
                while (QueueSize > 0)
                {
                    var item = await _queue.Take(CancellationToken.None, TraceOptions.FlushTimeout).ConfigureAwait(false);
                    await SaveItemAsync(item, TraceOptions.FlushCount).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, nameof(ProcessQueueAsync));
            }
        }

        private async ValueTask SaveItemAsync(ServerRequestInfo item, int flushCount = TraceOptions.FlushCount)
        {
            // Отправка в базу данных
            await DataRequest.InsertAsync(item, flushCount).ConfigureAwait(false);

            // The null check comes after the insert, so InsertAsync also receives a null item;
            // only the clearing and the event need a real one.
            if (item == null)
                return;

            // Очищаем память
            ((List<DatabaseQueryInfo>)item.Queries).Clear();
            // Queries are cleared before this event, so handlers see an empty query list; the cast
            // throws if Queries is not a List.
            ItemSaved?.Invoke(item);
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Tracing is turned off first so no new requests are queued; ItemSaved is detached so the
        /// loop does not wait on a handler of the disposing caller; the loop is cancelled and
        /// awaited before the queue is disposed.
        /// </summary>
        public void Dispose()
        {
            IsTracing = false;
            ItemSaved = null;

            _cancellationTokenSource.Cancel();
            // Blocks until the final drain finishes.
            _processTask?.Wait();
            _queue.Dispose();

            // Disposed only after the loop has stopped, because the drain still writes through
            // DataRequest.
            DataRequest.Dispose();
            Profiler?.Dispose();
        }

        #endregion
    }
}
