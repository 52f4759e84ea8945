using System;
using System.Threading;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// Holds the writer lock of a <see cref="ReaderWriterLock"/> for a using block:
	/// <c>using (WriterLock.Lock(rwLock)) { ... }</c> releases it on leaving the block.
	/// </summary>
	public struct WriterLock : IDisposable
	{
		private readonly ReaderWriterLock _lock;

		private WriterLock(ReaderWriterLock rwLock)
		{
			_lock = rwLock;
		}

		/// <summary>
		/// Acquires the writer lock, waiting as long as <see cref="ReaderLock.Timeout"/>; dispose
		/// the result to release it.
		/// </summary>
		public static WriterLock Lock(ReaderWriterLock rwLock)
		{
			if (rwLock == null)
				throw new ArgumentNullException(nameof(rwLock));

			rwLock.AcquireWriterLock(ReaderLock.Timeout);
			return new WriterLock(rwLock);
		}

		/// <summary>
		/// Acquires the writer lock, waiting as long as the timeout given.
		/// </summary>
		public static WriterLock Lock(ReaderWriterLock rwLock, TimeSpan timeout)
		{
			if (rwLock == null)
				throw new ArgumentNullException(nameof(rwLock));

			rwLock.AcquireWriterLock(timeout);
			return new WriterLock(rwLock);
		}

		public void Dispose()
		{
			if (_lock != null && _lock.IsWriterLockHeld)
				_lock.ReleaseWriterLock();
		}
	}
}
