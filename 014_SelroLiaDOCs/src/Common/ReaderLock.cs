using System;
using System.Threading;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// Holds the reader lock of a <see cref="ReaderWriterLock"/> for a using block:
	/// <c>using (ReaderLock.Lock(rwLock)) { ... }</c> releases it on leaving the block.
	/// </summary>
	public struct ReaderLock : IDisposable
	{
		/// <summary>
		/// How long a lock (or the upgrade of a reader lock to the writer lock) is waited for: without limit.
		/// </summary>
		public static readonly TimeSpan Timeout = System.Threading.Timeout.InfiniteTimeSpan;

		private readonly ReaderWriterLock _lock;

		private ReaderLock(ReaderWriterLock rwLock)
		{
			_lock = rwLock;
		}

		/// <summary>
		/// Acquires the reader lock; dispose the result to release it.
		/// </summary>
		public static ReaderLock Lock(ReaderWriterLock rwLock)
		{
			if (rwLock == null)
				throw new ArgumentNullException(nameof(rwLock));

			rwLock.AcquireReaderLock(Timeout);
			return new ReaderLock(rwLock);
		}

		public void Dispose()
		{
			if (_lock != null && _lock.IsReaderLockHeld)
				_lock.ReleaseReaderLock();
		}
	}
}
