using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Collections;
using SelroLia.DOCs.Common.Helpers.MultiThreading.Processors;

namespace SelroLia.DOCs.SqlMapper.Databases
{
	/// <summary>
	/// Provides methods for subscription on database query execution.
	/// </summary>
	public class QueryLoggers : IList<QueryLogger>, IDisposable
    {
        private readonly FlexibleList<QueryLogger> _loggers = new FlexibleList<QueryLogger>();
        private readonly FifoItemsProcessor<QueryLog> _sender;

        internal QueryLoggers()
        {
			// Logs are delivered in the order they were queued, through the batch processor and
			// not on the thread that ran the query.
			_sender = new FifoItemsProcessor<QueryLog>(Send);
        }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void AddInQueue(QueryLog log)
        {
            // Clear is called before queuing, so the stopwatch and the back reference are released
            // and a repeated Finish cannot queue the log twice.
            log.Clear();
            _sender.Add(log);
        }

        private void Send(IEnumerable<QueryLog> logs)
        {
            // One try block covers every delivery, so an exception from one callback is written to
            // the file log and the remaining loggers and logs in that batch are skipped.
            try
            {
                // Loggers form the outer loop, so each logger receives the whole batch before the
                // next one is called.
                foreach (var logger in _loggers)
	                foreach (var log in logs)
		                if (logger.CanSend(log))
							logger.OnQueryExecuted.Invoke(log);
            }
            catch (Exception ex)
            {
                LogWriterLight.Instance.WriteToLogFile(ex, nameof(QueryLoggers), null);
            }
        }

		/// <summary>
		/// Gets a value indicating whether there are subscribers on database query execution.
		/// </summary>
		public bool Enable => _loggers.Count > 0;

		/// <summary>
		/// Subscribes on database query execution. The logger is called with the specified <paramref name="onQueryExecuted"/> action.
		/// </summary>
		public QueryLogger Subscribe(Action<QueryLog> onQueryExecuted)
        {
            var logger = new QueryLogger(onQueryExecuted);
            _loggers.Add(logger);
            return logger;
        }

		/// <summary>
		/// Subscribes on database query execution. The logger is called with the specified <paramref name="onQueryExecuted"/> action.
		/// </summary>
		/// <param name="minimumDuration">Determines the minimum time elapsed for calling the subscriber.</param>
		/// <param name="onQueryExecuted">The action that will be called when calling the subscriber. Query logging.</param>
		public DurationQueryLogger Subscribe(TimeSpan minimumDuration, Action<QueryLog> onQueryExecuted)
        {
			var logger = new DurationQueryLogger(minimumDuration, onQueryExecuted);
            _loggers.Add(logger);
            return logger;
        }

		public QueryLogger this[int index]
		{
			get => _loggers[index];
			// Loggers cannot be replaced by index; callers have to use Remove and Add instead.
			set => throw new NotSupportedException();
		}

		/// <summary>
		/// Gets the number of subscribers.
		/// </summary>
		public int Count => _loggers.Count;

		/// <summary>
		/// Adding a logger that is already present moves it to the end of the list, so it is never
		/// listed twice.
		/// </summary>
		void ICollection<QueryLogger>.Add(QueryLogger logger)
        {
            if (logger == null)
                throw new ArgumentNullException(nameof(logger));

            var index = _loggers.IndexOf(logger);
            if (index > -1)
				_loggers.RemoveAt(index);

            _loggers.Add(logger);
        }

		/// <summary>
		/// Removes all subscribers to database query execution from the event.
		/// </summary>
        public void Clear()
        {
            _loggers.Clear();
        }

		/// <summary>
		/// Determines whether a subscriber is subscribed to database query executions.
		/// </summary>
		/// <param name="logger">Subscriber.</param>
		/// <returns><b>true</b> if a subscriber is subscribed to database query execution; otherwise, <b>false</b>.</returns>
		public bool Contains(QueryLogger logger)
        {
            return _loggers.Contains(logger);
        }

		/// <summary>
		/// Determines the index of a database query execution subscriber.
		/// </summary>
		/// <param name="logger">Subscriber.</param>
		/// <returns>The position of the subscriber within the list, if the subscriber has been found; otherwise, -1.</returns>
		public int IndexOf(QueryLogger logger)
        {
            return _loggers.IndexOf(logger);
        }

		/// <summary>
		/// An existing entry is removed before inserting, so the target index refers to the list
		/// after that removal.
		/// </summary>
		void IList<QueryLogger>.Insert(int index, QueryLogger logger)
        {
            if (logger == null)
                throw new ArgumentNullException(nameof(logger));

            var pos = _loggers.IndexOf(logger);
            if (pos > -1)
				_loggers.RemoveAt(pos);

            _loggers.Insert(index, logger);
        }

		/// <summary>
		/// Unsubscribes from database query logging.
		/// </summary>
		/// <param name="logger">Subscriber.</param>
		/// <returns><b>true</b> if the subscriber is unsubscribed to database query execution; otherwise, <b>false</b>.</returns>
        public bool Remove(QueryLogger logger)
        {
            return _loggers.Remove(logger);
        }

		/// <summary>
		/// Removes a subscriber from database query execution logging. 
		/// </summary>
		/// <param name="index">The subscriber index.</param>
        public void RemoveAt(int index)
        {
			_loggers.RemoveAt(index);
        }

		bool ICollection<QueryLogger>.IsReadOnly => false;

		void ICollection<QueryLogger>.CopyTo(QueryLogger[] array, int arrayIndex)
        {
            throw new NotSupportedException();
        }

		IEnumerator<QueryLogger> IEnumerable<QueryLogger>.GetEnumerator()
		{
			return _loggers.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return _loggers.GetEnumerator();
		}

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
        {
            // Only the sender is released; subscribed loggers remain in the list.
            _sender.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
